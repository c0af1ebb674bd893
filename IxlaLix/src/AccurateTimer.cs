using System;
using System.Diagnostics;
using System.Threading;

namespace IxlaLix
{
	/// <summary>
	/// Passed with each <see cref="AccurateTimer.Elapsed"/> tick; the listener sets
	/// <see cref="Processed"/> to tell whether it handled the tick.
	/// </summary>
	public class TimerEventArgs : EventArgs
	{
		private bool processed = false;

		public bool Processed
		{
			get { return processed; }
			set { processed = value; }
		}
	}

	/// <summary>
	/// A periodic timer more regular than <see cref="System.Timers.Timer"/>: its own
	/// above-normal priority thread schedules every tick from a <see cref="Stopwatch"/>, so
	/// late ticks do not push the following ones back. <see cref="Elapsed"/> is raised on that
	/// thread, every <see cref="Interval"/> ms while <see cref="Enabled"/>.
	/// </summary>
	public class AccurateTimer : IDisposable
	{
		public event EventHandler<TimerEventArgs> Elapsed;

		private readonly object sync = new object();
		private int interval;
		private bool enabled = false;
		private int generation = 0;
		private ManualResetEvent stopSignal = new ManualResetEvent(false);

		/// <param name="interval">period of the ticks in ms</param>
		public AccurateTimer(int interval)
		{
			this.interval = interval;
		}

		public int Interval
		{
			get { return interval; }
			set { interval = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				lock (sync)
				{
					if (value == enabled)
						return;
					enabled = value;
					// Each start gets its own generation: a thread that sees another one stops
					generation++;
					stopSignal.Set();
					if (enabled)
					{
						stopSignal = new ManualResetEvent(false);
						int myGeneration = generation;
						ManualResetEvent myStop = stopSignal;
						Thread thread = new Thread(() => Run(myGeneration, myStop));
						thread.IsBackground = true;
						thread.Priority = ThreadPriority.AboveNormal;
						thread.Start();
					}
				}
			}
		}

		private void Run(int myGeneration, ManualResetEvent myStop)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double next = interval;
			while (myGeneration == generation)
			{
				// Sleep until about 1 ms before the tick, then spin to it
				int wait = (int)(next - clock.Elapsed.TotalMilliseconds) - 1;
				if (wait > 0 && myStop.WaitOne(wait))
					break;
				while (clock.Elapsed.TotalMilliseconds < next)
					Thread.SpinWait(20);
				if (myGeneration != generation)
					break;
				EventHandler<TimerEventArgs> handler = Elapsed;
				if (handler != null)
					handler(this, new TimerEventArgs());
				next += interval;
				// Ticks missed by a slow listener are dropped rather than raised in a burst
				if (clock.Elapsed.TotalMilliseconds > next)
					next = clock.Elapsed.TotalMilliseconds + interval;
			}
		}

		public void Dispose()
		{
			Enabled = false;
		}
	}
}
