using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using _80km数据库备份;
using A0f5xkUSSgWOLRdZVn;
using L7c5erOdnkSyWL2LkH;
using Xunit;

// Tests share port 80 and static state (NetHelper's probe results, RecordRegistry).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backup.Tests
{
    public class WindowTests
    {
        internal static string NewDir()
        {
            // A fresh folder for each test under the temp path, so runs never share files.
            string dir = Path.Combine(Path.GetTempPath(), "backup-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Entry(string name, string title, string description, int length)
        {
            // One server.ini member: Title is the source file, Description the backup folder, and
            // Length the copies kept.
            return "\"" + name + "\": {\"Title\": \"" + title + "\", \"Description\": \"" + description + "\", \"Length\": " + length + "}";
        }

        // Fills RecordRegistry.Pages from a server.ini text as the launcher does, and opens the window.
        private static Form1 OpenWindow(params string[] entries)
        {
            RecordRegistry.Pages = new JavaScriptSerializer().Deserialize<Dictionary<string, PageInfo>>("{" + string.Join(",", entries) + "}");
            // A null Config keeps Load from starting a scheduled backup, which would end the
            // process.
            RecordRegistry.Config = null;
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        private static int Count(string text, string part)
        {
            // Parts minus one is the number of occurrences: "a-b-c" split on "-" gives 3 parts, so
            // 2.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void StartListsEntriesAndBackUpNowCopiesExistingFileAndSkipsMissingOne()
        {
            string dir = NewDir();
            string source = Path.Combine(dir, "shop.db");
            File.WriteAllText(source, "data");
            string log = TKfPH2SCvg7ZTARIMI.GetLogFilePath();
            // The day's log builds up across tests and runs, so the count is taken first.
            int runsBefore = File.Exists(log) ? Count(File.ReadAllText(log), "备份执行完成") : 0;

            using (Form1 form = OpenWindow(Entry("shop", source, dir + "/bak", 0), Entry("gone", dir + "/missing.db", dir + "/bak2", 0)))
            {
                ListView list = form.Controls.OfType<ListView>().Single();
                Assert.Equal(new[] { "shop", source, dir + "/bak", "0" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("gone", list.Items[1].Text);

                form.Controls.OfType<Button>().Single().PerformClick();

                // A copy goes to the backup folder, then a yyyy-MM-dd subfolder, then the source
                // file name.
                Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "bak", DateTime.Now.ToString("yyyy-MM-dd"), "shop.db")));
                // A missing source creates no backup folder.
                Assert.False(Directory.Exists(dir + "/bak2"));
                string shown = form.Controls.OfType<TextBox>().Single().Text;
                Assert.Contains("复制成功:" + source, shown);
                Assert.DoesNotContain("missing.db", shown);
                Assert.Equal(runsBefore + 2, Count(shown, "备份执行完成"));
            }
        }

        [Fact]
        public void AnEntryThatCannotBeCopiedIsLeftAndTheNextOneRuns()
        {
            string dir = NewDir();
            string source = Path.Combine(dir, "shop.db");
            File.WriteAllText(source, "data");
            // The window is only needed to fill Pages, so it is disposed at once.
            OpenWindow(Entry("nowhere", source, "", 0), Entry("shop", source, dir + "/bak", 0)).Dispose();

            // A background thread with a 30 s Join, so a hang fails the test instead of blocking
            // the run.
            System.Threading.Thread run = new System.Threading.Thread(() => TKfPH2SCvg7ZTARIMI.BackupFiles()) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(30000));
            Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "bak", DateTime.Now.ToString("yyyy-MM-dd"), "shop.db")));
        }

        [Fact]
        public void BackUpNowKeepsTheNewestDatedFoldersAndLeavesUndatedOnes()
        {
            string bak = NewDir();
            foreach (string day in new[] { "2026-01-01", "2026-01-02", "2026-01-03", "2026-01-04" })
            {
                Directory.CreateDirectory(Path.Combine(bak, day));
                File.WriteAllText(Path.Combine(bak, day, "shop.db"), day);
                // Spaced out so the folders differ in time as well as in name.
                System.Threading.Thread.Sleep(50);
            }
            Directory.CreateDirectory(Path.Combine(bak, "notes"));

            // The source is missing, so pruning is the only change to the folder.
            using (Form1 form = OpenWindow(Entry("shop", bak + "/missing.db", bak, 2)))
            {
                form.Controls.OfType<Button>().Single().PerformClick();
            }

            Assert.Equal(new[] { "2026-01-03", "2026-01-04", "notes" }, Directory.GetDirectories(bak).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void PruneWithLengthZeroKeepsEveryFolder()
        {
            string bak = NewDir();
            Directory.CreateDirectory(Path.Combine(bak, "2026-01-01"));
            Directory.CreateDirectory(Path.Combine(bak, "2026-01-02"));

            TKfPH2SCvg7ZTARIMI.PruneOldDirectories(bak, 0);

            Assert.Equal(2, Directory.GetDirectories(bak).Length);
        }

        [Fact]
        public void WithoutServerIniTheWindowOpensWithAnEmptyList()
        {
            RecordRegistry.Pages = null;
            RecordRegistry.Config = new AppConfig { Enabled = false };
            using (Form1 form = new Form1())
            {
                Assert.Empty(form.Controls.OfType<ListView>().Single().Items);
            }
        }

        [Fact]
        public void EnabledInBackupIniMakesAStartBackUpAndEnd()
        {
            string app = NewDir();
            string source = Path.Combine(app, "shop.db");
            File.WriteAllText(source, "data");
            // The program runs under mono from this folder and reads server.ini and Backup.ini
            // from its working directory.
            File.Copy(typeof(Form1).Assembly.Location, Path.Combine(app, "Backup.exe"));
            File.WriteAllText(Path.Combine(app, "server.ini"), "{" + Entry("shop", source, app + "/bak", 3) + "}");
            File.WriteAllText(Path.Combine(app, "Backup.ini"), "{\"Enabled\": true}");
            ProcessStartInfo start = new ProcessStartInfo("mono", "Backup.exe") { WorkingDirectory = app, UseShellExecute = false };
            // The update probe goes to a closed port of this machine.
            start.EnvironmentVariables["APP_UPDATE_URL"] = "http://127.0.0.1:1/app-client";

            using (Process program = Process.Start(start))
            {
                // Exiting within 60 s shows that the scheduled run ended the process without a
                // click.
                Assert.True(program.WaitForExit(60000));
            }

            Assert.Equal("data", File.ReadAllText(Path.Combine(app, "bak", DateTime.Now.ToString("yyyy-MM-dd"), "shop.db")));
        }
    }
}
