using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JALRATO.Helper.Tasks
{
    /// <summary>
    /// A task for binding: <see cref="Result"/> is the task's result once it has run to completion (the default value
    /// before, or when it failed or was cancelled); when the task ends later, PropertyChanged tells the bindings.
    /// </summary>
    public sealed class TaskCompletionNotifier<TResult> : INotifyPropertyChanged
    {
        public TaskCompletionNotifier(Task<TResult> task)
        {
            Task = task;
            if (task != null && !task.IsCompleted)
            {
                var scheduler = System.Threading.SynchronizationContext.Current == null ? TaskScheduler.Current : TaskScheduler.FromCurrentSynchronizationContext();
                task.ContinueWith(t => Completed(), System.Threading.CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, scheduler);
            }
        }

        public Task<TResult> Task { get; }

        public TResult Result => Task != null && Task.Status == TaskStatus.RanToCompletion ? Task.Result : default;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Completed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
        }
    }
}
