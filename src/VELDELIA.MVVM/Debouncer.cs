using System;
using System.Threading;
using System.Threading.Tasks;

namespace VELDELIA.MVVM
{
    /// <summary>
    /// Runs only the last of a burst of actions, once the calls have been quiet for the given time. The action
    /// runs on the synchronization context of the call (the UI thread when called from a binding), else on a
    /// pool thread.
    /// </summary>
    public class Debouncer
    {
        private readonly int _milliseconds;
        private CancellationTokenSource _pending;

        public Debouncer(int milliseconds)
        {
            _milliseconds = milliseconds;
        }

        public async void Call(Action action)
        {
            Cancel();
            var pending = _pending = new CancellationTokenSource();
            try { await Task.Delay(_milliseconds, pending.Token); }
            catch (TaskCanceledException) { return; }
            if (!pending.IsCancellationRequested) action();
        }

        public void Cancel()
        {
            _pending?.Cancel();
            _pending = null;
        }
    }
}
