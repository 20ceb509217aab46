using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SELDABEX;
using Xunit;

namespace Backup.Tests
{
    /// <summary>
    /// The tests' own update server on 127.0.0.1:80; the probe setting points at it.
    /// </summary>
    public class TestServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        private readonly HttpListener listener = new HttpListener();

        public TestServer()
        {
            // Set in the fixture's constructor, so it is in place before any test of this class
            // reads it.
            Environment.SetEnvironmentVariable("APP_UPDATE_URL", "http://127.0.0.1/app-client");
            Files["/app-client"] = Encoding.UTF8.GetBytes("<html>console</html>");
            Files["/pic/1.png"] = Picture();
            Files["/pic/2.png"] = Picture();
            // Banner text is pairs of name and picture address, all separated by ';'.
            Files["/api/menu/getbanner"] = Encoding.UTF8.GetBytes("one;http://127.0.0.1/pic/1.png;two;http://127.0.0.1/pic/2.png");
            // Port 80 is the default, so addresses without a port reach this prefix.
            listener.Prefixes.Add("http://127.0.0.1:80/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static byte[] Picture()
        {
            using (Bitmap bitmap = new Bitmap(2, 2))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public void SetUpdateList(string text)
        {
            Files["/app-order/update.txt"] = Encoding.UTF8.GetBytes(text);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    // Close in Dispose makes GetContext throw, which ends this thread.
                    return;
                }
                byte[] body;
                if (context.Request.HttpMethod == "POST")
                {
                    // A POST echoes its body behind "posted:" so the test can see what arrived.
                    // StreamReader reads it as UTF-8.
                    body = Encoding.UTF8.GetBytes("posted:" + new StreamReader(context.Request.InputStream).ReadToEnd());
                }
                else if (!Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    // Unknown paths get a 404 with an empty body.
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class NetTests : IClassFixture<TestServer>
    {
        private readonly TestServer server;

        public NetTests(TestServer server)
        {
            this.server = server;
        }

        [Fact]
        public void ProbeFindsTheServerAndGivesTheUpdateListAddress()
        {
            // Read before anything filled the mirror list, the address probes the list first.
            NetHelper.csurl.Clear();
            // Clears probe results left in static state by earlier tests.
            NetHelper.ResolvedBase = "";
            Assert.Equal("http://127.0.0.1/app-order/update.txt", NetHelper.UpdateUriAddress);

            NetHelper.RefreshBaseUrl();

            // The base is the scheme and host of APP_UPDATE_URL, without its /app-client path.
            Assert.Equal("http://127.0.0.1", NetHelper.ResolvedBase);
            Assert.Equal("http://127.0.0.1", NetHelper.get_FastUrl());
            Assert.Equal("http://127.0.0.1/app-order/update.txt", NetHelper.UpdateUriAddress);
            Assert.Equal("/app-client/reg", NetHelper.url_Reg);
        }

        [Fact]
        public void UpdateListIsReadAndAnOlderOrEqualVersionOffersNothing()
        {
            // As the launcher does: the probe runs before the check.
            NetHelper.RefreshBaseUrl();
            // One entry per line as name, version and address. The first line and a version that
            // is not numeric have to be passed over.
            server.SetUpdateList("stand-in list\r\nOdd x.y http://127.0.0.1/odd.exe\r\nBackup 1.0.0.9 http://127.0.0.1/app-client/exe/Backup.exe\r\n");
            string url = "";
            Assert.Equal("1.0.0.9", NetHelper.GetWebAppVersion("Backup", ref url));
            Assert.Equal("http://127.0.0.1/app-client/exe/Backup.exe", url);
            // A name that is not listed gives an empty version.
            Assert.Equal("", NetHelper.GetWebAppVersion("Missing", ref url));

            // Any of these asking would wait for a click: versions compare part by part, so
            // 1.0.0.9 is below 1.0.0.10.
            Assert.False(AppGlobals.CheckAppNewVersion("Backup", "1.0.0.9", "1.0.0.1"));
            Assert.False(AppGlobals.CheckAppNewVersion("Backup", "1.0.0.10", "1.0.0.1"));
            Assert.False(AppGlobals.CheckAppNewVersion("Odd", "1.0.0.1", "1.0.0.1"));
            Assert.False(AppGlobals.CheckAppNewVersion("Missing", "1.0.0.1", "1.0.0.1"));
        }

        [Fact]
        public void HttpCallsGetWhatTheServerHolds()
        {
            string dir = WindowTests.NewDir();
            server.Files["/file.bin"] = new byte[] { 0, 1, 2, 250 };

            Assert.Equal("<html>console</html>", NetHelper.HttpGetText("http://127.0.0.1/app-client"));
            // The non-ASCII character only echoes back if HttpPostText sends UTF-8.
            Assert.Equal("posted:a=1&b=中", NetHelper.HttpPostText("http://127.0.0.1/post", "a=1&b=中"));
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, NetHelper.DownFile("http://127.0.0.1/file.bin"));
            // A longer file of the same name is replaced, not overwritten in part.
            File.WriteAllBytes(dir + "/file.bin", new byte[10]);
            // Saving to a path returns an empty string on success and ConnectionError on a 404.
            Assert.Equal("", NetHelper.DownFile("http://127.0.0.1/file.bin", dir + "/file.bin"));
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, File.ReadAllBytes(dir + "/file.bin"));
            Assert.Equal(NetHelper.ConnectionError, NetHelper.DownFile("http://127.0.0.1/missing.bin", dir + "/missing.bin"));
            Assert.Equal(2, NetHelper.DownPic("http://127.0.0.1/pic/1.png").Width);
            // Port 1 is closed, so the error text may carry detail after ConnectionError.
            Assert.StartsWith(NetHelper.ConnectionError, NetHelper.HttpGetText("http://127.0.0.1:1/"));
        }

        [Fact]
        public void BannerPicturesComeBackNamed()
        {
            List<Dictionary<string, Image>> list = NetHelper.get_Image_List();

            // Names are sorted because the order of the pictures is not asserted.
            Assert.Equal(new[] { "one", "two" }, list.SelectMany(d => d.Keys).OrderBy(k => k));
        }
    }
}
