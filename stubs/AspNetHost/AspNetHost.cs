// Stands in for xsp4, the ASP.NET web server of Debian's mono-xsp4: Debian's xsp4 4.2 does not start
// under Mono 6.8 (it still uses the TLS types that Mono.Security no longer has). This host takes
// xsp4's arguments (--root, --address, --port, --nonstop), creates the ASP.NET application of the
// root folder (System.Web.Hosting) and hands it each HTTP request that an HttpListener receives.
// Plain HTTP only.
namespace AspNetHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Web.Hosting;

    public static class Program
    {
        private static string Root;

        public static int Main(string[] args)
        {
            string root = ".", address = "127.0.0.1";
            int port = 9000;
            bool nonstop = false;
            // Unknown arguments, and options missing their value, are skipped without a message,
            // while xsp4 has further options such as --applications.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root" && i + 1 < args.Length) root = args[++i];
                else if (args[i] == "--address" && i + 1 < args.Length) address = args[++i];
                else if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--nonstop") nonstop = true;
            }
            root = Path.GetFullPath(root).TrimEnd('/') + "/";
            Root = root;

            // ASP.NET loads the host type in the application's domain from the site's bin folder.
            string exe = typeof(Program).Assembly.Location;
            Directory.CreateDirectory(root + "bin");
            File.Copy(exe, root + "bin/" + Path.GetFileName(exe), true);
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on address: " + address);
            Console.WriteLine("Root directory: " + root);
            Console.WriteLine("Listening on port: " + port);
            new Thread(() => Serve(listener, host)) { IsBackground = true }.Start();
            if (nonstop)
                Thread.Sleep(Timeout.Infinite);
            Console.WriteLine("Hit Return to stop the server.");
            Console.ReadLine();
            listener.Stop();
            return 0;
        }

        private static void Serve(HttpListener aListener, SiteHost aHost)
        {
            while (aListener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = aListener.GetContext(); }
                catch (HttpListenerException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx, aHost));
            }
        }

        private static void Answer(HttpListenerContext aCtx, SiteHost aHost)
        {
            HttpListenerRequest req = aCtx.Request;
            HttpListenerResponse res = aCtx.Response;
            try
            {
                byte[] body = new byte[0];
                if (req.HasEntityBody)
                {
                    MemoryStream ms = new MemoryStream();
                    req.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                List<string> headers = new List<string>();
                foreach (string name in req.Headers.AllKeys)
                    headers.Add(name + ": " + req.Headers[name]);
                string path = req.Url.AbsolutePath, query = req.Url.Query.TrimStart('?');
                // A folder gets its default page, as xsp4 does.
                foreach (string page in new[] { "Default.aspx", "default.aspx", "index.aspx", "index.html" })
                    if (path.EndsWith("/") && File.Exists(Root + path.TrimStart('/') + page))
                        path += page;
                Answer answer = aHost.Process(req.HttpMethod, path, query, headers.ToArray(), body,
                    req.RemoteEndPoint.Address.ToString(), req.LocalEndPoint.Port);
                res.StatusCode = answer.Status;
                foreach (string h in answer.Headers)
                {
                    int i = h.IndexOf(':');
                    string name = h.Substring(0, i), value = h.Substring(i + 1).Trim();
                    if (string.Compare(name, "Content-Length", true) == 0 || string.Compare(name, "Transfer-Encoding", true) == 0)
                        continue;
                    if (string.Compare(name, "Content-Type", true) == 0) res.ContentType = value;
                    else res.Headers.Add(name, value);
                }
                res.ContentLength64 = answer.Body.Length;
                res.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { res.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { res.Close(); } catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// What the application answered to one request.
    /// </summary>
    [Serializable]
    public sealed class Answer
    {
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public byte[] Body = new byte[0];
    }

    /// <summary>
    /// Lives in the ASP.NET application's domain and runs each request through HttpRuntime.
    /// </summary>
    public sealed class SiteHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Answer Process(string aVerb, string aPath, string aQuery, string[] aHeaders, byte[] aBody, string aRemoteAddress, int aLocalPort)
        {
            Request wr = new Request(aVerb, aPath, aQuery, aHeaders, aBody, aRemoteAddress, aLocalPort);
            HttpRuntime.ProcessRequest(wr);
            wr.Done.WaitOne();
            return wr.TheAnswer;
        }
    }

    /// <summary>
    /// One request as ASP.NET reads it, and the answer it writes.
    /// </summary>
    internal sealed class Request : SimpleWorkerRequest
    {
        private readonly string Verb, Path, Query, RemoteAddress;
        private readonly byte[] Body;
        private readonly int LocalPort;
        private readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly MemoryStream Output = new MemoryStream();
        public readonly Answer TheAnswer = new Answer();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Request(string aVerb, string aPath, string aQuery, string[] aHeaders, byte[] aBody, string aRemoteAddress, int aLocalPort)
            : base(aPath.TrimStart('/'), aQuery, TextWriter.Null)
        {
            Verb = aVerb;
            Path = aPath;
            Query = aQuery;
            Body = aBody;
            RemoteAddress = aRemoteAddress;
            LocalPort = aLocalPort;
            foreach (string h in aHeaders)
            {
                int i = h.IndexOf(':');
                Headers[h.Substring(0, i)] = h.Substring(i + 1).Trim();
            }
        }

        public override string GetHttpVerbName() { return Verb; }
        public override string GetUriPath() { return Path; }
        public override string GetQueryString() { return Query; }
        public override string GetRawUrl() { return Query.Length > 0 ? Path + "?" + Query : Path; }
        public override string GetFilePath() { return Path; }
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return MapPath(Path); }
        public override string MapPath(string aVirtualPath) { return HttpRuntime.AppDomainAppPath.TrimEnd('/') + "/" + aVirtualPath.TrimStart('~', '/'); }
        public override string GetRemoteAddress() { return RemoteAddress; }
        public override int GetLocalPort() { return LocalPort; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override byte[] GetPreloadedEntityBody() { return Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int aIndex)
        {
            string value;
            return Headers.TryGetValue(GetKnownRequestHeaderName(aIndex), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string aName)
        {
            string value;
            return Headers.TryGetValue(aName, out value) ? value : null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> res = new List<string[]>();
            foreach (KeyValuePair<string, string> h in Headers)
                if (GetKnownRequestHeaderIndex(h.Key) < 0)
                    res.Add(new string[] { h.Key, h.Value });
            return res.ToArray();
        }

        public override void SendStatus(int aStatusCode, string aStatusDescription) { TheAnswer.Status = aStatusCode; }
        public override void SendKnownResponseHeader(int aIndex, string aValue) { TheAnswer.Headers.Add(GetKnownResponseHeaderName(aIndex) + ": " + aValue); }
        public override void SendUnknownResponseHeader(string aName, string aValue) { TheAnswer.Headers.Add(aName + ": " + aValue); }
        public override void SendResponseFromMemory(byte[] aData, int aLength) { Output.Write(aData, 0, aLength); }

        public override void SendResponseFromFile(string aFileName, long aOffset, long aLength)
        {
            using (FileStream fs = File.OpenRead(aFileName))
            {
                fs.Seek(aOffset, SeekOrigin.Begin);
                byte[] buf = new byte[aLength < 0 ? fs.Length - aOffset : aLength];
                int n = fs.Read(buf, 0, buf.Length);
                Output.Write(buf, 0, n);
            }
        }

        public override void SendResponseFromFile(IntPtr aHandle, long aOffset, long aLength)
        {
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool aFinalFlush) { }

        public override void EndOfRequest()
        {
            TheAnswer.Body = Output.ToArray();
            Done.Set();
        }
    }
}
