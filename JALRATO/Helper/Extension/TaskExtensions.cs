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
            pTask?.ContinueWith(t => TextLogger.Log(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>Lets a task run on without waiting for it; an error it ends with is shown to the user (and logged).</summary>
        public static void TaskFireAndAlertIfError(Task pTask)
        {
            pTask?.ContinueWith(t =>
            {
                var error = t.Exception.GetBaseException();
                TextLogger.Log(error);
                JALRATO.Services.UI.AlertService.ShowError(error);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>The same task helpers as extension methods.</summary>
    public static class TaskExtensionMethods
    {
        public static void TaskFireAndForget(this Task pTask) => TasksExtensions.TaskFireAndForget(pTask);

        public static void TaskFireAndAlertIfError(this Task pTask) => TasksExtensions.TaskFireAndAlertIfError(pTask);
    }
}
