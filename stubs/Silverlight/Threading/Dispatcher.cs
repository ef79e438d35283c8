// Stand-in for Silverlight's dispatcher (System.Windows.Threading): one UI thread, a BeginInvoke queue that the
// host pumps, a SynchronizationContext that brings BackgroundWorker and web callbacks back to it, and
// DispatcherTimer on real time.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation { }

    public class Dispatcher
    {
        static Dispatcher current;
        readonly Thread thread;
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        Dispatcher(Thread thread) { this.thread = thread; }

        /// <summary>The UI dispatcher; the thread that starts an Application becomes the UI thread.</summary>
        internal static Dispatcher Current => current ??= new Dispatcher(Thread.CurrentThread);

        internal static void Reset()
        {
            current = new Dispatcher(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(current));
        }

        public bool CheckAccess() => Thread.CurrentThread == thread;

        public DispatcherOperation BeginInvoke(Action a)
        {
            queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            queue.Enqueue(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        internal void InvokeOrQueue(Action a)
        {
            if (CheckAccess()) a(); else BeginInvoke(a);
        }

        internal bool HasWork => !queue.IsEmpty || Timers.Any(t => t.Due);

        /// <summary>Runs what is queued now and the timers that are due; returns whether anything ran.</summary>
        internal bool ProcessQueue()
        {
            bool ran = false;
            int n = queue.Count;
            for (int i = 0; i < n && queue.TryDequeue(out var a); i++)
            {
                ran = true;
                Run(a);
            }
            foreach (var t in Timers.Where(t => t.Due).ToList())
            {
                ran = true;
                t.Fire();
            }
            return ran;
        }

        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                var ex = e is Reflection.TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : e;
                if (!Application.ReportUnhandled(ex)) throw;
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess()) { d(state); return; }
            using var done = new ManualResetEventSlim();
            dispatcher.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    public class DispatcherTimer
    {
        DateTime due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        internal bool Due => IsEnabled && DateTime.UtcNow >= due;

        /// <summary>
        /// This timer ticks only when the host pumps the dispatcher after the due time, so a tick
        /// can come late, and missed intervals give one tick, not several.
        /// </summary>
        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!IsEnabled) Dispatcher.Current.Timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.Timers.Remove(this);
        }

        internal void Fire()
        {
            due = DateTime.UtcNow + Interval;
            Dispatcher.Run(() => Tick?.Invoke(this, EventArgs.Empty));
        }
    }
}
