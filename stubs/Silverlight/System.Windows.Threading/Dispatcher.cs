// Stand-in for Silverlight 5: the UI thread's dispatcher queue and DispatcherTimer, written from this
// project's callers. There is no message loop here: the host turns it with RunPending.
using System;
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args)
        {
            this.Method = method;
            this.Args = args;
        }

        internal Delegate Method { get; private set; }

        internal object[] Args { get; private set; }
    }

    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();
        readonly Queue<DispatcherOperation> queue = new Queue<DispatcherOperation>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        Dispatcher()
        {
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return this.BeginInvoke(a, new object[0]);
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            DispatcherOperation op = new DispatcherOperation(d, args);
            lock (this.queue)
            {
                this.queue.Enqueue(op);
            }
            return op;
        }

        /// <summary>
        /// The host's turn of the loop: runs the queued operations in order (including those they
        /// queue) and then the ticks of the timers that are due.
        /// </summary>
        public void RunPending()
        {
            while (true)
            {
                DispatcherOperation op;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        break;
                    }
                    op = this.queue.Dequeue();
                }
                op.Method.DynamicInvoke(op.Args);
            }
            foreach (DispatcherTimer timer in new List<DispatcherTimer>(this.Timers))
            {
                timer.TickIfDue(DateTime.UtcNow);
            }
        }
    }

    public class DispatcherTimer
    {
        DateTime due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            this.due = DateTime.UtcNow + this.Interval;
            if (!this.IsEnabled)
            {
                this.IsEnabled = true;
                Dispatcher.Main.Timers.Add(this);
            }
        }

        public void Stop()
        {
            this.IsEnabled = false;
            Dispatcher.Main.Timers.Remove(this);
        }

        internal void TickIfDue(DateTime now)
        {
            if (this.IsEnabled && now >= this.due)
            {
                this.due = now + this.Interval;
                EventHandler handler = this.Tick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
