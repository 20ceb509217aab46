using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SELDABEX;
using Xunit;

namespace Backup.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RunLogLinesComeBackForTheDay()
        {
            AppGlobals.AddLog("第一行 " + Guid.NewGuid());
            string second = "第二行 " + Guid.NewGuid();
            AppGlobals.AddLog(second, true);

            Assert.Contains(second, AppGlobals.LoadLog(DateTime.Now));
            Assert.Contains(second, AppGlobals.GetRunLog(DateTime.Now));
            // Today's run log is the same file as LogFilePath.
            Assert.Equal(AppGlobals.LogFilePath, AppGlobals.GetRunLogFullName(DateTime.Now));
            // The text starts with the requested day in yyyy-MM-dd form.
            Assert.StartsWith("2000-01-01", AppGlobals.GetRunLog(new DateTime(2000, 1, 1)));

            string app = "应用 " + Guid.NewGuid();
            AppGlobals.AppendAppLog(app);
            // AppLog.txt is read as code page 936, and each entry follows a row of twelve '='
            // signs.
            Assert.Contains("============" + app, File.ReadAllText("AppLog.txt", Encoding.GetEncoding(936)));
        }

        [Fact]
        public void TextAndByteFilesRoundTrip()
        {
            string dir = WindowTests.NewDir();
            AppGlobals.SaveFile(dir + "/gbk.txt", "数据库备份");
            Assert.Equal("数据库备份", AppGlobals.GetFile(dir + "/gbk.txt"));
            AppGlobals.AppendFile(dir + "/gbk.txt", "完成");
            // Reading with code page 936 shows that SaveFile and AppendFile write GBK text.
            Assert.Equal("数据库备份完成", AppGlobals.GetFile(dir + "/gbk.txt", Encoding.GetEncoding(936)));

            // Saving bytes creates any missing folders on the path.
            AppGlobals.SaveFile(dir + "/new/folder/data.bin", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(dir + "/new/folder/data.bin"));

            // The nine characters that Windows file names forbid are dropped, and the rest keep
            // their order.
            Assert.Equal("abcdefghij", AppGlobals.c_去除不支持的路径字符("a\\b/c:d*e?f\"g<h>i|j"));

            // A plain file name is saved in the current folder.
            string plain = Guid.NewGuid().ToString("N") + ".txt";
            AppGlobals.SaveFile(plain, "备份");
            Assert.Equal("备份", AppGlobals.GetFile(plain));
            File.Delete(plain);
        }

        [Fact]
        public void GetFileReadsTheEncodingOfTheByteOrderMark()
        {
            string dir = WindowTests.NewDir();
            foreach (Encoding encoding in new[] { Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode })
            {
                File.WriteAllText(dir + "/marked.txt", "备份", encoding);
                // WebName is compared so that encodings differing only in settings, such as the
                // BOM flag, count as equal.
                Assert.Equal(encoding.WebName, AppGlobals.GetFileEncodeType(dir + "/marked.txt").WebName);
                Assert.Equal("备份", AppGlobals.GetFile(dir + "/marked.txt"));
            }
            // A missing file gives an empty string, not an exception.
            Assert.Equal("", AppGlobals.GetFile(dir + "/missing.txt"));
        }

        [Fact]
        public void CopyFileReportsProgressOverSeveralBuffers()
        {
            string dir = WindowTests.NewDir();
            // 307,200 bytes of the repeating pattern 0 to 255, so a chunk copied to the wrong
            // place shows as a byte mismatch.
            byte[] data = Enumerable.Range(0, 300 * 1024).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(dir + "/big.db", data);
            WebDownUpProgress progress = new WebDownUpProgress();

            AppGlobals.CopyFile(dir + "/big.db", dir + "/copy.db", progress);

            Assert.Equal(data, File.ReadAllBytes(dir + "/copy.db"));
            // On success, Size and DidSize both end at the file length, Percent at 100, and Err
            // stays null.
            Assert.Equal(data.Length, progress.Size);
            Assert.Equal(data.Length, progress.DidSize);
            Assert.Equal(100, progress.Percent);
            Assert.Null(progress.Err);

            // The same progress object is reused. A failed copy is reported through Err instead of
            // being thrown.
            AppGlobals.CopyFile(dir + "/big.db", dir + "/no/such/folder/copy.db", progress);
            Assert.NotEmpty(progress.Err);
        }

        [Fact]
        public void GzipRoundTripsBytesAndText()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('a', 5000));
            byte[] packed = clsCompress.Compress(data);
            // 5000 repeats of one letter must pack smaller than the input.
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, clsCompress.Decompress(packed));
            Assert.Equal("数据库备份", clsCompress.DeCompress(clsCompress.Compress("数据库备份")));
            Assert.Equal("数据库备份", clsCompress.DecompressString(clsCompress.CompressString("数据库备份")));

            byte[] plain = { 1, 2, 3 };
            // Bytes that are not gzip data come back unchanged.
            Assert.Equal(plain, clsCompress.Decompress(plain));
        }

        [Fact]
        public void Md5UnixTimeAndSplit()
        {
            // Lowercase hex of the well-known MD5 of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", AppGlobals.ComputeMd5Hex(Encoding.UTF8.GetBytes("abc")));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", AppGlobals.ComputeMd5Text("abc"));

            DateTime y2k = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            // Local time in, milliseconds since the Unix epoch out: 946,684,800 s × 1000.
            Assert.Equal(946684800000L, AppGlobals.ConvertDataTimeLong(y2k));

            // The separator is a regex, so "22" splits as a single separator.
            Assert.Equal(new[] { "a", "b", "c" }, AppGlobals.Split("a1b22c", "\\d+"));
        }

        [Fact]
        public void StartUpEntryIsWrittenAndRemoved()
        {
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // The first key of the path that is missing is removed again at the end (Mono's registry
            // always reports SOFTWARE).
            string created = new[] { @"SOFTWARE\Microsoft", @"SOFTWARE\Microsoft\Windows", @"SOFTWARE\Microsoft\Windows\CurrentVersion", run }
                .FirstOrDefault(k => Registry.LocalMachine.OpenSubKey(k) == null);
            // CreateSubKey creates every missing level of the path.
            Registry.LocalMachine.CreateSubKey(run).Close();
            try
            {
                AppGlobals.addAppToBootUp("/opt/backup/Backup.exe");
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(run))
                {
                    Assert.Equal("/opt/backup/Backup.exe\"", key.GetValue(AppGlobals.AppAutoRunName));
                }

                Assert.True(AppGlobals.RemovAppFromBootUp());
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(run))
                {
                    Assert.Null(key.GetValue(AppGlobals.AppAutoRunName));
                }
            }
            finally
            {
                // created is null when every key already existed, and then nothing is deleted.
                if (created != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(created);
                }
            }
        }

        [Fact]
        public void BootUpPathsCompareWithoutCase()
        {
            Assert.True(AppGlobals.CheckAppInBootUps("C:\\Apps\\Backup.exe", "c:\\apps\\BACKUP.EXE"));
            Assert.False(AppGlobals.CheckAppInBootUps("C:\\Apps\\Other.exe", "C:\\Apps\\Backup.exe"));
            // Two empty paths do not count as a match.
            Assert.False(AppGlobals.CheckAppInBootUps("", ""));
        }

        [Fact]
        public void DoProcessStartsAProgram()
        {
            string marker = WindowTests.NewDir() + "/started";

            // The program writes more than a pipe holds before it makes the marker.
            AppGlobals.DoProcess("/bin/sh", "-c \"seq 100000 && touch " + marker + "\"");

            // Polls up to 100 times at 100 ms each, 10 seconds in all, for the marker.
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void LocalAddressesAndPortsInUse()
        {
            Assert.All(NetHelper.LocalIpS, ip => Assert.True(NetHelper.IsCorrectIP(ip)));
            // An octet over 255, five or six parts, and trailing letters are all rejected.
            Assert.False(NetHelper.IsCorrectIP("256.1.1.1"));
            Assert.False(NetHelper.IsCorrectIP("1.2.3.4.5"));
            Assert.False(NetHelper.IsCorrectIP("1.2.3.4.5.6"));
            Assert.False(NetHelper.IsCorrectIP("1.2.3.4abc"));

            // Port 0 lets the system pick a free port. LocalEndpoint then gives the real one.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.Contains(port, NetHelper.GetTcpListenersPortIsUsed());
                Assert.Contains(port, NetHelper.GetAllPortIsUsed());
                Assert.Contains(port, NetHelper.PortAllIsUsed());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void FontsStayAt96DpiAndLeafControlsAreListed()
        {
            using (Form form = new Form())
            {
                Panel panel = new Panel();
                TextBox text = new TextBox();
                Label label = new Label();
                Button button = new Button();
                panel.Controls.Add(text);
                panel.Controls.Add(label);
                form.Controls.Add(panel);
                form.Controls.Add(button);
                float size = text.Font.Size;

                AppGlobals.ResetFont(form);

                Assert.Equal(size, text.Font.Size);
                // Only leaf controls are listed: the panel is left out, but its children are
                // included. The lists are compared as sets.
                Assert.Equal(new Control[] { text, label, button }.OrderBy(c => c.GetHashCode()), AppGlobals.GetAllCotrol(form).OrderBy(c => c.GetHashCode()));
            }
        }

        [Fact]
        public void ProgramFactsAndShortcutPaths()
        {
            // This is the current version that the update checks in NetTests compare against.
            Assert.Equal("1.0.0.1", AppGlobals.VerSion);
            Assert.True(Directory.Exists(AppGlobals.LogRoot));
            Assert.True(AppGlobals.SystemStartTime <= DateTime.Now);
            AppGlobals.StartTime = DateTime.Now.AddSeconds(-1);
            // Elapsed time is measured from StartTime, so setting it one second back gives at
            // least 1000.
            Assert.InRange(AppGlobals.EclapseMilliseconds, 1000, 60000);
            // The shortcut is named after the program file, without its extension, plus .lnk.
            Assert.Equal("tool.lnk", Path.GetFileName(AppGlobals.GetDesktopShortcutPath("/opt/tool.exe")));
            Assert.EndsWith(Path.Combine("Root", "Child"), AppGlobals.GetStartMenuShortcutPath("Root", "Child"));
        }
    }
}
