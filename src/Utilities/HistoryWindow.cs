/*
 * Keeps a time-ordered list of values, each stamped with the milliseconds elapsed on an internal
 * stopwatch. Add drops entries older than the window, and Reset empties the list and restarts the
 * clock from zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace TelveLin.Installer.Utilities
{
	public class HistoryWindow<T> : IEnumerable<Tuple<long , T>>
	{
		public HistoryWindow(TimeSpan window)
		{
			_window = window;
			_stopwatch.Start();
		}

		public void Reset()
		{
			_history.Clear();
			_stopwatch.Stop();
			_stopwatch.Reset();
			_stopwatch.Start();
		}

		public void Add(T value)
		{
			long time = _stopwatch.ElapsedMilliseconds;

			// Trimming stops once only two entries are left. With a 1000 ms window holding entries
			// at 0, 100 and 200, an add at 5000 removes only the 0 entry and leaves 100, 200 and
			// 5000.
			while (_history.Count > 2 && (time - _history.First.Value.Item1) > _window.TotalMilliseconds) { _history.RemoveFirst(); }

			_history.AddLast(new Tuple<long, T>(time , value));
		}

		public IEnumerator<Tuple<long , T>> GetEnumerator()
		{
			return _history.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public int Count { get { return _history.Count; } }

		public Tuple<long , T> First { get { return _history.First.Value; } }
		public Tuple<long , T> Last  { get { return _history.Last .Value; } }
		

		private TimeSpan _window;

		private LinkedList<Tuple<long , T>> _history   = new LinkedList<Tuple<long , T>>();
		private Stopwatch                   _stopwatch = new Stopwatch();
	}
}
