/*
 * Static helpers shared by the whole program: the identity and paths of the running executable,
 * daily run logs plus a separate app log, text reading with byte-order-mark detection, embedded
 * resource loading, start-time figures, and an update check that downloads a newer build, starts
 * it and ends this process. Every run-log write or path lookup goes through LogFilePath or
 * GetRunLogFullName to LogRoot, which creates the logs folder beside the program on demand.
 * NameSpace must be assigned before GetResource builds resource names, and AppStartMenuRoot before
 * AppAutoRunName is read. Shared state is the logLock used by AddLog, the boot-time cache, and
 * isExit, which ExitApp sets.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.Script.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Reflection;
using System.Web;

namespace SELDABEX
{
    public static partial class AppGlobals
    {
        public static int Product_ID;
        public static string NameSpace;
        public static string AppExeName;
        public static string AppStartMenuRoot;      //程序自动运行时注册表项的root
        public static List<Thread> Threads;         //创建的全部线程
        /// <summary>
        /// When true, AddLog returns at once and writes nothing; AppendAppLog does not check it.
        /// </summary>
        public static bool IsForbidAddLog = false;
        /// <summary>
        /// Lets only one thread at a time append to the run log, so concurrent AddLog lines are not
        /// interleaved and do not collide on the file.
        /// </summary>
        private static object logLock = new object();
        public static DateTime _startTime;
        /// <summary>
        /// default(DateTime) means the boot time is not yet computed; SystemStartTime fills it on
        /// first read and then keeps that value.
        /// </summary>
        private static DateTime systemStartTimeCache;
        /// <summary>
        /// Set to true by ExitApp before the process is ended.
        /// </summary>
        public static bool isExit;
        private static string appLicenseKey;

        [DllImport("shell32.dll", EntryPoint = "ILFree", ExactSpelling = true)]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll", EntryPoint = "ILCreateFromPathW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string path);

        [DllImport("shell32.dll", EntryPoint = "SHOpenFolderAndSelectItems", ExactSpelling = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint count, IntPtr items, uint flags);

        public static string AppName
        {
            get
            {
                return Application.ProductName;
            }
        }

        public static string VerSion
        {
            get
            {
                // Version of the executing assembly as a four-part dotted string.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            }
        }

        public static string AppPath
        {
            get
            {
                return System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            }
        }

        public static string AppFullName
        {
            get
            {
                string ret;
                string tmp = Application.ExecutablePath;
                // Every occurrence of resource string 716 in the executable path is replaced with
                // a backslash; otherwise the path is returned as Application.ExecutablePath gives
                // it.
                ret = tmp.Replace(GetResourceString(716).ToString(), "\\");
                return ret;
            }
        }

        public static string AppAutoRunName
        {
            get
            {
                // Path.Combine throws ArgumentNullException if AppStartMenuRoot is still null.
                return Path.Combine(AppStartMenuRoot, AppName);
            }
        }

        public static void AppendAppLog(string txt, bool Addtime = true)
        {
            if (Addtime)
            {
                DateTime dt = DateTime.Now;
                // The time prefix and separator are added before AppendFile receives the text;
                // this log ignores IsForbidAddLog and logLock.
                txt = dt.ToString() + "============" + txt;
            }

            AppendFile("AppLog.txt", txt + "\r\n");
        }

        //添加运行日志
        static public void AddLog(string logtxt, bool AddTime = false)
        {
            // Checked before taking the lock, so a disabled log costs no locking.
            if (IsForbidAddLog)
                return;
            object l = logLock;
            lock (l)
            {


                try
                {
                    // gb2312 is code page 936, the same encoding GetFileEncodeType assumes when a
                    // file has no byte-order mark, so GetRunLog reads these files back correctly.
                    Encoding encod = Encoding.GetEncoding("gb2312");
                    if (AddTime)
                    {
                        DateTime dt = DateTime.Now;
                        logtxt = dt.ToString() + "     " + logtxt;
                    }
                    logtxt += "\r\n";
                    // LogFilePath is evaluated on each call, so lines written after midnight go to
                    // the next day's file; the empty catch keeps any write failure from reaching
                    // the caller.
                    File.AppendAllText(AppGlobals.LogFilePath, logtxt, encod);
                }
                catch { };
            }
        }

        //加载某天的系统运行日志
        public static string LoadLog(DateTime Tm)
        {
            string ret;
            string x;
            x = GetRunLogFullName(Tm);
            // Reads with gb2312 directly instead of detecting a byte-order mark; a missing file
            // yields an empty string through GetFile.
            ret = GetFile(x, System.Text.Encoding.GetEncoding("gb2312"));
            return ret;
        }

        public static string LogFilePath
        {
            get
            {
                string ret;
                // File name is the current local date in year-month-day form plus .log, inside
                // LogRoot, which is created if absent.
                ret = AppGlobals.LogRoot + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                return ret;
            }
        }




        //获取某天的系统运行日志
        public static string GetRunLog(DateTime tm)
        {
            string ret = "";
            string s;
            s = LogRoot + "\\" + tm.ToString("yyyy-MM-dd") + ".log";
            if (!File.Exists(s))
            {
                // A missing file returns the date followed by resource string 864 rather than an
                // empty string, so callers get readable text either way.
                ret = tm.ToString("yyyy-MM-dd") + GetResourceString(864);
                return ret;
            }

            ret = GetFile(s);
            return ret;
        }

        public static string GetRunLogFullName(DateTime tm)
        {
            string ret;
            // Same path rule as LogFilePath but for any day; the file itself is not checked or
            // created, though reading LogRoot still creates the folder.
            string s = LogRoot + "\\" + tm.ToString("yyyy-MM-dd") + ".log";

            ret = s;
            return ret;
        }

        //读取文件的全部文本，编码按文件的字节序标记判断
        public static string GetFile(string Fn)
        {
            // The file is opened twice: once for its first three bytes, then again for the full
            // read.
            return GetFile(Fn, GetFileEncodeType(Fn));
        }

        public static string GetFile(string Fn, Encoding end)
        {
            try
            {
                // ReadAllText still honours a byte-order mark found in the file; the given
                // encoding applies only when none is present.
                return File.ReadAllText(Fn, end);
            }
            catch
            {
                // Any failure, such as a missing or locked file, returns an empty string, the same
                // as an empty file.
                return "";
            }
        }

        //按字节序标记判断文件编码；没有标记时为代码页 936，与 SaveFile、AppendFile、AddLog 写入的一致
        public static Encoding GetFileEncodeType(string Fn)
        {
            // Default used when the file has no recognised mark or cannot be read.
            Encoding ret = Encoding.GetEncoding(936);
            byte[] b = new byte[3];
            try
            {
                using (FileStream fs = new FileStream(Fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // FileShare.ReadWrite lets this read a log that another writer holds open; if
                    // the file is shorter than three bytes or fails to open, the unread bytes stay
                    // zero and no mark matches.
                    fs.Read(b, 0, b.Length);
                }
            }
            catch
            {
            }
            // Example: a file beginning FF FE 41 00 misses the UTF-8 and big-endian tests and is
            // read as little-endian UTF-16.
            if (b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                ret = Encoding.UTF8;
            }
            else if (b[0] == 0xFE && b[1] == 0xFF)
            {
                ret = Encoding.BigEndianUnicode;
            }
            else if (b[0] == 0xFF && b[1] == 0xFE)
            {
                ret = Encoding.Unicode;
            }
            return ret;
        }

        public static string LogRoot
        {
            get
            {
                string ret;
                string a;
                bool p = false;
                a = AppGlobals.AppPath + "\\logs";
                p = !Directory.Exists(a);
                if (p)
                {
                    // Runs on every access, so each AddLog call checks the folder and recreates it
                    // if it was deleted.
                    Directory.CreateDirectory(a);
                }
                ret = a;
                return ret;
            }
        }

        /// <summary>
        /// 程序开始执行的时间
        /// </summary>
        public static DateTime StartTime { get; set; }

        /// <summary>
        /// 系统开机的时间
        /// </summary>
        public static DateTime SystemStartTime
        {
            get
            {
                DateTime ret;
                DateTime _now;
                if (systemStartTimeCache == default(DateTime))
                {
                    _now = DateTime.Now;
                    // The Stopwatch timestamp counts from boot in 64 bits, so it does not wrap
                    // the way Environment.TickCount does after about 24.9 days of uptime; for
                    // example one hour of uptime puts the start one hour before now.
                    systemStartTimeCache = _now.AddSeconds(-(double)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency);
                }
                ret = systemStartTimeCache;
                return ret;
            }
        }

        /// <summary>
        /// 计算经过的毫秒数
        /// </summary>
        public static double EclapseMilliseconds
        {
            get
            {
                double ret;
                TimeSpan ts;
                // If nothing assigns StartTime it stays DateTime.MinValue and the result is the
                // whole span since year 1; a change of the system clock also shifts the result.
                ts = DateTime.Now.Subtract(AppGlobals.StartTime);
                ret = ts.TotalMilliseconds;
                return ret;
            }
        }
        //根据资源属性名称和目录获取图片
        public static Image GetResourceImage(string MainDirectory, string SourceName)
        {
            Image ret = null;
            System.Resources.ResourceManager resourceManager;
            object o;
            try
            {
                // MainDirectory is the ResourceManager base name in this assembly; a new manager
                // is built on each call.
                resourceManager = new System.Resources.ResourceManager(MainDirectory, System.Reflection.Assembly.GetExecutingAssembly());
                o = resourceManager.GetObject(SourceName);
                if (o != null)
                {
                    // An object that is not an Image becomes null through the as cast; a missing
                    // resource set throws and the catch also returns null.
                    ret = (o as Image);
                }
                else
                {
                    ret = null;
                }
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        //根据相对根目录以斜线分隔，获取图片资源
        public static Image GetResourceImage(string SourceName)
        {
            Image ret;
            System.Reflection.Assembly a;
            System.IO.Stream s = null;
            string s_name;
            bool b=false;

            ret = null;
            try
            {
                s_name = SourceName;
                a = System.Reflection.Assembly.GetExecutingAssembly();
                if (a == null)
                {
                    b = false;
                }
                else
                {
                    // SourceName must be the full manifest resource name; an unknown name gives a
                    // null stream and the method returns null.
                    s = a.GetManifestResourceStream(s_name);
                    b = s != null;
                }


                if (b)
                {

                    // The stream is left open because an Image made by FromStream needs its stream
                    // for as long as the image is used.
                    ret = Image.FromStream(s);

                }
            }
            catch
            {
                ret = null;
            }
            return ret;
        }



        //获取内嵌的二进制资源
        public static byte[] GetResourceB(string SourceName)
        {
            byte[] ret = null;
            System.IO.Stream ms = null;
            byte[] data = null;
            try
            {
                string x = SourceName;
                // The name is used exactly as given, unlike GetResource, which prefixes NameSpace
                // and a folder.
                ms = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(x);
                try
                {
                    if (ms != null)
                    {
                        data = new byte[ms.Length];
                        // The buffer is sized from the stream length and filled by a single Read;
                        // the finally block closes the stream whether or not that succeeds.
                        ms.Read(data, 0, data.Length);
                        ret = data;
                    }
                }
                finally
                {
                    if (ms != null)
                    {
                        ms.Close();
                    }
                }

            }
            catch
            {
                ret = null;
            };

            return ret;
        }

        public static byte[] GetResource(string SourceName, string ParentDirtory = "lib")
        {
            byte[] ret = null;
            System.IO.Stream ms;
            try
            {
                string s_name;

                s_name = NameSpace + "." + SourceName;
                if (ParentDirtory != "")
                {
                    // Example with NameSpace "N": SourceName "a.dll" and the default folder give
                    // "N.lib.a.dll", while an empty folder gives "N.a.dll".
                    s_name = NameSpace + "." + ParentDirtory + "." + SourceName;
                }
                ms = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s_name);

                try
                {
                    if (ms != null)
                    {
                        byte[] data = new byte[ms.Length];
                        ms.Read(data, 0, data.Length);
                        ret = data;
                    }
                }
                finally
                {
                    if (ms != null)
                    {
                        ms.Close();
                    }
                }
            }
            catch
            {
                ret = null;
            };

            return ret;
        }

        public static List<T> RandomSortList<T>(List<T> list)
        {
            Random random = new Random();
            // Each element draws one random key and the list is sorted by those keys, giving a
            // shuffled new list while the input stays unchanged.
            return list.OrderBy(x => random.Next()).ToList();
        }

        /// <summary>
        /// 检查更新：服务器上的版本较新时询问（低于最低版本时必须更新），下载到程序目录并启动，然后退出本程序
        /// </summary>
        /// <returns>是否已开始更新</returns>
        public static bool CheckAppNewVersion(string AppName, string NowVersion, string MinVersion)
        {
            string UpUrl = "";
            // UpUrl is filled through ref with the download address that belongs to the returned
            // version.
            string WebVersion = NetHelper.GetWebAppVersion(AppName, ref UpUrl);
            Version NewVersion;
            // An empty answer (no server, or no line for this program) does not parse either.
            if (!Version.TryParse(WebVersion, out NewVersion) || NewVersion <= new Version(NowVersion))
            {
                return false;
            }
            // new Version throws for a NowVersion or MinVersion that does not parse. Below the
            // minimum only an OK box is shown, so the user cannot decline and the download
            // follows.
            if (new Version(NowVersion) < new Version(MinVersion))
            {
                ShowOnMainWindow("当前版本过低，必须更新到 " + WebVersion, AppName, MessageBoxButtons.OK);
            }
            else if (ShowOnMainWindow("发现新版本 " + WebVersion + "，是否现在更新？", AppName, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return false;
            }
            // The download is saved in the program folder under the last segment of UpUrl,
            // replacing any file of that name.
            string Fn = Path.Combine(AppPath, Path.GetFileName(UpUrl));
            // An older file of that name must not pass for this download when the request fails.
            File.Delete(Fn);
            string Err = NetHelper.DownFile(UpUrl, Fn);
            // An empty error string together with an existing file counts as success; otherwise
            // the failure is logged with a timestamp.
            if (Err != "" || !File.Exists(Fn))
            {
                AddLog("新版本下载失败:" + UpUrl + " " + Err, true);
                return false;
            }
            StartProcessByName(Fn);
            // ExitApp ends the process, so the return below is not reached in practice.
            ExitApp();
            return true;
        }

        /// <summary>
        /// Shows a message box on the main window's thread once that window is open: under Mono all
        /// windows share one X connection, and a box pumped from a second thread can break it.
        /// </summary>
        private static DialogResult ShowOnMainWindow(string text, string caption, MessageBoxButtons buttons)
        {
            // Waits up to 100 × 100 ms, about ten seconds, for the first form to open; after that
            // the box is shown without an owner.
            for (int i = 0; i < 100 && Application.OpenForms.Count == 0; i++)
            {
                Thread.Sleep(100);
            }
            // The first open form is taken as the main window.
            Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (main != null && main.InvokeRequired)
            {
                // Invoke blocks the calling thread until the user answers on the window's thread,
                // then the boxed result is cast back.
                return (DialogResult)main.Invoke(new Func<DialogResult>(() => MessageBox.Show(main, text, caption, buttons)));
            }
            // Reached when no form is open or the caller is already on the window's thread.
            return MessageBox.Show(text, caption, buttons);
        }

        public static void ExitApp()
        {
            // isExit is set before shutdown starts; Application.Exit closes the message loops and
            // Environment.Exit(0) then ends the process even if foreground threads are still
            // running.
            isExit = true;
            Application.Exit();
            Environment.Exit(0);
        }

        public static string GetNetAppUpdatePar()
        {
            return NetHelper.UpdateUriAddress;
        }
    }

}
