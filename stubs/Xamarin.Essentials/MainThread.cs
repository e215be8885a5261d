// Stand-in for Xamarin.Essentials MainThread, written from the app's calls: the host has one UI thread of
// control, so every thread counts as the main thread and actions run inline on the caller's thread.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => true;

        public static void BeginInvokeOnMainThread(Action action) => action();

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try { action(); return Task.CompletedTask; }
            catch (Exception ex) { return Task.FromException(ex); }
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            try { return Task.FromResult(func()); }
            catch (Exception ex) { return Task.FromException<T>(ex); }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            try { return funcTask() ?? Task.CompletedTask; }
            catch (Exception ex) { return Task.FromException(ex); }
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            try { return funcTask(); }
            catch (Exception ex) { return Task.FromException<T>(ex); }
        }
    }
}
