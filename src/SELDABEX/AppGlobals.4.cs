/*
 * Shared static helpers: the static constructor fills the app-wide fields from embedded resource
 * strings and the Application object, and public utilities handle MD5 hex digests, Unix-style
 * timestamp conversion, regex splitting, hex strings, chunked file copy with progress, and a delay
 * that keeps the UI responsive. Most internal members take and return object, cast to the real
 * type and forward one framework call, so the call sites deal only in object. CopyFile reports
 * through a WebDownUpProgress instance instead of throwing, and ComputeMd5Text,
 * ConvertDataTimeLong and ToHexString build on the small wrappers below them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SELDABEX
{
	public static partial class AppGlobals
	{
		/// <summary>
		/// Runs once before the first use of any AppGlobals member. It sets the product id,
		/// resource-based names, an empty thread list, the log lock object and the logging and exit
		/// flags. A missing resource id or a failed cast here makes the type unusable for the rest
		/// of the process.
		/// </summary>
		static AppGlobals()
		{
			Product_ID = 21;
			NameSpace = (string)GetResourceString(1962);
			AppExeName = (string)GetProductName();
			AppStartMenuRoot = (string)GetResourceString(1986);
			Threads = new List<Thread>();
			IsForbidAddLog = false;
			logLock = new object();
			isExit = false;
			appLicenseKey = (string)GetResourceString(2006);
		}

		public static string GetStartMenuShortcutPath(string RootName, string ChildName)
		{
			// Resolves under the current user's Start Menu Programs folder; neither the root nor
			// the child is checked for existence.
			string programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
			string rootPath = Path.Combine(programsPath, RootName);
			return Path.Combine(rootPath, ChildName);
		}

		/// <summary>
		/// 32位MD5加密方式
		/// </summary>
		/// <param name="input">sting转byte[]方式：byte[] buffer = System.Text.Encoding.Unicode.GetBytes(input);或者byte[] buffer = System.Text.Encoding.UTF32.GetBytes(input);</param>
		public static string ComputeMd5Hex(byte[] input)
		{
			// The digest is always 16 bytes, whatever the input length.
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] hash = md5.ComputeHash(input);
			string result = "";
			for (int i = 0; i < hash.Length; i++)
			{
				// Each byte gives two digits, so 0x0A adds "0a" and the result has 32 characters.
				result = (string)ConcatTwo(result, Convert.ToString(hash[i], 16).PadLeft(2, '0'));
			}
			return result;
		}

		/// <summary>
		/// 32位MD5加密方式
		/// </summary>
		/// <param name="input">源字符串</param>
		public static string ComputeMd5Text(string input)
		{
			// Text is encoded as UTF-8 first, so the same string hashed through ComputeMd5Hex with
			// Unicode or UTF-32 bytes gives a different digest.
			return ComputeMd5Hex(((Encoding)GetUtf8Encoding()).GetBytes(input));
		}

		/// <summary>
		/// DateTime时间格式转换为Unix时间戳格式
		/// </summary>
		/// <param name="dt"> DateTime时间格式</param>
		/// <returns>Unix时间戳格式</returns>
		public static long ConvertDataTimeLong(DateTime dt)
		{
			// The Unix epoch is shifted to local time, so dt is expected in local time as well;
			// the result counts from local midnight of the epoch day.
			DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			TimeSpan elapsedTime = dt.Subtract(startTime);
			long ticks = elapsedTime.Ticks;
			// Drops the last four decimal digits of the tick count, which is a truncating division
			// by 10000 and turns 100 ns ticks into milliseconds: 25,000,000 ticks becomes "2500"
			// ms. A span under 1000 ticks has fewer than four digits, so Substring throws; a
			// negative span keeps its minus sign in the text.
			ticks = long.Parse(ticks.ToString().Substring(0, GetLength(ticks.ToString()) - 4));
			return ticks;
		}

		/// <summary>
		/// Unix时间戳格式转换为DateTime时间格式
		/// </summary>
		/// <param name="d">Unix时间戳格式</param>
		/// <returns>DateTime时间格式</returns>
		public static DateTime ConvertLongDateTime(long d)
		{
			DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			// The number is not multiplied; a resource string is appended to its decimal text and
			// the result is parsed as ticks, so any non-digit in that resource makes long.Parse
			// throw.
			long ticks = long.Parse(string.Concat(d.ToString(), (string)GetResourceString(1934)));
			TimeSpan timeSpan = new TimeSpan(ticks);
			return startTime.Add(timeSpan);
		}

		/// <summary>
		/// 时间戳转为C#格式时间
		/// </summary>
		/// <param name="longDt">时间戳字符串</param>
		/// <returns>C#格式时间</returns>
		public static DateTime ConvertLongDateTime(string longDt)
		{
			// Same conversion as the long overload, but it takes text and never throws.
			DateTime result;
			try
			{
				DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
				long ticks = long.Parse((string)ConcatTwo(longDt, EncodingNames.ResourceStrings.GetString(1934)));
				TimeSpan timeSpan = new TimeSpan(ticks);
				result = startTime.Add(timeSpan);
			}
			catch
			{
				// Any failure, including non-numeric input, null or overflow, yields
				// DateTime.MinValue instead of an exception, so callers must treat that value as
				// "not parsed".
				result = default(DateTime);
			}
			return result;
		}

		/// <summary>
		/// 根据分割字符串分割
		/// </summary>
		/// <param name="Source">需要分割的字符串</param>
		/// <param name="SplitString">分割字符串</param>
		/// <returns>数组</returns>
		public static string[] Split(string Source, string SplitString)
		{
			// SplitString is a regular expression, not a literal: "." splits on every character
			// and "|" on empty matches, so literal separators with metacharacters need
			// Regex.Escape first.
			return new System.Text.RegularExpressions.Regex(SplitString).Split(Source);
		}

		/// <summary>
		/// byte[] 转16进制字符串
		/// </summary>
		public static string ToHexString(this byte[] bytes)
		{
			string hex = string.Empty;
			// Null and zero-length arrays give an empty string instead of an exception.
			bool isEmpty = bytes == null || bytes.Length < 1;
			if (isEmpty)
			{
				return "";
			}
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				// Each byte is formatted with a format string taken from the resources and
				// appended in order; the string grows by concatenation, so long arrays cost
				// quadratic time.
				hex = (string)ConcatTwo(hex, string.Format(EncodingNames.ResourceStrings.GetString(1946), (object)b));
			}
			return hex;
		}

		/// <summary>
		/// 文件拷贝
		/// </summary>
		/// <param name="Sour">源</param>
		/// <param name="Dest">目的</param>
		/// <param name="pgbar">进度条</param>
		public static void CopyFile(string Sour, string Dest, WebDownUpProgress pgbar)
		{
			FileInfo fileInfo = new FileInfo(Sour);
			// A size preset by the caller is kept; only an unset (zero) total is taken from the
			// source file.
			if (pgbar.Size == 0L)
			{
				pgbar.Size = fileInfo.Length;
			}
			FileStream sourceStream = null;
			FileStream targetStream = null;
			// Buffer size grows with the file: 128 KB by default, 1024 KB above 10 MiB, and 4086
			// KB above 1 GiB; a 50 MiB file is read in 1024 KB chunks.
			int bufferKb = 128;
			if (fileInfo.Length > 10485760L)
			{
				bufferKb = 1024;
				if (fileInfo.Length > 1073741824L)
				{
					bufferKb = 4086;
				}
			}
			byte[] buffer = new byte[bufferKb * 1024];
			int bytesRead = 0;
			try
			{
				// The source is opened with FileShare.ReadWrite so it can be copied while another
				// process still has it open for writing; the target is created or truncated.
				sourceStream = new FileStream(Sour, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				targetStream = new FileStream(Dest, FileMode.Create);
				while (true)
				{
					bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
					// The write and flush run before the zero check, so the final empty read
					// writes nothing and the loop ends without adding to the progress.
					WriteBytes(targetStream, buffer, 0, bytesRead);
					targetStream.Flush();
					if (bytesRead == 0)
					{
						break;
					}
					pgbar.AddDidSize(bytesRead);
				}
			}
			catch (Exception ex)
			{
				// Errors are appended to pgbar.Err and not rethrown; the caller must inspect Err
				// to learn the copy failed, and the target may be left partly written.
				pgbar.Err += (string)GetExceptionMessage(ex);
			}
			finally
			{
				// Streams are closed in the finally block whether or not the copy succeeded; a
				// stream that failed to open is still null and is skipped.
				if (sourceStream != null)
				{
					CloseStream(sourceStream);
				}
				if (targetStream != null)
				{
					CloseStream(targetStream);
				}
			}
		}

		internal static object GetProductName()
		{
			return Application.ProductName;
		}

		internal static object GetProductVersion()
		{
			return Application.ProductVersion;
		}

		internal static object GetStartupPath()
		{
			return Application.StartupPath;
		}

		internal static object GetExecutablePath()
		{
			return Application.ExecutablePath;
		}

		/// <summary>
		/// Every resource-based name in this class goes through EncodingNames.ResourceStrings by
		/// numeric id.
		/// </summary>
		internal static object GetResourceString(int id)
		{
			return EncodingNames.ResourceStrings.GetString(id);
		}

		/// <summary>
		/// Every object-typed wrapper casts its arguments directly, so a value of another type
		/// throws InvalidCastException instead of being converted.
		/// </summary>
		internal static object ReplaceText(object text, object oldValue, object newValue) => ((string)text).Replace((string)oldValue, (string)newValue);

		internal static object ConcatThree(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		internal static object ConcatTwo(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		internal static DateTime GetNow()
		{
			return DateTime.Now;
		}

		internal static object ConcatFour(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		/// <summary>
		/// Throws ArgumentException when the encoding name is unknown to the runtime.
		/// </summary>
		internal static object GetEncodingByName(object name)
		{
			return Encoding.GetEncoding((string)name);
		}

		internal static object GetLogFilePath()
		{
			return LogFilePath;
		}

		internal static void AppendAllText(object path, object contents, object encoding)
		{
			File.AppendAllText((string)path, (string)contents, (Encoding)encoding);
		}

		/// <summary>
		/// Must be called on the thread that entered the monitor; otherwise Monitor.Exit throws
		/// SynchronizationLockException.
		/// </summary>
		internal static void ExitMonitor(object lockObject)
		{
			Monitor.Exit(lockObject);
		}

		internal static object GetLogRoot()
		{
			return LogRoot;
		}

		internal static bool FileExists(object path)
		{
			return File.Exists((string)path);
		}

		internal static bool DirectoryExists(object path)
		{
			return Directory.Exists((string)path);
		}

		internal static bool DateTimesEqual(DateTime first, DateTime second)
		{
			return first == second;
		}

		internal static int GetTickCount()
		{
			return Environment.TickCount;
		}

		internal static DateTime GetStartTime()
		{
			return StartTime;
		}

		internal static TimeSpan SubtractDateTimes(DateTime first, DateTime second)
		{
			return first - second;
		}

		internal static object GetExecutingAssembly()
		{
			return Assembly.GetExecutingAssembly();
		}

		internal static object GetResourceObject(object manager, object name) => ((ResourceManager)manager).GetObject((string)name);

		internal static object GetExceptionMessage(object exception) => ((Exception)exception).Message;

		internal static object GetManifestStream(object assembly, object name) => ((Assembly)assembly).GetManifestResourceStream((string)name);

		internal static object ImageFromStream(object stream)
		{
			return Image.FromStream((Stream)stream);
		}

		internal static long GetStreamLength(object stream) => ((Stream)stream).Length;

		internal static int ReadStream(object stream, object buffer, int offset, int count) => ((Stream)stream).Read((byte[])buffer, offset, count);

		internal static void DisposeObject(object disposable) => ((IDisposable)disposable).Dispose();

		/// <summary>
		/// Uses ordinal == on strings, so case and culture matter and two nulls count as equal.
		/// </summary>
		internal static bool StringNotEquals(object first, object second)
		{
			return (string)first != (string)second;
		}

		internal static object ConcatArray(object values)
		{
			return string.Concat((string[])values);
		}

		internal static object GetVersion()
		{
			return VerSion;
		}

		internal static object GetUpdateParameters()
		{
			return GetNetAppUpdatePar();
		}

		internal static void ExitAppNow()
		{
			ExitApp();
		}

		internal static DialogResult ShowMessage(object text)
		{
			return MessageBox.Show((string)text);
		}

		internal static void DeleteFile(object path)
		{
			File.Delete((string)path);
		}

		internal static object HttpGet(object url)
		{
			return NetHelper.HttpGetText((string)url);
		}

		internal static object SplitByOptions(object text, object separators, StringSplitOptions options) => ((string)text).Split((string[])separators, options);

		internal static object ToLowerText(object text) => ((string)text).ToLower();

		internal static bool StringEquals(object first, object second)
		{
			return (string)first == (string)second;
		}

		internal static object SplitByChars(object text, object separators) => ((string)text).Split((char[])separators);

		/// <summary>
		/// Throws FormatException for non-numeric text and OverflowException outside the Int32
		/// range.
		/// </summary>
		internal static int ParseInt(object text)
		{
			return int.Parse((string)text);
		}

		internal static int GetLength(object text) => ((string)text).Length;

		internal static int MaxInt(int first, int second)
		{
			return Math.Max(first, second);
		}

		internal static object GetDirectoryName(object path)
		{
			return Path.GetDirectoryName((string)path);
		}

		internal static object CreateDirectory(object path)
		{
			return Directory.CreateDirectory((string)path);
		}

		internal static void WriteAllBytes(object path, object bytes)
		{
			File.WriteAllBytes((string)path, (byte[])bytes);
		}

		internal static void DoEvents()
		{
			Application.DoEvents();
		}

		internal static object GetParentControl(object control) => ((Control)control).Parent;

		internal static Point PointToScreen2(object control, Point point) => ((Control)control).PointToScreen(point);

		internal static object GetCurrentProcess()
		{
			return Process.GetCurrentProcess();
		}

		internal static void KillProcess(object process) => ((Process)process).Kill();

		/// <summary>
		/// Four-digit year, two-digit month and two-digit day joined by dashes, in the current
		/// culture's calendar.
		/// </summary>
		public static string GetDateString(DateTime tm)
		{
			return tm.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Waits the given milliseconds while the window goes on handling its messages.
		/// </summary>
		public static void DealyTime(long ms)
		{
			// Elapsed time comes from Stopwatch, so changes to the system clock do not shorten or
			// stretch the wait; a zero or negative ms returns at once.
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < ms)
			{
				// Pumping messages keeps the window painting and responding, but it also lets
				// other UI events, including reentrant calls, run during the wait.
				DoEvents();
				// The 1 ms sleep keeps the loop from spinning a core; the actual wait can run
				// slightly past ms.
				Thread.Sleep(1);
			}
		}

		internal static object GetDateString2(DateTime tm)
		{
			return GetDateString(tm);
		}

		internal static bool StringContains(object text, object value) => ((string)text).Contains((string)value);

		internal static object GetFileVersion(object versionInfo) => ((FileVersionInfo)versionInfo).FileVersion;

		/// <summary>
		/// OpenSubKey returns null when the subkey does not exist, and callers must check for it.
		/// </summary>
		internal static object OpenSubKey2(object key, object name) => ((RegistryKey)key).OpenSubKey((string)name);

		/// <summary>
		/// Culture-sensitive comparison, unlike StringEquals, so results can differ from ordinal
		/// ordering.
		/// </summary>
		internal static int CompareStrings(object first, object second)
		{
			return string.Compare((string)first, (string)second);
		}

		internal static object GetSubKeyNames2(object key) => ((RegistryKey)key).GetSubKeyNames();

		internal static void Delay(long milliseconds)
		{
			DealyTime(milliseconds);
		}

		internal static object GetStartInfo(object process) => ((Process)process).StartInfo;

		internal static void SetFileName(object startInfo, object fileName) => ((ProcessStartInfo)startInfo).FileName = (string)fileName;

		internal static void SetUseShellExecute(object startInfo, bool value) => ((ProcessStartInfo)startInfo).UseShellExecute = value;

		internal static void SetRedirectStandardInput(object startInfo, bool value) => ((ProcessStartInfo)startInfo).RedirectStandardInput = value;

		internal static void SetRedirectStandardOutput(object startInfo, bool value) => ((ProcessStartInfo)startInfo).RedirectStandardOutput = value;

		internal static void SetRedirectStandardError(object startInfo, bool value) => ((ProcessStartInfo)startInfo).RedirectStandardError = value;

		internal static void SetCreateNoWindow(object startInfo, bool value) => ((ProcessStartInfo)startInfo).CreateNoWindow = value;

		/// <summary>
		/// Properties set through the StartInfo wrappers above must be in place before this call to
		/// take effect.
		/// </summary>
		internal static bool StartProcess(object process) => ((Process)process).Start();

		internal static void StartThread(object thread) => ((Thread)thread).Start();

		/// <summary>
		/// Only usable when RedirectStandardInput was set to true and UseShellExecute to false
		/// before the process started.
		/// </summary>
		internal static object GetStandardInput(object process) => ((Process)process).StandardInput;

		internal static void SetAutoFlush(object writer, bool value) => ((StreamWriter)writer).AutoFlush = value;

		internal static void WriteLine2(object writer, object text) => ((TextWriter)writer).WriteLine((string)text);

		internal static void SetWorkingDirectory(object startInfo, object directory) => ((ProcessStartInfo)startInfo).WorkingDirectory = (string)directory;

		internal static void SetArguments(object startInfo, object arguments) => ((ProcessStartInfo)startInfo).Arguments = (string)arguments;

		internal static void WaitForExit2(object process) => ((Process)process).WaitForExit();

		internal static object ReadToEnd3(object reader) => ((TextReader)reader).ReadToEnd();

		internal static object StartProcessWithArgs(object fileName, object arguments)
		{
			return Process.Start((string)fileName, (string)arguments);
		}

		internal static bool IntPtrNotEquals(IntPtr first, IntPtr second)
		{
			return first != second;
		}

		internal static object StartProcessByName(object fileName)
		{
			return Process.Start((string)fileName);
		}

		internal static int GetProcessId(object process) => ((Process)process).Id;

		internal static bool CloseMainWindow2(object process) => ((Process)process).CloseMainWindow();

		internal static object GetFileEncoding(object path)
		{
			return GetFileEncodeType((string)path);
		}

		internal static void WriteBytes(object stream, object buffer, int offset, int count) => ((Stream)stream).Write((byte[])buffer, offset, count);

		internal static void CloseStream(object stream) => ((Stream)stream).Close();

		internal static object GetUtf8Encoding()
		{
			return Encoding.UTF8;
		}

		internal static object GetBaseStream(object reader) => ((BinaryReader)reader).BaseStream;

		internal static object ReadBytes2(object reader, int count) => ((BinaryReader)reader).ReadBytes(count);

		internal static object GetBigEndianUnicode()
		{
			return Encoding.BigEndianUnicode;
		}

		internal static void WriteAllText(object path, object contents, object encoding)
		{
			File.WriteAllText((string)path, (string)contents, (Encoding)encoding);
		}

		/// <summary>
		/// The permission check chooses whether the returned key allows writes.
		/// </summary>
		internal static object OpenSubKeyWithPermission(object key, object name, RegistryKeyPermissionCheck permissionCheck) => ((RegistryKey)key).OpenSubKey((string)name, permissionCheck);

		internal static object GetAutoRunName()
		{
			return AppAutoRunName;
		}

		internal static void SetRegistryValue(object key, object name, object value) => ((RegistryKey)key).SetValue((string)name, value);

		internal static object OpenSubKeyWritable(object key, object name, bool writable) => ((RegistryKey)key).OpenSubKey((string)name, writable);

		/// <summary>
		/// With throwOnMissingValue true a missing value throws ArgumentException; with false the
		/// call does nothing.
		/// </summary>
		internal static void DeleteRegistryValue(object key, object name, bool throwOnMissingValue) => ((RegistryKey)key).DeleteValue((string)name, throwOnMissingValue);
	}
}
