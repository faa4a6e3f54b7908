// Part of the phone stand-in host: the phone's main (UI) thread. Work posted to it runs one item at
// a time on the thread that runs the loop, which is also the synchronization context of that
// thread, so awaits in the app's handlers come back to it as they do on a phone.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneHost
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public MainLoop()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public Thread Thread { get; }

        public bool Running { get; private set; } = true;

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add(() => d(state));
        }

        /// <summary>
        /// Runs the next posted item, waiting up to the timeout for one. False when none came.
        /// </summary>
        public bool RunOne(TimeSpan timeout)
        {
            if (!_queue.TryTake(out var action, timeout))
                return false;

            action();
            return true;
        }

        /// <summary>
        /// Runs posted items until Quit.
        /// </summary>
        public void Run()
        {
            while (Running)
                RunOne(Timeout.InfiniteTimeSpan);
        }

        public void Quit()
        {
            Post(_ => Running = false, null);
        }
    }
}
