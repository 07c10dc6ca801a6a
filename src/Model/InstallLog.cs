using System;
using System.Collections.Generic;

namespace TelveLin.Installer.Model
{
	/// <summary>
	/// The installation log. Lines stay until they have been sent to the installation registry.
	/// Every member locks the log itself, as ProductDatabase.SyncLog does.
	/// </summary>
	public class InstallLog
	{
		private List<string> _messages = new List<string>();

		public void Info(string format, params object[] args)
		{
			Add("INFO", format, args);
		}

		public void Error(string format, params object[] args)
		{
			Add("ERROR", format, args);
		}

		/// <summary>
		/// Gets the lines not yet sent, oldest first
		/// </summary>
		public IEnumerable<string> Messages
		{
			get
			{
				lock (this)
				{
					return _messages.ToArray();
				}
			}
		}

		/// <summary>
		/// Removes the oldest lines
		/// </summary>
		/// <param name="count">The number of lines to remove</param>
		public void Pop(int count)
		{
			lock (this)
			{
				_messages.RemoveRange(0, count);
			}
		}

		private void Add(string level, string format, object[] args)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, string.Format(format, args));

			lock (this)
			{
				_messages.Add(line);
			}
		}
	}
}
