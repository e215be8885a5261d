using System.Threading.Tasks;
using JALRATO.Services;

namespace JALRATO.Helper.Extension
{
    public static class TaskExtensions
    {
        /// <summary>Lets a task run on without waiting for it; an error it ends with is logged.</summary>
        public static void TaskFireAndForget(this Task pTask)
        {
            pTask?.ContinueWith(t => TextLogger.Log(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
