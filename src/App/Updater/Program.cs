using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using _80km数据库备份;
using L7c5erOdnkSyWL2LkH;

namespace App.Updater
{
	internal abstract class Launcher
	{
		[STAThread]
		private static void Main()
		{
            // The version check runs on its own thread so a slow or unreachable server cannot
            // delay the main window.
            new Thread(delegate ()
            {
                SELDABEX.NetHelper.RefreshBaseUrl();
                SELDABEX.AppGlobals.CheckAppNewVersion(Application.ProductName, "1.0.0.1", "1.0.0.1");
            }).Start();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Each settings file is optional; when absent the matching RecordRegistry field stays
			// null, so readers must handle null.
			bool flag = File.Exists(Application.StartupPath + "\\server.ini");
			if (flag)
			{
				string jsonfile_3 = File.ReadAllText(Application.StartupPath + "\\server.ini");
				JavaScriptSerializer javaScriptSerializer_4 = new JavaScriptSerializer();
				RecordRegistry.Pages = javaScriptSerializer_4.Deserialize<Dictionary<string, PageInfo>>(jsonfile_3);
			}
            // The settings file is named after the entry assembly, so renaming the program changes
            // which file is read.
            string text = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().Name);
			bool flag_2 = File.Exists(Application.StartupPath + "\\" + text + ".ini");
			if (flag_2)
			{
				string text2 = File.ReadAllText(Application.StartupPath + "\\" + text + ".ini");
				JavaScriptSerializer javaScriptSerializer_2 = new JavaScriptSerializer();
				AppConfig value = javaScriptSerializer_2.Deserialize<AppConfig>(text2);
				RecordRegistry.Config = value;
			}
			Application.Run(new Form1());
		}
	}
}
namespace L7c5erOdnkSyWL2LkH
{
	internal class RecordRegistry
	{
		public static Dictionary<string, PageInfo> Pages;

		/// <summary>
		/// Typed as object, so readers must cast back to AppConfig.
		/// </summary>
		public static object Config;
	}
}
