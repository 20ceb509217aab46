/*
 * Writes and appends text or bytes to disk, strips characters Windows rejects in file names,
 * registers, removes and detects the program under the machine-wide Run registry key, scales form
 * fonts by screen DPI, and builds a desktop shortcut path. The file writers swallow exceptions, so
 * callers get no failure signal except the optional message box. The boot-up helpers use the value
 * named by GetAutoRunName. GetAppBootUpName reads that value back, and CheckAppInBootUps compares
 * it with AppFullName, trimmed and ignoring case. ResetFont relies on GetAllCotrol to reach
 * controls nested in panels and group boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SELDABEX
{
    public static partial class AppGlobals
    {
        /// <summary>
        /// Text is written in code page 936 unless another encoding is passed, and every exception,
        /// including a failed folder creation, is caught.
        /// </summary>
        public static void SaveFile(string Fn, string txt, Encoding end = null, bool ShowErr = false)
        {
            try
            {
                if (end == null)
                {
                    end = Encoding.GetEncoding(936);
                }
                // The folder is created first because File.WriteAllText throws when the target
                // directory does not exist; a plain file name has no folder part to create.
                var Dir = Path.GetDirectoryName(Fn);
                var IsAdd = Dir != "" && !Directory.Exists(Dir);
                if (IsAdd)
                {
                    Directory.CreateDirectory(Dir);
                }
                // Any existing file is overwritten; a failure is shown only when ShowErr is true.
                File.WriteAllText(Fn, txt, end);
            }
            catch (Exception ex)
            {
                if (ShowErr)
                {
                    MessageBox.Show("文件保存失败:" + ex.Message);
                }
            }
            return;
        }

        /// <summary>
        /// 保存文件到指定文件目录
        /// </summary>
        /// <param name="Fn"></param>
        /// <param name="Bts"></param>
        public static void SaveFile(string Fn, byte[] Bts)
        {
            try
            {
                // Creates a missing folder as the text overload does, but errors are always
                // discarded silently and there is no option to show them.
                var Dir = Path.GetDirectoryName(Fn);
                if (Dir != "" && !Directory.Exists(Dir))
                {
                    Directory.CreateDirectory(Dir);
                }
                File.WriteAllBytes(Fn, Bts);
            }
            catch
            {
            }
            return;
        }
        /// <summary>
        /// Appends in code page 936 by default. Unlike SaveFile it does not create a missing
        /// folder, so the append throws and the exception is swallowed.
        /// </summary>
        public static void AppendFile(string Fn, string txt, System.Text.Encoding end = null)
        {
            try
            {
                if (end == null)
                {
                    end = Encoding.GetEncoding(936);
                }
                File.AppendAllText(Fn, txt, end);
            }
            catch
            {
            }
            return;
        }


        /// <summary>
        /// Removes these nine characters, so "a:b?.txt" becomes "ab.txt". Backslash and slash are
        /// removed too, so a full path collapses into a single name.
        /// </summary>
        public static string c_去除不支持的路径字符(string p)
        {
            p = p.Replace("\\", "");
            p = p.Replace("/", "");
            p = p.Replace(":", "");
            p = p.Replace("*", "");
            p = p.Replace("?", "");
            p = p.Replace("\"", "");
            p = p.Replace("<", "");
            p = p.Replace(">", "");
            p = p.Replace("|", "");
            return p;
        }
        /// <summary>
        /// 设置程序开机自启动
        /// </summary>
        /// <param name="FileName"></param>
        public static void addAppToBootUp(string FileName)
        {
            try
            {
                // Writes under HKEY_LOCAL_MACHINE. If opening or writing throws, the catch shows a
                // message box.
                var Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (Key == null)
                {
                    Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // If the key is still null, the method returns quietly without any message.
                var IsError = Key == null;
                if (IsError)
                {
                    return;
                }
                // The stored data is FileName followed by one double-quote character.
                // GetAppBootUpName removes quotes before comparing it.
                Key.SetValue((string)GetAutoRunName(), FileName + "\"");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("程序设置开机自启动失败:" + ex.Message);
            }
        }

        /// <summary> 
        /// 取消程序自动启动 
        /// </summary> 
        public static bool RemovAppFromBootUp()
        {
            // Deletes the value named by GetAutoRunName. The false argument keeps a missing value
            // from throwing, so the method still returns true in that case.
            var AppName = (string)GetAutoRunName();
            try
            {
                RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                bool isExist = Key == null;

                // isExist is true when the writable open failed. Any exception from the fallback
                // open or from the delete makes the method return false.
                if (isExist)
                {
                    Key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
                Key.DeleteValue(AppName, false);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary> 
        /// 检测本机指定程序是否在开机自动启动中 
        /// </summary> 
        /// <returns></returns> 
        public static bool CheckAppInBootUps()
        {
            bool Result;
            // Result is true only when GetAppBootUpName finds a Run entry whose path matches
            // AppFullName.
            string AppName = AppFullName;
            Result = CheckAppInBootUps(GetAppBootUpName(), AppName);
            if (Result == true)
            {
                return true;
            }
            Result = false;
            return Result;
        }

        /// <summary>
        /// 获取设置的开机启动项名称
        /// </summary>
        /// <returns></returns>
        public static string GetAppBootUpName()
        {
            string ValName = "";
            string AppName = (string)GetAutoRunName();
            string[] subkeyNames;

            try
            {
                // The first attempt opens the Run path with appLicenseKey appended. When that key
                // is absent, the method falls back to the plain Run key opened read-only.
                RegistryKey Key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run" + appLicenseKey, true);
                if (Key == null)
                {
                    Key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
                subkeyNames = Key.GetValueNames();
                // Only the value whose name exactly equals GetAutoRunName, case included, is
                // examined. The loop stops after that value whether or not its path matches.
                for (int i = 0; i < subkeyNames.Length; i++)
                {
                    if (!subkeyNames[i].Equals(AppName))
                    {
                        continue;
                    }
                    // Quotes are stripped and the text is trimmed, so a quoted path compares equal
                    // to the bare AppFullName.
                    string ApptPath = Key.GetValue(subkeyNames[i]).ToString().Replace("\"", "").Trim();
                    bool IsIts = CheckAppInBootUps(ApptPath, AppFullName);
                    if (IsIts == true)
                    {
                        ValName = ApptPath;
                        return ValName;
                    }
                    break;
                }
            }
            catch (System.Exception)
            {
                // A missing key, a null value or any registry error returns "", the same result as
                // no match.
                return "";
            }
            ValName = "";
            return ValName;
        }



        /// <summary>
        /// 按系统分辨率调整窗体控件字体
        /// </summary>
        public static void ResetFont(System.Windows.Forms.Form fm)
        {
            List<Control> controlList;
            float dpiScale;


            // DpiX divided by 96 gives the scale: 144 dpi gives 1.5. At exactly 96 dpi nothing is
            // changed.
            using (Graphics g = fm.CreateGraphics()) dpiScale = g.DpiX / 96f;//得到系统的分辨率
            if (dpiScale == 1f)
            {
                return;
            }

            // Only direct children of the form are visited here, and user controls are skipped
            // along with everything inside them.
            foreach (Control c in fm.Controls)
            {
                if (c is UserControl)
                {
                    continue;
                }
                Boolean IsSetFont;
                var IsNoSize = c is Panel || c is GroupBox;

                if (IsNoSize)
                {
                    // GetAllCotrol returns leaf controls only, so a nested container that has
                    // children is not resized itself, only its descendants.
                    controlList = GetAllCotrol(c);   //获得控件组中的所有控件
                    foreach (Control control in controlList)
                    {
                        var IsOK = control is TextBox || control is ComboBox || control is GroupBox || control is Label;
                        if (IsOK)
                        {
                            // Size is divided by the scale, so a 9 pt label at 1.5 becomes 6 pt. A
                            // second call to ResetFont shrinks fonts again.
                            control.Font = new Font(control.Font.FontFamily, control.Font.Size / dpiScale);
                        }
                    }
                }

                // A top-level GroupBox has its descendants resized above and is resized here
                // itself, as are top-level text boxes, combo boxes and labels.
                IsSetFont = (c is TextBox || c is ComboBox || c is GroupBox || c is Label);
                if (IsSetFont)
                {
                    c.Font = new Font(c.Font.FontFamily, c.Font.Size / dpiScale);
                }
            }
            return;
        }


        /// <summary>
        /// Recurses depth-first. A control with no children, including an empty panel, is added as
        /// a leaf.
        /// </summary>
        public static List<Control> GetAllCotrol(Control T)
        {
            List<Control> list = new List<Control>();
            foreach (Control c in T.Controls)
            {
                if (c.Controls.Count > 0) list.AddRange(GetAllCotrol(c));
                else list.Add(c);
            }
            return list;
        }



        public static string GetDesktopShortcutPath(string exePath)
        {
            // For an exePath ending in "tool.exe" this returns the desktop folder plus "tool.lnk".
            // The file is neither checked nor created.
            string Dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";//获取桌面路径
            string fileName = Path.GetFileNameWithoutExtension(exePath);
            return Dir + fileName + ".lnk";
        }

        public static string GetDesktopShortcutPath()
        {
            return AppGlobals.GetDesktopShortcutPath(AppExeName);
        }

        /// <summary>
        /// 开机启动项中的路径是否指向本程序（不区分大小写）
        /// </summary>
        public static bool CheckAppInBootUps(string BootUpPath, string AppPath)
        {
            // Null or empty on either side gives false. Otherwise both strings are trimmed and
            // compared ordinally, ignoring case.
            if (string.IsNullOrEmpty(BootUpPath) || string.IsNullOrEmpty(AppPath))
            {
                return false;
            }
            return string.Equals(BootUpPath.Trim(), AppPath.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
