using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Brivivio.internet;
using Xunit;

namespace BaxNet.Tests
{
    /// <summary>S12: TbaxHTTP and Krystalware.UploadHelper against an HttpListener on 127.0.0.1 that keeps what it received.</summary>
    public class S12_HttpTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;
        private readonly List<string[]> requests = new List<string[]>();   // method, path, content type, body (Latin-1), user agent
        private static readonly byte[] fileBytes = Encoding.ASCII.GetBytes("downloaded by S12\r\n");

        public S12_HttpTests()
        {
            url = "http://127.0.0.1:" + Loopback.freePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Stop(); }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Stop is called. That ends the thread.
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                // Latin-1 maps every byte to one char, so body.Length equals the byte count and
                // multipart data survives unchanged.
                string body = new StreamReader(ctx.Request.InputStream, Encoding.GetEncoding(28591)).ReadToEnd();
                lock (requests) requests.Add(new[] { ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Request.ContentType ?? "", body, ctx.Request.UserAgent });
                // Only /file.bin returns fixed bytes. Any other path echoes the method and the
                // body length.
                byte[] answer = ctx.Request.Url.AbsolutePath == "/file.bin" ? fileBytes : Encoding.UTF8.GetBytes("got " + ctx.Request.HttpMethod + " " + body.Length);
                ctx.Response.ProtocolVersion = HttpVersion.Version10;   // one request a connection, as HTTP/1.0 servers answer
                // The content length is set before writing, as HttpListener requires.
                ctx.Response.ContentLength64 = answer.Length;
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Requests are added on the server thread, so reads take the same lock.
        /// </summary>
        private string[] last() { lock (requests) return requests[requests.Count - 1]; }

        [Fact]
        public void S12_Http_GetPostFormPostFilesAndDownload()
        {
            // Each connection serves one request: a response left open would hold one of the two per host.
            Assert.True(System.Threading.Tasks.Task.Run(() => job()).Wait(TimeSpan.FromSeconds(60)), "the HTTP calls did not finish");
        }

        private void job()
        {
            TbaxHTTP http = new TbaxHTTP();
            Assert.Equal("got GET 0", http.readFromURL(url + "page?x=1"));
            Assert.Equal("/page", last()[1]);
            Assert.StartsWith("Mozilla/4.0 (compatible", last()[4]);

            // 7 is the length of "a=1&b=2".
            Assert.Equal("got POST 7", http.postToURL(url + "form", "a=1&b=2"));
            // Take(4) leaves out the user agent.
            Assert.Equal(new[] { "POST", "/form", "application/x-www-form-urlencoded", "a=1&b=2" }, last().Take(4));

            string file = Loopback.newDir("upload") + "notes.txt";
            File.WriteAllText(file, "file content S12");
            // The body length depends on the boundary, so only the prefix is checked.
            Assert.StartsWith("got POST ", http.postToURL(url + "upload", "a=1&b=2", new[] { file }));
            Dictionary<string, string[]> parts = multipart(last());
            Assert.Equal("1", parts["a"][1]);
            Assert.Equal("2", parts["b"][1]);
            // The first file of the array is sent as the part named file0.
            Assert.Contains("filename=\"notes.txt\"", parts["file0"][0]);
            Assert.Equal("file content S12", parts["file0"][1]);

            string target = Loopback.newDir("download") + "file.bin";
            http.downloadFile(url + "file.bin", target);
            Assert.Equal(fileBytes, File.ReadAllBytes(target));
        }

        /// <summary>Splits a multipart/form-data body (RFC 7578, CRLF lines) into name -> { headers, data }.</summary>
        private static Dictionary<string, string[]> multipart(string[] aRequest)
        {
            Assert.Equal("POST", aRequest[0]);
            // 9 is the length of "boundary=". Delimiter lines in the body are "--" plus the
            // boundary.
            string boundary = "--" + aRequest[2].Substring(aRequest[2].IndexOf("boundary=") + 9);
            string body = aRequest[3];
            Assert.EndsWith("\r\n" + boundary + "--\r\n", body);
            Dictionary<string, string[]> parts = new Dictionary<string, string[]>();
            // Strips the closing "\r\n" + boundary + "--\r\n", which is boundary.Length + 6
            // characters. RemoveEmptyEntries drops the empty piece before the first delimiter.
            foreach (string part in body.Substring(0, body.Length - boundary.Length - 6).Split(new[] { boundary + "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int end = part.IndexOf("\r\n\r\n");
                Assert.True(end > 0, "part without CRLF CRLF after its headers");
                string headers = part.Substring(0, end);
                // 6 is the length of name=".
                string name = headers.Substring(headers.IndexOf("name=\"") + 6);
                // TrimEnd removes the CRLF that precedes the next delimiter. Data ending in CR or
                // LF would lose it too.
                parts[name.Substring(0, name.IndexOf('"'))] = new[] { headers, part.Substring(end + 4).TrimEnd('\r', '\n') };
            }
            return parts;
        }
    }
}
