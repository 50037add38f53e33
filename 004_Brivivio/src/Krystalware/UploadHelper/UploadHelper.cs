using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Krystalware.UploadHelper
{
    /// <summary>
    /// Posts multipart/form-data with form fields first, then files. Each part starts with its
    /// boundary line and ends with CRLF, and the closing footer comes last.
    /// </summary>
    public class HttpUploadHelper
    {
        private HttpUploadHelper()
        {
        }

        /// <summary>
        /// Returns the response body as a string and disposes the response stream.
        /// </summary>
        public static string Upload(string url, UploadFile[] files, NameValueCollection form)
        {
            using (Stream s = Upload((HttpWebRequest)HttpWebRequest.Create(url), files, form).GetResponseStream()) {
                using (StreamReader reader = new StreamReader(s)) {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The caller owns the returned response. Every part stream, including the UploadFile
        /// streams, is disposed after writing or on failure.
        /// </summary>
        public static HttpWebResponse Upload(HttpWebRequest req, UploadFile[] files, NameValueCollection form) {
            List<MimePart> mimeParts = new List<MimePart>();
            try {
                // add form fields
                foreach (string key in form.AllKeys) {
                    StringMimePart part = new StringMimePart();
                    part.Headers["Content-Disposition"] = "form-data; name=\"" + key + "\"";
                    part.StringData = form[key];
                    mimeParts.Add(part);
                }

                // add files
                int n = 0;
                foreach (UploadFile file in files) {
                    StreamMimePart part = new StreamMimePart();
                    if (string.IsNullOrEmpty(file.FieldName)) {
                        // Unnamed files are numbered in order as file0, file1 and so on, and the
                        // name is stored back on the UploadFile.
                        file.FieldName = "file" + (n++);
                    }

                    part.Headers["Content-Disposition"] = "form-data; name=\"" + file.FieldName + "\"; filename=\"" + file.FileName + "\"";
                    part.Headers["Content-Type"] = file.ContentType;
                    part.SetStream(file.Data);
                    mimeParts.Add(part);
                }

                string boundary = "----------";
                // Dashes plus the current tick count in hex, so the boundary differs per request.
                string boundaryReal= boundary+DateTime.Now.Ticks.ToString("x");
                req.ContentType = "multipart/form-data; boundary=" + boundaryReal;
                req.Method = "POST";

                // ContentLength must be set before GetRequestStream and must match the bytes
                // written exactly. It is the sum of each part's header, data length and 2 for the
                // CRLF separator, plus the footer. Every Data stream therefore has to support
                // Length.
                long contentLength = 0;

                byte[] _footer = Encoding.UTF8.GetBytes("--" + boundaryReal + "--\r\n");

                foreach (MimePart part in mimeParts) {
                    contentLength += part.GenerateHeaderFooterData(boundaryReal);
                }

                req.ContentLength = contentLength + _footer.Length;

                byte[] buffer = new byte[8192];
                byte[] separator = Encoding.UTF8.GetBytes("\r\n");
                int read;

                using (Stream s = req.GetRequestStream()) {
                    foreach (MimePart part in mimeParts) {
                        s.Write(part.Header, 0, part.Header.Length);
                        // Data is read from its current position while its full Length was
                        // counted, so each stream must be at its start.
                        while ((read = part.Data.Read(buffer, 0, buffer.Length)) > 0) {
                            s.Write(buffer, 0, read);
                        }
                        part.Data.Dispose();
                        s.Write(separator, 0, separator.Length);
                    }
                    s.Write(_footer, 0, _footer.Length);
                }

                return (HttpWebResponse)req.GetResponse();
            } catch {
                foreach (MimePart part in mimeParts) {
                    if (part.Data != null)
                        part.Data.Dispose();
                }

                throw;
            }
        }
    }

    public class UploadFile
    {
        private Stream _data;
        private string _fieldName;
        private string _fileName;
        private string _contentType;

        public UploadFile(Stream data, string fieldName, string fileName, string contentType)
        {
            _data = data;
            _fieldName = fieldName;
            _fileName = fileName;
            _contentType = contentType;
        }

        /// <summary>
        /// Opens the file here; FileName keeps only the name part, without folders.
        /// </summary>
        public UploadFile(string fileName, string fieldName, string contentType) : this(File.OpenRead(fileName), fieldName, Path.GetFileName(fileName), contentType) { }

        public UploadFile(string fileName)
            : this(fileName, null, "application/octet-stream")
        {
        }

        public Stream Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                _fieldName = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public string ContentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                _contentType = value;
            }
        }
    }

    public abstract class MimePart
    {
        private NameValueCollection _headers = new NameValueCollection();
        private byte[] _header;

        public abstract Stream Data
        {
            get;
        }

        public NameValueCollection Headers
        {
            get
            {
                return _headers;
            }
        }

        public byte[] Header
        {
            get
            {
                return _header;
            }
        }

        /// <summary>
        /// Must run before the part is written, since it fills Header. Builds "--boundary", one
        /// line per header and a blank line. Returns header bytes + data length + 2; an 80-byte
        /// header with 100 data bytes gives 182.
        /// </summary>
        public long GenerateHeaderFooterData(string boundary)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("--");
            sb.Append(boundary);
            // Multipart lines end in CRLF, whatever the platform's NewLine is.
            sb.Append("\r\n");

            foreach (string key in _headers.AllKeys) {
                sb.Append(key);
                sb.Append(": ");
                sb.Append(_headers[key]).Append("\r\n");
            }

            sb.Append("\r\n");

            _header = Encoding.UTF8.GetBytes(sb.ToString());

            return _header.Length + Data.Length + 2;
        }
    }

    public class StringMimePart : MimePart
    {
        private Stream _data;

        public string StringData
        {
            set
            {
                // The string is encoded as UTF-8; a null value throws.
                _data = new MemoryStream(Encoding.UTF8.GetBytes(value));
            }
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }

    public class StreamMimePart : MimePart
    {
        private Stream _data;

        public void SetStream(Stream stream)
        {
            _data = stream;
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }
}
