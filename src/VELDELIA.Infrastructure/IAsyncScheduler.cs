/*
 * Declares a contract for running work on the Revit UI context or in the background, with each
 * call returning an awaitable Task.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Threading.Tasks;

namespace VELDELIA.Infrastructure
{
    public interface IAsyncScheduler
    {
        Task RunOnUI(Action action);
        Task RunOnUI(Func<Task> asyncAction);
        Task RunOnBackground(Func<Task> asyncWork, Action<Exception> onError = null);
        /// <summary>
        /// Result-returning background variant with an optional error callback.
        /// </summary>
        Task<T> RunOnBackground<T>(Func<T> work, Action<Exception> onError = null);
    }
}
