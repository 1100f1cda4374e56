/*
 * Appends timestamped lines to named log files in the log folder under the workplace root, with
 * one shared Log object per name. Create caches instances by lower-cased name. The private
 * constructor rotates an oversized file to a .bak copy, then writes a blank line and the process
 * command line. Every write goes through WriteText, which holds a system-wide named mutex built
 * from the log name, so several processes append to the same file in turn.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Text;
namespace Domino
{
	public class Log
	{
		/// <summary>
		/// Prefix for every line: a process named app with id 42 gives "app(42)".
		/// </summary>
		private string ProcessName = string.Format("{0}({1})", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id);
		private string LogFile = null;
		private string LogDir = null;
		private Mutex Mutex = null;
		private const int MaxFileLength = 100000;  // максимальная длина файла, при превышении которой он копируется во "*.bak"
		private Log(string name)
		{
			LogDir = Path.Combine(Workplace.Root, "log");
			LogFile = Path.Combine(LogDir, name + ".log");
			try
			{
				// Every process opening the same log name gets the same named mutex. WriteText is
				// called below while the mutex is still held and waits on it again, which a mutex
				// allows for its owning thread. WriteText's own release balances that extra wait,
				// so only the finally block here frees the mutex.
				Mutex = new Mutex(false, string.Format("Domino.Workplace.Log.{0}.Mutex", name));
				Mutex.WaitOne();
				Directory.CreateDirectory(LogDir);
				if (File.Exists(LogFile))
				{
					// Rotation: a file longer than 100000 bytes is copied over any earlier .bak
					// and then emptied, so only one older generation is kept.
					if (new FileInfo(LogFile).Length > MaxFileLength)
					{
						string log_back_file = Path.Combine(LogDir, name + ".bak");
						File.Copy(LogFile, log_back_file, true);
						File.WriteAllText(LogFile, ""); 
					}
				}
				else
				{
					File.WriteAllText(LogFile, "");
				}
				WriteText("");
				WriteLine(Environment.CommandLine);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Create Log -- " + e.GetType());
			}
			finally
			{
				if (Mutex != null) Mutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// Names differ only in case map to one instance, so Create("Update") and Create("update")
		/// share a file.
		/// </summary>
		public static Log Create(string name)
		{
			Log L;
			string key = name.ToLower();
			if (logs == null)
				logs = new Dictionary<string, Log>();
			if (logs.TryGetValue(key, out L))
				return L; 
			else
			{
				L= new Log(key);
				logs[key] = L;
				return L;
			}
		}
		private const int MaxWriteCount = 1000;
		private static Dictionary<string, Log> logs = null;
		private static Log workplace_log = null;
		public static Log WorkplaceLog
		{
			get
			{
				if (workplace_log == null)
					workplace_log = Create("workplace");
				return workplace_log;
			}
		}
		private static Log update_log = null;
		public static Log UpdateLog
		{
			get
			{
				if (update_log == null)
					update_log = Create("update");
				return update_log;
			}
		}
		#region TEXT
		private void WriteText(string text)
		{
			try
			{
				if (Mutex != null) Mutex.WaitOne();
				string[] txt = new string[] { text };
				File.AppendAllLines(LogFile, txt, System.Text.Encoding.UTF8);
			}
			catch (Exception e)
			{
				MessageBox.Show(text + "\n" + e.Message, "log -- " + e.GetType());
			}
			finally
			{
				if (Mutex != null) Mutex.ReleaseMutex();
			}
		}
		#endregion TEXT
		#region SHOW
		public void Show(string msg, params object[] args)
		{
			Show(string.Format(msg, args));
		}
		public void WriteLine(string msg, params object[] args)
		{
			WriteLine(string.Format(msg, args));
		}
		public void Show(string msg)
		{
			MessageBox.Show(msg, Process.GetCurrentProcess().ProcessName);
			WriteLine(msg);
		}
		public void WriteLine(string msg)
		{
			// Produces lines such as "app(42)<tab>dd.MM.yyyy HH:mm:ss <tab>msg". The date format
			// ends in a space, so a space comes before the second tab.
			WriteText(string.Format("{0}\t{1}\t{2}", ProcessName, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss "), msg));
		}
		#endregion SHOW
	}
}
