using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.IO;
using System.ComponentModel;
using Krystalware.UploadHelper;


namespace Brivivio.internet
{
    /// <summary>
    /// Realiza peticiones GET y POST (con o sin archivos) a una página o web service
    /// y obtiene la respuesta de la petición; permite además descargar archivos.
    /// </summary>

    //-----------------------------------------------------------------------
    public sealed class TbaxHTTP {
        private const string cUserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; " +
                                          "Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; " +
                                          ".NET CLR 3.0.04506.30; InfoPath.2)";
        private        string            url;
        private        Uri               uri;
        private        HttpWebRequest    httpRequest;
 
        //-----------------------------------------------------------------------
        private void setURL(string aURL) {
            // Each call replaces the single stored request, so one instance handles one request at
            // a time.
            url = aURL;
            uri = new Uri(url);
            httpRequest = (HttpWebRequest) WebRequest.Create(uri);
        }

        //-----------------------------------------------------------------------
        private void setHeaders(IDictionary aHeaders) {
            if (aHeaders == null) {
                return;
            }

            // Copied so the Remove calls leave the caller's table intact. These three keys go
            // through properties because HttpWebRequest rejects them in Headers.Add.
            aHeaders = new Hashtable(aHeaders);
            if (aHeaders["ContentType"] != null)
                httpRequest.ContentType = aHeaders["ContentType"].ToString();
            aHeaders.Remove("ContentType");
            if (aHeaders["UserAgent"] != null)
                httpRequest.UserAgent = aHeaders["UserAgent"].ToString();
            aHeaders.Remove("UserAgent");
            if (aHeaders["Accept"] != null)
                httpRequest.Accept = aHeaders["Accept"].ToString();
            aHeaders.Remove("Accept");
            IDictionaryEnumerator e = aHeaders.GetEnumerator();
            while (e.MoveNext()) {
                httpRequest.Headers.Add(e.Key.ToString(), e.Value.ToString());
            }
        }

        //-----------------------------------------------------------------------
        public string readFromURL(string aURL) {
            setURL(aURL);

            //headers necesarios
            httpRequest.Referer = string.Empty;
            httpRequest.Method = "GET"; //POST / GET
            httpRequest.Accept = "*/*";
            // readFromURL applies no custom headers, and these fixed values are always sent.
            httpRequest.UserAgent = cUserAgent;
            httpRequest.KeepAlive = true;

            // The response is closed, so its connection goes back to the pool (2 per host).
            using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                return new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
        }


        //-----------------------------------------------------------------------
        public string postToURL(string aURL, string aDataToSend,
            Hashtable aHeaders = null, string aReferer = null) {
            setURL(aURL);
            setHeaders(aHeaders);

            //headers necesarios
            httpRequest.Referer = aReferer ?? string.Empty;
            httpRequest.Method = "POST"; //POST / GET
            httpRequest.Accept = "*/*";
            // Set after setHeaders, so this replaces any ContentType, Accept or UserAgent passed
            // in aHeaders.
            httpRequest.ContentType = "application/x-www-form-urlencoded";
            httpRequest.UserAgent = cUserAgent;
            httpRequest.KeepAlive = true;
            httpRequest.Headers.Add("Cache-Control", "no-cache");
            var postBytes = new UTF8Encoding().GetBytes(aDataToSend);
            // Length is the UTF-8 byte count, not the character count: "ñ" counts as 2.
            httpRequest.ContentLength = postBytes.Length;

            //El Post
            Stream stream = httpRequest.GetRequestStream();
            stream.Write(postBytes, 0, postBytes.Length);
            stream.Close();

            // The response is closed, so its connection goes back to the pool (2 per host).
            using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                return new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
        }

        //-----------------------------------------------------------------------
        public string postToURL(string aURL, string aDataToSend,
            string[] aFilesNames,
            Hashtable aHeaders = null, string aReferer = null) {
            // A null file list throws.
            UploadFile[] files = new UploadFile[aFilesNames.Length];
            int indice = 0;
            foreach (var fname in aFilesNames)
                files[indice++] = new UploadFile(fname);

            var ps = new NameValueCollection();
            // Pairs split on '&' and '='. Values are not URL-decoded, "b" alone gives an empty
            // value, and text after a second '=' is dropped.
            var pares = aDataToSend.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var nomval in pares) {
                var parm = nomval.Split('=');
                ps.Add(parm[0], parm.Length > 1 ? parm[1] : string.Empty);
            }

            setURL(aURL);
            setHeaders(aHeaders);
            //headers necesarios
            httpRequest.Referer = aReferer ?? string.Empty;
            httpRequest.UserAgent = cUserAgent;
            using (Stream stream = HttpUploadHelper.Upload(httpRequest, files, ps).GetResponseStream()) {
                using (StreamReader reader = new StreamReader(stream)) {
                    return reader.ReadToEnd();
                }
            }
        }


        //-----------------------------------------------------------------------
        public void downloadFile(string aURL, string aTargetFileName) {
            WebClient webClient = new WebClient();
            webClient.DownloadFile(aURL, aTargetFileName);
        }

        //-----------------------------------------------------------------------
        //http://stackoverflow.com/questions/4801455/error-the-following-security-error-occurred-while-attempting-to-save-the-file
        public void downloadFileWithProgressMonitor(string aURL,
            string aTargetFileName,
            DownloadProgressChangedEventHandler aOnProgress,
            AsyncCompletedEventHandler aOnComplete) {
            WebClient webClient = new WebClient();

            webClient.DownloadFileCompleted += aOnComplete;
            webClient.DownloadProgressChanged += aOnProgress;
            // Returns immediately. Progress and completion handlers fire later, and a failure
            // arrives in the completion event's Error instead of being thrown here.
            webClient.DownloadFileAsync(new Uri(aURL), aTargetFileName);
        }
    }
}
