using System.Threading;
using System.Threading.Tasks;
using JALRATO.Services;

namespace JALRATO.Helper.Extension
{
    /// <summary>Task helpers called as plain static methods (also through <c>using static</c>).</summary>
    public static class TasksExtensions
    {
        /// <summary>Lets a task run on without waiting for it; an error it ends with is logged.</summary>
        public static void TaskFireAndForget(Task pTask)
        {
            Running(pTask)?.ContinueWith(t => TextLogger.Log(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>Lets a task run on without waiting for it; an error it ends with is shown to the user (and logged).</summary>
        public static void TaskFireAndAlertIfError(Task pTask)
        {
            Running(pTask)?.ContinueWith(t =>
            {
                var error = t.Exception.GetBaseException();
                TextLogger.Log(error);
                JALRATO.Services.UI.AlertService.ShowError(error);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        // a task let run on is work of the UI thread still going, as an async void handler is: its context is told (a host waits for it)
        private static Task Running(Task pTask)
        {
            var context = SynchronizationContext.Current;
            if (pTask == null || context == null) return pTask;
            context.OperationStarted();
            pTask.ContinueWith(_ => context.OperationCompleted(), TaskContinuationOptions.ExecuteSynchronously);
            return pTask;
        }
    }

    /// <summary>The same task helpers as extension methods.</summary>
    public static class TaskExtensionMethods
    {
        public static void TaskFireAndForget(this Task pTask) => TasksExtensions.TaskFireAndForget(pTask);

        public static void TaskFireAndAlertIfError(this Task pTask) => TasksExtensions.TaskFireAndAlertIfError(pTask);
    }
}
