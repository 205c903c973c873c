// Stand-in for MAUI's UI thread (the Android main looper): one queue of work run on the thread that pumps it, installed as
// that thread's SynchronizationContext so the app's awaits continue there. A host (launcher, tests) pumps it until idle.
namespace Microsoft.Maui.Dispatching
{
    public sealed class UiDispatcher : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Work, object State)> _queue = new();
        readonly object _lock = new();
        int _operations;
        Thread _thread;

        public static UiDispatcher Main { get; } = new();

        /// <summary>The UI thread; null until a host pumps (then work given to MainThread runs inline).</summary>
        public Thread Thread => _thread;
        public bool IsUiThread => _thread == null || Thread.CurrentThread == _thread;
        /// <summary>Unhandled exceptions of queued work (async void handlers, commands); the last ones are kept, then rethrown by RunUntilIdle when ThrowOnError.</summary>
        public List<Exception> Errors { get; } = new();
        public bool ThrowOnError { get; set; } = true;

        /// <summary>Makes the calling thread the UI thread and installs this context on it.</summary>
        public void Attach()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock) { _queue.Enqueue((d, state)); Monitor.PulseAll(_lock); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() { Interlocked.Decrement(ref _operations); lock (_lock) Monitor.PulseAll(_lock); }

        /// <summary>Work queued plus async void operations still running.</summary>
        public bool IsBusy { get { lock (_lock) return _queue.Count > 0 || Volatile.Read(ref _operations) > 0; } }

        /// <summary>Runs queued work on the calling thread until nothing is queued or running for <paramref name="quietMs"/> ms (or the timeout passes). True when idle.</summary>
        public bool RunUntilIdle(TimeSpan? timeout = null, int quietMs = 50)
        {
            if (_thread != Thread.CurrentThread) Attach();
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (RunOne()) { quietSince = DateTime.UtcNow; continue; }
                var busy = Volatile.Read(ref _operations) > 0;
                if (!busy && (DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) { ThrowErrors(); return true; }
                lock (_lock) if (_queue.Count == 0) Monitor.Wait(_lock, 10);
            }
            ThrowErrors();
            return false;
        }

        /// <summary>Runs queued work until the task completes (or the timeout passes), then returns its result.</summary>
        public void Run(Func<Task> action, TimeSpan? timeout = null)
        {
            if (_thread != Thread.CurrentThread) Attach();
            var task = action();
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (!task.IsCompleted && DateTime.UtcNow < end)
                if (!RunOne()) lock (_lock) if (_queue.Count == 0) Monitor.Wait(_lock, 10);
            if (!task.IsCompleted) throw new TimeoutException("The UI work did not finish in time.");
            task.GetAwaiter().GetResult();
            ThrowErrors();
        }

        bool RunOne()
        {
            (SendOrPostCallback Work, object State) item;
            lock (_lock) { if (_queue.Count == 0) return false; item = _queue.Dequeue(); }
            try { item.Work(item.State); }
            catch (Exception e) { lock (Errors) Errors.Add(e); }
            return true;
        }

        void ThrowErrors()
        {
            if (!ThrowOnError) return;
            Exception[] errors;
            lock (Errors) { if (Errors.Count == 0) return; errors = Errors.ToArray(); Errors.Clear(); }
            throw errors.Length == 1 ? errors[0] : new AggregateException(errors);
        }
    }
}
