/*
 * Reads the largest version string from a registry key and starts programs or batch files with
 * redirected streams. GetDotNetVersion compares text values found in subkeys against a
 * caller-given version. Each launch method returns a message string, which is empty when no error
 * text arrived. For the methods that collect error text, a separate thread reads the process's
 * standard error into a shared ErrorLog. The caller polls that ErrorLog for up to about 200 ms and
 * does not wait for the process to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace SELDABEX
{
	public static partial class AppGlobals
	{
		/// <summary>
		/// Begins with resource string 1138 as the lowest value and scans the subkeys whose names
		/// start with resource 1386. It keeps the largest value named by resource 1392 and returns
		/// true only if that value sorts after version. The comparison is textual, not numeric:
		/// "4.8" sorts after "4.10" because '8' follows '1'.
		/// </summary>
		public static bool GetDotNetVersion(string version)
		{
			string a = EncodingNames.ResourceStrings.GetString(1138);
			// When the subkey does not exist, registryKey is null and the exception from
			// GetSubKeyNames leaves the method.
			Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "").OpenSubKey((string)GetResourceString(1296));
			try
			{
				string[] subKeyNames = registryKey.GetSubKeyNames();
				foreach (string name in subKeyNames)
				{
					if (!name.StartsWith(EncodingNames.ResourceStrings.GetString(1386)))
					{
						continue;
					}
					Microsoft.Win32.RegistryKey registryKey2 = registryKey.OpenSubKey(name);
					string @string = (string)registryKey2.GetValue((string)GetResourceString(1392), "");
					bool flag = string.CompareOrdinal(@string, a) > 0;
					if (flag)
					{
						a = @string;
					}
					// A subkey that has its own value is done; only a subkey without one is
					// searched one level further down.
					if (@string != "")
					{
						continue;
					}
					foreach (string childName in registryKey2.GetSubKeyNames())
					{
						Microsoft.Win32.RegistryKey registryKey3 = registryKey2.OpenSubKey(childName);
						@string = (string)registryKey3.GetValue((string)GetResourceString(1392), "");
						if (string.Compare(@string, a) > 0)
						{
							a = @string;
						}
					}
				}
			}
			finally
			{
				if (registryKey != null)
				{
					registryKey.Close();
				}
			}
			return string.Compare(a, version) > 0;
		}

		/// <summary>
		/// Writes nr plus the suffix from resource 1468 to the started program's input, then waits
		/// for it to exit with no time limit; any failure is ignored.
		/// </summary>
		public static void DoCmdA(string nr)
		{
			try
			{
				Process process = new Process();
				process.StartInfo.FileName = EncodingNames.ResourceStrings.GetString(1450);
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.CreateNoWindow = true;
				process.Start();
				process.StandardInput.AutoFlush = true;
				process.StandardInput.WriteLine(nr + (string)GetResourceString(1468));
				process.WaitForExit();
			}
			catch (Exception)
			{
			}
		}

		public static string DoCmdByBat(string nr, string workDirectory, bool creatNoWindow = true)
		{
			string text = "";
			// The tick count gives each call its own file name inside workDirectory.
			string text2 = workDirectory + (string)GetResourceString(724) + DateTime.Now.Ticks.ToString() + (string)GetResourceString(1410);
			text = AppGlobals.DoCmdByBat(nr, workDirectory, text2, creatNoWindow);
			Thread.Sleep(100);
			try
			{
				// Runs after the 100 ms pause; a file that cannot yet be deleted is left in place
				// silently.
				File.Delete(text2);
			}
			catch (Exception)
			{
			}
			return text;
		}

		/// <summary>
		/// If workDirectory is empty, the batch file has already been written when resource 1422 is
		/// returned.
		/// </summary>
		public static string DoCmdByBat(string nr, string workDirectory, string BatFn, bool creatNoWindow = true)
		{
			AppGlobals.ErrorLog a = new AppGlobals.ErrorLog();
			a.Message = "";
			if (BatFn != "")
			{
				SaveFile(BatFn, nr, Encoding.GetEncoding((string)GetResourceString(816)), false);
			}
			if (workDirectory == "")
			{
				return (string)GetResourceString(1422);
			}
			try
			{
				AppGlobals.BatchRunContext b = new AppGlobals.BatchRunContext();
				b.Log = a;
				b.Process = new Process();
				b.Process.StartInfo.FileName = BatFn;
				b.Process.StartInfo.UseShellExecute = false;
				b.Process.StartInfo.RedirectStandardInput = true;
				b.Process.StartInfo.RedirectStandardOutput = true;
				b.Process.StartInfo.RedirectStandardError = true;
				b.Process.StartInfo.CreateNoWindow = creatNoWindow;
				if (workDirectory != "")
				{
					b.Process.StartInfo.WorkingDirectory = workDirectory;
				}
				b.Process.Start();
				// Standard output is drained, or a batch that writes more than the pipe holds blocks.
				b.Process.BeginOutputReadLine();
				Thread.Sleep(200);
				Thread thread = new Thread(new ThreadStart(b.ReadError));
				thread.Start();
				// Polls ten times at 20 ms; error text that finishes later is not returned, and
				// the reader thread keeps running.
				for (int num = 0; num < 10; num++)
				{
					Thread.Sleep(20);
					if (b.Log.Message != "")
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				a.Message = ex.Message;
				AddLog(a.Message, true);
			}
			return a.Message;
		}

		/// <summary>
		/// Sends nr, plus the suffix from resource 1468 when addExit is set, as one input line. It
		/// returns without waiting for exit.
		/// </summary>
		public static string DoCmdNoWaitExit(string nr, string workDirectory = "", bool addExit = true, bool creatNoWindow = true)
		{
			AppGlobals.ExecutionResult c = new AppGlobals.ExecutionResult();
			string text = "";
			c.Message = "";
			try
			{
				AppGlobals.ProcessRunner e = new AppGlobals.ProcessRunner();
				e.Result = c;
				e.Process = new Process();
				e.Process.StartInfo.FileName = EncodingNames.ResourceStrings.GetString(1450);
				e.Process.StartInfo.UseShellExecute = false;
				e.Process.StartInfo.RedirectStandardInput = true;
				e.Process.StartInfo.RedirectStandardOutput = true;
				e.Process.StartInfo.RedirectStandardError = true;
				e.Process.StartInfo.CreateNoWindow = creatNoWindow;
				if (workDirectory != "")
				{
					e.Process.StartInfo.WorkingDirectory = workDirectory;
				}
				e.Process.Start();
				e.Process.BeginOutputReadLine();
				e.Process.StandardInput.AutoFlush = true;
				if (addExit)
				{
					nr += (string)GetResourceString(1468);
				}
				e.Process.StandardInput.WriteLine(nr);
				Thread.Sleep(100);
				Thread thread = new Thread(new ThreadStart(e.ReadError));
				thread.Start();
				for (int num = 0; num < 10; num++)
				{
					Thread.Sleep(20);
					if (e.Result.Message != "")
					{
						break;
					}
				}
				// A reader still blocked after polling is aborted so it does not outlive the call.
				if (thread.IsAlive)
				{
					thread.Abort();
				}
			}
			catch (Exception ex)
			{
				// The exception text is appended after resource 810 to any error text already
				// collected.
				c.Message = c.Message + (string)GetResourceString(810) + ex.Message;
			}
			// The errors collected in c.Message; empty when none arrived.
			text = c.Message;
			return text;
		}

		/// <summary>
		/// Returns at once after starting; an empty result means the program started.
		/// </summary>
		public static string DoProcess(string AppFullName, string args)
		{
			string text = "";
			try
			{
				Process process = new Process();
				process.StartInfo.FileName = AppFullName;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
				process.StartInfo.CreateNoWindow = true;
				try
				{
					process.StartInfo.WorkingDirectory = Path.GetDirectoryName(AppFullName);
				}
				catch (Exception)
				{
				}
				process.StartInfo.Arguments = args;
				process.Start();
				// Both redirected outputs are drained, or a program that writes more than a pipe
				// holds blocks.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}
			catch (Exception ex)
			{
				// A program that cannot be started gives the error text.
				text = ex.Message;
			}
			return text;
		}

		public class ErrorLog
		{
			public string Message;
		}

		public class ExecutionResult : ErrorLog
		{
		}

		public class BatchRunContext
		{
			public ErrorLog Log;
			public Process Process;

			/// <summary>
			/// Runs on its own thread and reads the started process's standard error to its end.
			/// </summary>
			public void ReadError()
			{
				try
				{
					// ReadToEnd returns only when the stream closes, so Message receives the whole
					// error text in one assignment.
					Log.Message = Process.StandardError.ReadToEnd();
				}
				catch (Exception)
				{
				}
			}
		}

		public class ProcessRunner : BatchRunContext
		{
			public ExecutionResult Result
			{
				// Result is a typed view of the same Log field; the cast throws if Log holds a
				// plain ErrorLog.
				get { return (ExecutionResult)Log; }
				set { Log = value; }
			}
		}
	}
}
