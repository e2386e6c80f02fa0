// Stand-in for Android.OS.Looper's main looper: the phone's one UI thread and its message queue.
// Work posted here runs in order on that thread, which is also the SynchronizationContext there
// (so awaits in the app come back to it). An exception that escapes a piece of work stops the
// app, as on Android; Crash then holds it. For the phone's "wait until the app is idle", it also
// counts the async void methods (event handlers, commands) still running from this thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : SynchronizationContext
	{
		private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());

		public static Looper MainLooper => Main.Value;

		private readonly object _gate = new object();
		private readonly Queue<(Action action, bool counted)> _queue = new Queue<(Action, bool)>();
		private bool _running;
		private bool _quit;
		private long _executed;
		private readonly List<long> _operations = new List<long>();
		private static readonly long LongRunning = Stopwatch.Frequency * 3;

		private Looper()
		{
			Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			Thread.Start();
		}

		public Thread Thread { get; }

		/// <summary>The exception that stopped the app, if one did.</summary>
		public Exception Crash { get; private set; }

		public bool IsAlive
		{
			get { lock (_gate) return !_quit; }
		}

		/// <summary>How many pieces of posted work have run (grows whenever the app did something;
		/// work run through Send, such as reading the screen, is not counted).</summary>
		public long Executed
		{
			get { lock (_gate) return _executed; }
		}

		public void Post(Action action) => Enqueue(action, true);

		private void Enqueue(Action action, bool counted)
		{
			lock (_gate)
			{
				if (_quit)
					return;
				_queue.Enqueue((action, counted));
				Monitor.PulseAll(_gate);
			}
		}

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void OperationStarted()
		{
			lock (_gate)
				_operations.Add(Stopwatch.GetTimestamp());
		}

		public override void OperationCompleted()
		{
			lock (_gate)
			{
				if (_operations.Count > 0)
					_operations.RemoveAt(_operations.Count - 1);
				Monitor.PulseAll(_gate);
			}
		}

		/// <summary>Work queued or running, or an async void method started less than 3 s ago still
		/// running (older ones are taken for background loops).</summary>
		private bool Busy()
		{
			if (_queue.Count > 0 || _running)
				return true;
			var now = Stopwatch.GetTimestamp();
			return _operations.Any(started => now - started < LongRunning);
		}

		public override void Send(SendOrPostCallback d, object state) => Send(() => d(state));

		/// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
		public void Send(Action action) => Send(() => { action(); return 0; });

		public T Send<T>(Func<T> func)
		{
			if (Thread.CurrentThread == Thread)
				return func();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() =>
				{
					try
					{
						result = func();
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				}, false);
				while (!done.Wait(100))
					if (!IsAlive)
						throw new InvalidOperationException("The app has stopped.", Crash);
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>Waits until the app is not busy and nothing has run for <paramref name="quiet"/>; false on timeout.</summary>
		public bool WaitIdle(TimeSpan quiet, TimeSpan timeout)
		{
			var clock = Stopwatch.StartNew();
			lock (_gate)
			{
				while (!_quit)
				{
					if (!Busy())
					{
						var seen = _executed;
						Monitor.Wait(_gate, quiet);
						if (!Busy() && _executed == seen)
							return true;
					}
					else
						Monitor.Wait(_gate, 50);
					if (clock.Elapsed > timeout)
						return false;
				}
			}
			return true;
		}

		public void Quit()
		{
			lock (_gate)
			{
				_quit = true;
				_queue.Clear();
				Monitor.PulseAll(_gate);
			}
		}

		private void Loop()
		{
			SetSynchronizationContext(this);
			while (true)
			{
				(Action action, bool counted) work;
				lock (_gate)
				{
					while (_queue.Count == 0 && !_quit)
						Monitor.Wait(_gate);
					if (_quit)
						return;
					work = _queue.Dequeue();
					_running = true;
				}
				try
				{
					work.action();
				}
				catch (Exception e)
				{
					Crash = e;
					Quit();
				}
				lock (_gate)
				{
					_running = false;
					if (work.counted)
						_executed++;
					Monitor.PulseAll(_gate);
				}
			}
		}
	}
}
