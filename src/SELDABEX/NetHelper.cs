/*
 * Finds a working server by probing a list of mirror URLs in parallel. It then builds service URLs
 * by joining that server's scheme and host with relative paths from a fixed key table. It also
 * wraps HttpWebRequest for text GET and POST, stream and file downloads, banner images and an
 * update manifest lookup. Shared static state ties this together: csurl holds the mirrors, UrlList
 * the key-to-path table, and ResolvedBase the chosen base, where an empty string means nothing has
 * answered yet. GetUrl loads the table on first use and, for keys needing a base, calls
 * get_FastUrl, which fills csurl when empty and runs TestResult; callers then poll ResolvedBase
 * for a few seconds. Most network failures come back as a string starting with ConnectionError, or
 * as null, rather than as exceptions, and the file ends with helpers for local IPv4 addresses and
 * ports in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Drawing;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Net.Security;
using System.Net.NetworkInformation;

namespace SELDABEX
{
    public class NetHelper
    {
        /// <summary>
        /// Prefix the HTTP text helpers put before an exception message in place of a body, so a
        /// result starting with it means the request failed; DownFile with a path returns it alone
        /// when no stream could be opened.
        /// </summary>
        public const string ConnectionError = "^connectError^";
        /// <summary>
        /// Lookup from a property key such as url_Login to its relative path; empty until the first
        /// GetUrl call makes LoadUrl fill it.
        /// </summary>
        private static readonly Dictionary<string, string> UrlList = new Dictionary<string, string>();  // 使用字典
        /// <summary>
        /// Separator between key and path, used both when BuildUrlTable writes entries and when
        /// LoadUrl splits them, so the two must agree; a path containing this character would be
        /// cut at it.
        /// </summary>
        private static string KeyValueSeparator = " ";
        /// <summary>
        /// Mirror URLs to probe; it is public, so callers may fill it before the first probe,
        /// otherwise AddDefaultTestUrl fills it when it is empty.
        /// </summary>
        public static List<string> csurl = new List<string>();
        /// <summary>
        /// True while TestResult runs its probe threads; a second caller seeing it true waits for
        /// ResolvedBase instead of starting more threads.
        /// </summary>
        public static bool IsProbing;
        /// <summary>
        /// Scheme and host of the chosen mirror, without its port or path; the empty string means
        /// no mirror has answered yet, and every wait loop here polls for it to change.
        /// </summary>
        public static string ResolvedBase = "";
        /// <summary>
        /// Keeps RefreshBaseUrl from re-entering while a refresh it started is still running; an
        /// overlapping call returns at once without waiting.
        /// </summary>
        private static bool isTesting;

        //手动加载默认的URL地址；
        protected static void AddDefaultTestUrl()
        {
            // APP_UPDATE_URL, when set, is the only address probed (for example a server on this
            // machine).
            string setting = Environment.GetEnvironmentVariable("APP_UPDATE_URL");
            if (!string.IsNullOrEmpty(setting))
            {
                csurl.Add(setting);
                return;
            }

            // Each default entry has a path after the host, but TestResult keeps only scheme and
            // host, so the path matters only for the probe request itself, whose body must contain
            // the keyword.
            csurl.Add("http://cdn1.updates.example/app-client");

            csurl.Add("http://tool.updates.example/app-client");

            csurl.Add("http://www.mirror.example/app-client");

            csurl.Add("http://203.0.113.10/app-client");

            csurl.Add("http://203.0.113.11/app-client");

            csurl.Add("http://service.mirror2.example/app-client");

            csurl.Add("http://203.0.113.12/app-client");

            csurl.Add("http://backup.updates.example/app-client");
        }


        /// <summary>
        /// url_Reg, url_home, url_Exe, url_Advice and url_Test return the relative path as is; only
        /// url_Login and UpdateUriAddress get the resolved base in front.
        /// </summary>
        public static string url_Reg
        {
            get { return GetUrl("url_Reg", false); }
        }

        public static string url_home
        {
            get { return GetUrl("url_home", false); }
        }

        public static string url_Exe
        {
            get { return GetUrl("url_Exe", false); }
        }

        public static string url_Login
        {
            // Needs the base, so reading this may block for a probe followed by up to about five
            // seconds of polling.
            get { return GetUrl("url_Login", true); }
        }

        public static string url_Advice
        {
            get { return GetUrl("url_Advice", false); }
        }

        public static string url_Test
        {
            get { return GetUrl("url_Test", false); }
        }

        public static string UpdateUriAddress
        {
            get { return GetUrl("url_UpdateUriAddress", true); }
        }

        /// <summary>
        /// Looks the key up in the lazily loaded table and returns an empty string for an unknown
        /// key; with withBase it prepends ResolvedBase, probing first when it is empty. Example:
        /// once a mirror is chosen, url_Login gives ResolvedBase followed by /app-system/login.
        /// </summary>
        private static string GetUrl(string key, bool withBase = true)
        {
            // Lazy fill: the first call from any property loads the table; LoadUrl skips keys
            // already present, so a repeated load does not throw.
            if (UrlList.Count < 1) LoadUrl();

            string path;
            // A missing key and a null path both give an empty string, without probing.
            if (!UrlList.TryGetValue(key, out path) || path == null)
            {
                return "";
            }

            if (!withBase) return path;

            // get_FastUrl fills the mirror list first when nothing has, then probes it.
            if (ResolvedBase == "") get_FastUrl();

            // When the probe returned without a base, poll every 50 ms; x counts down from 100 and
            // the loop breaks below zero, about 101 sleeps or roughly five seconds. If nothing
            // resolves, the result is the bare relative path, since ResolvedBase is still empty.
            int x = 100;
            while (ResolvedBase == "")
            {
                Thread.Sleep(50);
                x--;
                if (x < 0) break;
            }
            return ResolvedBase + path;
        }

        /// <summary>
        /// Builds entries of the form key, separator, path, each ending in ';', which LoadUrl
        /// splits back apart.
        /// </summary>
        private static string BuildUrlTable()
        {
            string w = "url_Reg" + KeyValueSeparator + "/app-client/reg;";
            w += "url_home" + KeyValueSeparator + "/app-client/home;";
            w += "url_Exe" + KeyValueSeparator + "/app-client/exe;";
            w += "url_Login" + KeyValueSeparator + "/app-system/login;";
            w += "url_Advice" + KeyValueSeparator + "/app-client/advice;";
            w += "url_Test" + KeyValueSeparator + "/app-client/test;";
            w += "url_UpdateUriAddress" + KeyValueSeparator + "/app-order/update.txt;";
            return w;
        }


        public static void LoadUrl()
        {
            // RemoveEmptyEntries drops the empty piece after the final ';'.
            string[] v = BuildUrlTable().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string d in v)
            {
                // Only the first two pieces are used, so anything after a second separator is
                // dropped, and an entry without a separator is skipped.
                string[] i = d.Split(KeyValueSeparator.ToCharArray());
                if (i.Length < 2) continue;
                // The first entry wins for a repeated key; Add would throw on a duplicate.
                if (UrlList.ContainsKey(i[0])) continue;
                UrlList.Add(i[0], i[1]);
            }
        }

        /// <summary>
        /// Probes the mirrors, then waits up to about five seconds (51 sleeps of 100 ms) for
        /// ResolvedBase; it does not clear an existing ResolvedBase, so when one is already set the
        /// wait ends at once.
        /// </summary>
        public static void RefreshBaseUrl()
        {
            if (isTesting) return;

            isTesting = true;
            if (csurl.Count < 1) AddDefaultTestUrl();
            TestResult();

            int z = 50;
            while (ResolvedBase == "")
            {
                System.Threading.Thread.Sleep(100);
                z--;
                if (z < 0) break;
            }
            isTesting = false;
        }

        //是否连通网络；
        public static string TestResult(List<string> csurla = null, string tz = "")
        {
            // Starts one background thread per URL; each fetches its URL up to four times and
            // counts as a hit when the body contains the keyword, which is 'console' unless tz is
            // given. The first hit ends the wait here; the method returns the current
            // ResolvedBase, which is an empty string when no mirror matched in time.
            string keyword = tz;
            if (keyword == "") keyword = "console";
            if (csurla == null)
            {
                // Null means the shared mirror list; whichever list is used is also the object the
                // probe threads lock on.
                csurla = csurl;
            }
            // Starts at int.MaxValue, as a double, so any measured time is smaller.
            double bestTime = 2147483647;
            string foundUrl = "";
            int pending = 0;
            int jc = 0;
            // While another call is probing, poll ResolvedBase every 300 ms up to 15 times, about
            // 4.5 seconds, then return whatever it holds, possibly an empty string.
            if (IsProbing)
            {
                while (ResolvedBase == "" && jc < 15)
                {
                    jc++;
                    System.Threading.Thread.Sleep(300);
                }
                return ResolvedBase;
            }
            else
            {
                IsProbing = true;
                pending = 0;

                // foundUrl, bestTime and pending are locals captured by every thread, so the
                // threads and this method share them.
                ParameterizedThreadStart d = new ParameterizedThreadStart(target =>
                {
                    int p = 0;
                    try
                    {
                        while (true)
                        {
                            // p counts attempts; a miss leads to another try until four attempts
                            // have been made.
                            p++;
                            Stopwatch watch = new Stopwatch();
                            watch.Start();

                            // HttpGetText returns an error string instead of throwing, so a failed
                            // attempt simply lacks the keyword and is retried; each attempt can
                            // block for the request's timeouts.
                            string ztm = HttpGetText(target.ToString());
                            if (ztm.Contains(keyword))
                            {
                                watch.Stop();
                                double ss2 = watch.Elapsed.TotalMilliseconds;
                                // One probe at a time compares and sets the best time and address.
                                lock (csurla)
                                {
                                    // The first hit records its URL and sets ResolvedBase; a later
                                    // hit replaces ResolvedBase only when its time beats bestTime.
                                    // Example: hits of 120 ms then 80 ms move the base to the
                                    // second mirror, and a 150 ms hit after them changes nothing.
                                    if (foundUrl == "")
                                    {
                                        if (bestTime > ss2)
                                        {
                                            bestTime = ss2;
                                        }
                                        foundUrl = target.ToString();
                                        Uri cs = new Uri(target.ToString());
                                        ResolvedBase = cs.Scheme + "://" + cs.Host;
                                    }
                                    else if (bestTime > ss2)
                                    {
                                        bestTime = ss2;
                                        Uri cs = new Uri(target.ToString());
                                        ResolvedBase = cs.Scheme + "://" + cs.Host;
                                    }
                                }

                                // A hit ends this thread's attempts.
                                break;
                            }
                            if (p >= 4)
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Reached after a hit, four misses or an exception, so the waiting loop sees
                    // pending reach zero once every thread has finished.
                    Interlocked.Decrement(ref pending);
                });

                try
                {
                    foreach (string u in csurla)
                    {
                        // pending is raised before the thread starts, so the count cannot fall to
                        // zero while threads remain to run.
                        Interlocked.Increment(ref pending);
                        Thread thread = new System.Threading.Thread(d);
                        thread.IsBackground = true;
                        thread.Start(u);
                    }
                }
                catch { }

                // Wait while threads are running and none has hit, sleeping 300 ms each time; ci
                // reaches 10 after nine sleeps, so this gives up after about 2.7 seconds. Threads
                // still running then keep probing in the background and can set ResolvedBase
                // later.
                int ci = 0;
                while (pending > 0 && foundUrl == "")
                {
                    ci++;
                    if (ci < 10)
                    {
                        System.Threading.Thread.Sleep(300);
                    }
                    else
                    {
                        break;
                    }
                }

                // Sets ResolvedBase from foundUrl, the first mirror that answered; a faster hit
                // recorded by the threads before this point is replaced here.
                if (foundUrl != "")
                {
                    try
                    {
                        Uri cs = new Uri(foundUrl);
                        ResolvedBase = cs.Scheme + "://" + cs.Host;
                    }
                    catch { }
                }
                // Cleared only after the wait, so callers arriving meanwhile take the waiting
                // branch above.
                IsProbing = false;
                return ResolvedBase;
            }
        }



        public static bool IsCorrectIP(string ip)
        {
            bool flag = Regex.IsMatch(ip, @"^[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}$");
            if (flag)
            {
                string[] ipArr = ip.Split('.');
                bool b = (ipArr.Length == 4) || (ipArr.Length == 6);
                if (b)
                {
                    bool a = int.Parse(ipArr[0]) < 256 && (int.Parse(ipArr[1]) < 256 & int.Parse(ipArr[2]) < 256 & int.Parse(ipArr[3]) < 256);
                    flag = a;
                }
                else
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns the cached base, probing only when none is cached or when control is 1, which
        /// forces a fresh probe; values below 1 count as 1, so 0 also forces one. If anything
        /// throws, it logs the error and returns an empty string.
        /// </summary>
        public static string get_FastUrl(int control = 10)
        {
            string Url = "";
            if (control < 1) control = 1;
            try
            {
                if (csurl.Count < 1) AddDefaultTestUrl();

                Url = ResolvedBase;
                if (control == 1 || Url == "")
                {
                    TestResult(csurl, "");
                    Url = ResolvedBase;
                }
            }
            catch (Exception ex)
            {
                AppGlobals.AppendAppLog(
                   "Url获取错误. "
                   + ex.Message
                       + "", true);
                Url = "";
            }

            return Url;
        }

        /// <summary>
        /// GET that returns the body as text, or ConnectionError followed by the exception message
        /// on any failure, including an error status, which GetResponse reports as a WebException.
        /// The ServicePointManager settings it writes apply to the whole process, not only this
        /// request.
        /// </summary>
        public static string HttpGetText(string baseUri)
        {
            string ss = "";
            HttpWebRequest webrequest = null;
            HttpWebResponse response = null;
            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;

                bool ssl = baseUri.StartsWith("https", StringComparison.OrdinalIgnoreCase);
                if (ssl)
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                    webrequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                }

                webrequest.Headers.Set("Accept-Language", "zh-cn");
                webrequest.Headers.Set("Pragma", "no-cache");
                webrequest.Accept = "*/*";
                webrequest.ServicePoint.ConnectionLimit = 65536;
                webrequest.ServicePoint.Expect100Continue = false;
                webrequest.ProtocolVersion = HttpVersion.Version11;
                // Timeout, 30 s, covers getting the response; ReadWriteTimeout, 180 s, covers
                // reading the body.
                webrequest.Timeout = 30000;

                webrequest.ReadWriteTimeout = 180000;
                webrequest.Method = "GET";
                // A null proxy sends the request directly, bypassing any system proxy.
                webrequest.Proxy = null;
                webrequest.KeepAlive = true;
                webrequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; rv:11.0) Gecko/20100101 Firefox/11.0";
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch (Exception)
                {
                }
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch
                {
                }
                response = (HttpWebResponse)webrequest.GetResponse();

                // Body decoding defaults to GB2312; a declared utf-8 charset or an empty one
                // switches to UTF-8, and any other declared charset is ignored. If CharacterSet
                // throws or is null, the exception is swallowed and GB2312 stays.
                string encodeName = "Gb2312";
                try
                {
                    if (response.CharacterSet.ToLower() == "utf-8")
                    {
                        encodeName = "utf-8";
                    }
                    else if (response.CharacterSet.ToLower() == "")
                    {
                        encodeName = "utf-8";
                    }
                }
                catch
                {
                }

                // No automatic decompression is configured, so a gzip body is unpacked here; other
                // content encodings are read as they arrive.
                bool ThisIsGzip = response.ContentEncoding.ToLower() == "gzip";
                if (ThisIsGzip)
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    using (GZipStream stream = new GZipStream(receiveStream, CompressionMode.Decompress))
                    using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(encodeName)))
                    {
                        ss = sr.ReadToEnd();
                    }
                }
                else
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(receiveStream, Encoding.GetEncoding(encodeName)))
                    {
                        ss = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException exception)
            {
                ss = "^connectError^" + exception.Message;
            }
            catch (Exception e)
            {
                ss = "^connectError^" + e.Message;
            }
            finally
            {
                // Abort in finally releases the connection whether or not the read succeeded.
                if (webrequest != null)
                {
                    webrequest.Abort();
                }
            }
            return ss;
        }

        /// <summary>
        /// Posts postDataStr as a UTF-8 form body and returns the response text with the same
        /// charset, gzip and ConnectionError rules as HttpGetText. ContentLength is the UTF-8 byte
        /// count, not the character count: 'a=中' is 3 characters but 5 bytes.
        /// </summary>
        public static string HttpPostText(string baseUri, string postDataStr)
        {
            string ss = "";
            HttpWebRequest webrequest = null;
            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;
                Encoding postEncode = Encoding.GetEncoding("UTF-8");
                webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;

                webrequest.ContentType = "application/x-www-form-urlencoded";
                webrequest.ServicePoint.ConnectionLimit = 65536;
                webrequest.ServicePoint.Expect100Continue = false;
                webrequest.ProtocolVersion = HttpVersion.Version11;
                webrequest.Timeout = 30000;
                webrequest.ReadWriteTimeout = 180000;
                byte[] bytes = postEncode.GetBytes(postDataStr);
                webrequest.Method = "POST";
                webrequest.Proxy = null;
                webrequest.KeepAlive = true;
                webrequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; rv:11.0) Gecko/20100101 Firefox/11.0";
                webrequest.ContentLength = bytes.Length;
                // The body is written and the stream closed before GetResponse; the bytes written
                // must match ContentLength, or the request fails.
                Stream writer = webrequest.GetRequestStream();
                writer.Write(bytes, 0, bytes.Length);
                writer.Close();

                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch (Exception)
                {
                }
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch
                {
                }
                HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();

                string encodeName = "Gb2312";
                try
                {
                    if (response.CharacterSet.ToLower() == "utf-8")
                    {
                        encodeName = "utf-8";
                    }
                    else if (response.CharacterSet.ToLower() == "")
                    {
                        encodeName = "utf-8";
                    }
                }
                catch
                {
                }

                bool ThisIsGzip = response.ContentEncoding.ToLower() == "gzip";
                if (ThisIsGzip)
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    using (GZipStream stream = new GZipStream(receiveStream, CompressionMode.Decompress))
                    using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(encodeName)))
                    {
                        ss = sr.ReadToEnd();
                    }
                }
                else
                {
                    using (Stream receiveStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(receiveStream, Encoding.GetEncoding(encodeName)))
                    {
                        ss = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException exception)
            {
                ss = "^connectError^" + exception.Message;
            }
            catch (Exception e)
            {
                ss = "^connectError^" + e.Message;
            }
            finally
            {
                if (webrequest != null)
                {
                    webrequest.Abort();
                }
            }
            return ss;
        }

        /// <summary>
        /// Reads the whole response into memory in 512-byte chunks. Only reading is guarded:
        /// failures creating the request or getting the response throw to the caller, while a read
        /// failure returns null.
        /// </summary>
        public static byte[] DownFile(string FileSourceUrl)
        {
            System.Net.WebRequest lwebrequest_ = System.Net.WebRequest.Create(FileSourceUrl);
            System.Net.WebResponse lwebresponse_ = lwebrequest_.GetResponse();
            System.IO.Stream fs = lwebresponse_.GetResponseStream();

            MemoryStream memStream = new System.IO.MemoryStream();

            try
            {
                //用一个字符传接受网络读入的字段                            
                byte[] btArray = new byte[512];

                int contentSize = 0;

                //接着分块的读入txt文本，一块一块读，直到读完，找不到字段退出
                contentSize = fs.Read(btArray, 0, btArray.Length);

                while (contentSize > 0)
                {
                    memStream.Write(btArray, 0, contentSize);

                    contentSize = fs.Read(btArray, 0, btArray.Length);

                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                memStream.Close();
                memStream.Dispose();
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (lwebresponse_ != null) lwebresponse_.Close();
            }

            // MemoryStream.ToArray still returns the written bytes after the stream is closed, so
            // the finally block does not lose the data.
            return memStream.ToArray();
        }

        /// <summary>
        /// Saves the response body to filePath, replacing any existing file. Returns an empty
        /// string on success, ConnectionError when no stream could be opened, or the exception
        /// message if copying fails, leaving a partly written file. Opening the file is outside the
        /// try, so a bad path throws to the caller.
        /// </summary>
        public static string DownFile(string FileSourceUrl, string filePath)
        {
            System.IO.FileStream fs = null;
            System.IO.Stream reader_ = null;
            string ss = "";

            reader_ = HttpGetImageStream(FileSourceUrl);
            if (reader_ == null)
            {
                return ConnectionError;
            }

            fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            try
            {
                //用一个字符传接受网络读入的字段                            
                byte[] btArray = new byte[1024];

                int contentSize = 0;

                //接着分块的读入txt文本，一块一块读，直到读完，找不到字段退出
                contentSize = reader_.Read(btArray, 0, btArray.Length);

                while (contentSize > 0)
                {
                    fs.Write(btArray, 0, contentSize);

                    contentSize = reader_.Read(btArray, 0, btArray.Length);

                }
            }
            catch (Exception ex)
            {
                ss = ex.Message;
            }
            finally
            {
                if (fs != null) fs.Close();
                if (reader_ != null) reader_.Dispose();
            }

            return ss;
        }

        /// <summary>
        /// Returns the raw response stream for baseUri, or null on any failure; the caller owns the
        /// stream and must dispose it to free the connection. With Get false the method becomes
        /// POST, but no body is written.
        /// </summary>
        public static Stream HttpGetImageStreamAlt(string baseUri, bool Get = true)
        {
            Stream imgStream = null;
            HttpWebRequest webrequest = null;
            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;

                bool ssl = baseUri.StartsWith("https", StringComparison.OrdinalIgnoreCase);
                if (ssl)
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                    webrequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                }

                webrequest.Timeout = 180000;
                webrequest.ReadWriteTimeout = 180000;
                webrequest.Method = "GET";
                if (!Get)
                {
                    webrequest.Method = "POST";
                }

                webrequest.Proxy = null;
                webrequest.KeepAlive = true;
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch (Exception)
                {
                }
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch
                {
                }

                HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();


                // The StreamReader only serves to reach BaseStream, which is the response stream
                // itself; nothing is decoded, so binary data passes through unchanged.
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8"));
                imgStream = sr.BaseStream;

            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            return imgStream;
        }


        /// <summary>
        /// Image.FromStream requires its stream to stay open while the image is in use, so the
        /// stream is not closed here. Returns null when the download fails; a body that is not an
        /// image makes FromStream throw.
        /// </summary>
        public static Image DownPic(string baseUri)
        {
            Stream stream = HttpGetImageStream(baseUri);
            if (stream == null)
            {
                return null;
            }
            return Image.FromStream(stream);
        }

        /// <summary>
        /// Same contract as HttpGetImageStreamAlt: the response stream, owned by the caller, or
        /// null on failure. DownFile and DownPic build on it.
        /// </summary>
        public static Stream HttpGetImageStream(string baseUri, bool Get = true)
        {
            Stream imgStream = null;
            HttpWebRequest webrequest = null;
            try
            {
                bool ssl = baseUri.StartsWith("https", StringComparison.OrdinalIgnoreCase);
                if (ssl)
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                    webrequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    webrequest = System.Net.WebRequest.Create(baseUri) as HttpWebRequest;
                }

                System.Net.ServicePointManager.DefaultConnectionLimit = int.MaxValue;
                webrequest.Timeout = 180000;
                webrequest.ReadWriteTimeout = 180000;
                webrequest.Method = "GET";
                if (!Get)
                {
                    webrequest.Method = "POST";
                }

                webrequest.Proxy = null;
                webrequest.KeepAlive = true;
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch (Exception)
                {
                }
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                catch
                {
                }
                HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8"));
                imgStream = sr.BaseStream;
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            return imgStream;
        }

        /// <summary>
        /// Fetches a ';'-separated list of alternating names and image URLs from the resolved base
        /// and downloads each image. Example: 'a;u1;b;u2' yields entries a and b, while with
        /// 'a;u1;b' the unpaired last name is ignored. A pair whose download or decoding fails is
        /// skipped. Returns null when no base is resolved or on an unexpected error; an error
        /// response without ';' gives an empty list.
        /// </summary>
        public static List<Dictionary<string, Image>> get_Image_List()
        {
            List<Dictionary<string, Image>> list = new List<Dictionary<string, Image>>();
            string Url = get_FastUrl();
            try
            {
                if (Url != "")
                {
                    string text = HttpGetText(Url + "/api/menu/getbanner");

                    string[] s = text.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    int q = 0;
                    // q steps by two over name and URL pairs; the bound s.Length - 1 ensures s[q +
                    // 1] exists.
                    while (q < s.Length - 1)
                    {
                        try
                        {
                            string url = s[q + 1];
                            Stream imgStream = NetHelper.HttpGetImageStream(url);
                            Image img = Image.FromStream(imgStream);
                            Dictionary<string, Image> biao = new Dictionary<string, Image>();
                            biao.Add(s[q], img);
                            list.Add(biao);
                        }
                        catch
                        {
                        }
                        q++;
                        q++;
                    }

                    // The list goes through AppGlobals.RandomSortList before it is returned.
                    list = AppGlobals.RandomSortList(list);
                    return list;

                }
                return null;

            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Accepts a certificate only when the platform reported no policy errors, so installing
        /// this callback gives the same outcome as default validation. It is set on
        /// ServicePointManager, which affects every HTTPS request in the process.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, object certificate, object chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 获取更新版本
        /// </summary>
        public static string GetWebAppVersion(string AppName, ref string UpUrl)
        {
            // Downloads the manifest at UpdateUriAddress and looks for a line of the form AppName,
            // version, URL. Example: the line 'Tool 2.1 pkg' with AppName 'Tool' returns '2.1' and
            // sets UpUrl to 'pkg'. UpUrl is written only when it was not null on entry; no match
            // returns an empty string.
            string backData = HttpGetText(NetHelper.UpdateUriAddress);

            // Splits on both CR and LF with empty entries removed, so CRLF and LF files both work;
            // fewer than two non-empty lines, as with a typical one-line ConnectionError string,
            // returns an empty string.
            string[] lines = backData.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 2) return "";

            int z = 0;
            while (true)
            {
                if (z >= lines.Length) break;

                string line = lines[z].Trim();
                // The trailing space keeps AppName from matching a longer name with the same
                // prefix; a matching line with fewer than three fields is skipped and the search
                // goes on.
                if (line.StartsWith(AppName + " "))
                {
                    string[] cs = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (cs.Length > 2)
                    {
                        if (UpUrl != null) UpUrl = cs[2];
                        return cs[1];
                    }
                }
                z++;
            }
            return "";
        }

        //获取本地IP；;
        public static List<string> LocalIpS
        {
            get
            {
                //获取本机IP；
                List<string> IPS = new List<string>();
                //获得IP列表
                foreach (System.Net.IPAddress IPa in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (IPa.AddressFamily.ToString() == "InterNetwork")
                    {
                        //获得IPv4地址
                        IPS.Add(IPa.ToString());
                    }
                }
                if (IPS.Count < 1) IPS.Add("127.0.0.1");
                return IPS;
            }
        }

        //打开浏览器
        public static void Navcatige(string Url)
        {
            // Process.Start with a single string relies on shell execution to open a URL with the
            // associated program.
            Process.Start(Url);
        }


        #region 获取网络端口
        /// <summary>         
        /// 获取端口是否被占用         
        /// </summary>         
        public static List<int> GetTcpListenersPortIsUsed()
        {
            // Returns each listening TCP port once, whatever local address it is bound to.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();
            List<int> ports = new List<int>();
            foreach (IPEndPoint ipEndPoint in ipsTCP)
            {
                if (!ports.Contains(ipEndPoint.Port)) ports.Add(ipEndPoint.Port);
            }
            return ports;
        }

        /// <summary>         
        /// 获取端口是否被占用         
        /// </summary>         
        public static List<int> GetTcpConnectPortIsUsed()
        {
            // Collects the local port of each active TCP connection; several connections on one
            // port count once.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] ipsTCP = ipGlobalProperties.GetActiveTcpConnections();
            List<int> ports = new List<int>();
            foreach (TcpConnectionInformation ipEndPoint in ipsTCP)
            {
                if (!ports.Contains(ipEndPoint.LocalEndPoint.Port)) ports.Add(ipEndPoint.LocalEndPoint.Port);
            }
            return ports;
        }

        /// <summary>         
        /// 获取端口是否被占用         
        /// </summary>         
        public static List<int> GetUdpPortIsUsed()
        {
            // Distinct ports of the active UDP listeners.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveUdpListeners();
            List<int> ports = new List<int>();
            foreach (IPEndPoint ipEndPoint in ipsTCP)
            {
                if (!ports.Contains(ipEndPoint.Port)) ports.Add(ipEndPoint.Port);
            }
            return ports;
        }

        /// <summary>         
        /// 获取端口是否被占用         
        /// </summary>         
        public static List<int> GetAllPortIsUsed()
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            List<int> ports = new List<int>();

            // Concatenates the three de-duplicated lists, so a port found in more than one of
            // them, such as a TCP port that is both listening and connected, appears more than
            // once.
            ports = GetTcpConnectPortIsUsed();
            ports.AddRange(GetTcpListenersPortIsUsed());
            ports.AddRange(GetUdpPortIsUsed());
            return ports;
        }

        /// <summary>         
        /// 获取端口是否被占用         
        /// </summary>         
        public static List<int> PortAllIsUsed()
        {
            // Unlike GetAllPortIsUsed, nothing is de-duplicated: a port appears once for each
            // listener or connection using it.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            List<int> ports = new List<int>();
            foreach (IPEndPoint ipEndPoint in ipsTCP)
            {
                ports.Add(ipEndPoint.Port);
            }
            foreach (IPEndPoint ipEndPoint in ipsUDP)
            {
                ports.Add(ipEndPoint.Port);
            }
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                ports.Add(tcpi.LocalEndPoint.Port);
            }
            return ports;
        }

        #endregion
    }
}
