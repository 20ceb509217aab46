using System;
using System.Text;
using System.Windows.Forms;
using A0f5xkUSSgWOLRdZVn;
using L7c5erOdnkSyWL2LkH;
using SELDABEX;

namespace _80km数据库备份
{
    /// <summary>
    /// Main window: lists the entries of server.ini and backs them up.
    /// </summary>
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            Text = Application.ProductName;
            if (RecordRegistry.Pages != null)
            {
                foreach (var page in RecordRegistry.Pages)
                {
                    listView1.Items.Add(new ListViewItem(new[] { page.Key, page.Value.Title, page.Value.Description, page.Value.Length.ToString() }));
                }
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // A scheduled start: BackupFiles(true) ends the process when it is done.
            AppConfig config = RecordRegistry.Config as AppConfig;
            if (config != null && config.Enabled)
            {
                Backup(true);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Backup(false);
        }

        private void Backup(bool exit)
        {
            if (RecordRegistry.Pages == null)
            {
                MessageBox.Show("server.ini 中没有备份项", Text);
                return;
            }
            // Pruning comes first, because nothing runs after BackupFiles(true).
            foreach (PageInfo page in RecordRegistry.Pages.Values)
            {
                TKfPH2SCvg7ZTARIMI.PruneOldDirectories(page.Description, page.Length);
            }
            TKfPH2SCvg7ZTARIMI.BackupFiles(exit);
            // WriteLog writes UTF-8; with nothing backed up today there is no log, and GetFile gives "".
            textBox1.Text = AppGlobals.GetFile(TKfPH2SCvg7ZTARIMI.GetLogFilePath(), Encoding.UTF8);
        }
    }
}
