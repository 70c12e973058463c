/*
 * Runs work on the WPF UI thread through Application.Current.Dispatcher, or on the thread pool
 * through Task.Run. The background variants catch every exception, pass it to the optional onError
 * and complete normally.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Реалізація IAsyncScheduler:
    /// UI-thread: Application.Current.Dispatcher.InvokeAsync
    /// Фоновий:   Task.Run з обробкою помилок
    /// </summary>
    public class VELDELIAAsyncScheduler : IAsyncScheduler
    {
        public async Task RunOnUI(Action action)
        {
            await Application.Current.Dispatcher.InvokeAsync(action);
        }

        public async Task RunOnUI(Func<Task> asyncAction)
        {
            // The first await yields the Task that asyncAction returned on the UI thread, and the
            // second waits for that task to finish.
            await await Application.Current.Dispatcher.InvokeAsync(asyncAction);
        }

        public async Task RunOnBackground(Func<Task> asyncWork, Action<Exception>? onError = null)
        {
            try
            {
                await Task.Run(asyncWork);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }

        public async Task<T> RunOnBackground<T>(Func<T> work, Action<Exception>? onError = null)
        {
            try
            {
                return await Task.Run(work);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
                // On failure the caller gets default(T), such as null or 0, and cannot tell it
                // from a real result unless it sets onError.
                return default;
            }
        }


    }
}
