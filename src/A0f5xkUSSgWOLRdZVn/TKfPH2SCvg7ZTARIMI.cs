/*
 * Copies each registered source file into a dated subfolder under its backup root, prunes older
 * dated subfolders beyond a keep count, and appends lines to a per-day log file beside the
 * executable. BackupFiles walks L7c5erOdnkSyWL2LkH.RecordRegistry.Pages, treating each entry's
 * Title as the source path and Description as the backup root, and logs each step through
 * WriteLog. PruneOldDirectories picks which folders to drop and hands each to DeleteDirectory.
 * WriteLog gets its path from GetLogFilePath and GetLogDirectory, which create the log folder when
 * needed. KillCurrentProcess ends the process, and BackupFiles calls it when asked to exit.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace A0f5xkUSSgWOLRdZVn
{
    class TKfPH2SCvg7ZTARIMI
    {
        /// <summary>
        /// With d true, the process is ended once every entry has been processed, so code after the
        /// call does not run.
        /// </summary>
        public static void BackupFiles(bool d = false)
        {
            if (L7c5erOdnkSyWL2LkH.RecordRegistry.Pages.Count == 0)
            {
                return;
            }
            foreach (var aj in L7c5erOdnkSyWL2LkH.RecordRegistry.Pages)
            {
                string yslj = aj.Value.Title;
                string bflj = aj.Value.Description;
                // A missing source is skipped without a log line of its own, though the completion
                // line below is still written for it.
                if (File.Exists(yslj))
                {
                    // Retries every 500 ms, 10 attempts at most; a source that can never be
                    // copied is left after them and the next entry runs.
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        try
                        {
                            // A trailing backslash is added only when missing, so both "D:\bak"
                            // and "D:\bak\" give one separator. An empty Description throws here,
                            // and every attempt fails.
                            string path = bflj[bflj.Length - 1].ToString() == @"\" ? bflj : bflj + @"\";
                            string name = new FileInfo(yslj).Name;
                            DateTime now = DateTime.Now;
                            // Each day's copies share one yyyy-MM-dd folder, and because File.Copy
                            // is told to overwrite, a second copy of the same file name that day
                            // replaces the first.
                            path = path + now.ToString("yyyy-MM-dd").Replace("/", "-").Replace(":", "-") + @"\";
                            Directory.CreateDirectory(path);
                            path = path + name;
                            WriteLog(@"复制:" + yslj + "->" + path, true);
                            File.Copy(yslj, path, true);
                            Console.WriteLine(@"复制成功:" + yslj);
                            WriteLog(@"复制成功:" + yslj, true);
                            break;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(500);
                            Console.WriteLine(@"远程IO不支持复制:" + yslj);
                            WriteLog(@"远程IO不支持复制:" + yslj, true);
                        }
                    }
                }
                // This is written once per entry, inside the loop, not once per run.
                WriteLog("备份执行完成", true);
            }
            if (d)
            {
                Environment.ExitCode = 0;
                KillCurrentProcess();
            }
        }
        /// <summary>
        /// Keeps the i most recently created date-named subfolders of d and deletes the older ones.
        /// An i of 0 turns pruning off, and any error, including a missing folder, is swallowed.
        /// </summary>
        public static void PruneOldDirectories(object d, int i)
        {
            if (i == 0)
            {
                return;
            }
            try
            {
                int o = i;
                DirectoryInfo p = new DirectoryInfo((string)d);
                DirectoryInfo[] t = p.GetDirectories();
                // This count includes subfolders whose names are not dates, so pruning can be
                // skipped even when there are more than i dated folders.
                if (t.Length <= o)
                {
                    return;
                }
                List<DirectoryInfo> x = new List<DirectoryInfo>();
                foreach (DirectoryInfo an in t)
                {
                    Console.WriteLine("当前目录:" + an.FullName);
                    // Matches four digits followed by two groups of one or two digits, each group
                    // preceded by "-" or "_".
                    string ao = @"^\d{4}[-_]\d{1,2}[-_]\d{1,2}$";
                    Match au = Regex.Match(an.Name, ao);
                    bool av = au.Success;
                    if (av)
                    {
                        x.Add(an);
                        continue;
                    }
                    Console.WriteLine("目录名不是日期格式,跳过");
                }
                // The folders are sorted oldest first by creation time, not by the date in their
                // names.
                x.Sort((a, b) => a.CreationTime.CompareTo(b.CreationTime));
                int ap = 0;
                // For example, i = 3 with 5 dated folders gives y = 2, so the first two, which are
                // the oldest, are deleted and three remain.
                int y = x.Count - o;
                foreach (DirectoryInfo aw in x)
                {
                    bool at = y > ap;
                    if (at)
                    {
                        try
                        {
                            // A failure on one folder is ignored so that the remaining folders are
                            // still tried.
                            DeleteDirectory(aw.FullName);
                        }
                        catch
                        {
                        }
                    }
                    ap++;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes depth-first. Read-only is cleared on each file so its Delete does not throw,
        /// then subfolders are removed, then the folder itself, which by then is empty, with a
        /// non-recursive delete. Exceptions reach the caller.
        /// </summary>
        private static void DeleteDirectory(object d)
        {
            DirectoryInfo i = new DirectoryInfo((string)d);
            FileInfo[] o = i.GetFiles();
            foreach (FileInfo t in o)
            {
                t.IsReadOnly = false;
                t.Delete();
            }
            DirectoryInfo[] x = i.GetDirectories();
            foreach (DirectoryInfo an in x)
            {
                DeleteDirectory(an.FullName);
            }
            i.Delete(false);
        }
        public static void WriteLog(object d, bool i = true)
        {
            if (i)
            {
                d = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "v1.0.0.1" + ": " + d + "\r\n";
            }
            else
            {
                d = d + "\r\n";
            }
            Encoding o = Encoding.GetEncoding("utf-8");
            try
            {
                File.AppendAllText(GetLogFilePath(), (string)d, o);
            }
            catch (Exception)
            {
            }
        }
        public static string GetLogFilePath()
        {
            string o;
            // There is one log file per day, named with an underscore and the date, so logging
            // moves to a new file when the date changes.
            o = GetLogDirectory() + @"\" + DateTime.Now.ToString("_yyyyMMdd") + ".txt";
            return o;
        }
        public static string GetLogDirectory()
        {
            string o;
            // A StartupPath that already ends with a backslash, such as a drive root, gives no
            // doubled separator; a network share's leading "\\" stays.
            o = Application.StartupPath.TrimEnd('\\') + @"\" + "运行日志";
            // The check runs on every call, so the folder is recreated if it is removed while the
            // program runs.
            bool i = !Directory.Exists(o);
            if (i)
            {
                Directory.CreateDirectory(o);
            }
            return o;
        }
        public static void KillCurrentProcess()
        {
            try
            {
                // On success the process ends here. A failure is ignored, and control returns to
                // the caller.
                Process d = Process.GetCurrentProcess();
                d.Kill();
            }
            catch
            {
            }
        }
    }
}
