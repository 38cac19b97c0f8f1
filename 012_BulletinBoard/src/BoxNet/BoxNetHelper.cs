/*
 * Talks to the Box.net 1.0 API: it builds REST query strings, uploads files as multipart form
 * posts, downloads files by id and logs each exchange with credentials masked. Authentication has
 * a fixed order: GetTicket, then send the user to GetTicketAuthenticateUrl, then GetToken, which
 * stores AuthToken for token-bearing REST calls, uploads and downloads. Every URL passes through
 * ConvertProtocol, which can swap in a configured server. After a TLS authentication failure and a
 * Yes from the user, it also switches to plain http, and that static switch then holds for every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BulletinBoard;
using BulletinBoard.Share;
using System.Security.Authentication;
using System.Windows;

namespace BulletinBoard.BoxNet
{
    class BoxNetHelper
    {
        /// <summary>
        /// One query-string parameter; Format returns it already prefixed with &amp;, so parameters
        /// can be appended one after another to a URL that already holds ?action=.
        /// </summary>
        public class RestParam
        {
            public RestParam(string key, string value)
            {
                this.Key = key;
                this.Value = value;
            }

            /// <summary>
            /// Only the value is escaped; the key is written as is, and a null value becomes an
            /// empty one.
            /// </summary>
            public string Format()
            {
                // Escaped, so that a name holding &, #, + or % reaches the server whole.
                return string.Format("&{0}={1}", this.Key, Uri.EscapeDataString(this.Value ?? ""));
            }

            public string Key
            {
                get;
                set;
            }

            public string Value
            {
                get;
                set;
            }

        }

        #region ** config

        /// <summary>
        /// Sent as api_key on every REST call; HideSecrets masks it in the log.
        /// </summary>
        private const string API_KEY = "YOUR_BOX_API_KEY";

        /// <summary>
        /// Static, so once RestRequest's fallback sets it, it stays set for all instances for the
        /// rest of the process; nothing in this class sets it back to false.
        /// </summary>
        private static bool ConvertToHttp { get; set; }

        #endregion

        #region ** REST

        public const string REST_ENDPOINT = "https://www.box.net/api/1.0/rest";

        /// <summary>
        /// Rewrites a URL in two optional steps. With Configuration.BoxNetServer set and an https
        /// URL, everything up to the first slash after the host is replaced by that server minus
        /// any trailing slash. For the REST endpoint, IndexOf('/', 8) finds the slash before
        /// /api/1.0/rest, and that path is appended to the server. With ConvertToHttp set, the
        /// leading six characters "https:" become "http:".
        /// </summary>
        private string ConvertProtocol(string url)
        {
            string server = Configuration.BoxNetServer;
            if (!string.IsNullOrEmpty(server) && url.StartsWith("https://"))
            {
                url = server.TrimEnd('/') + url.Substring(url.IndexOf('/', "https://".Length));
            }

            if (ConvertToHttp)
            {
                return "http:" + url.Substring("https:".Length);
            }

            return url;
        }

        /// <summary>
        /// Builds endpoint?action=name, then api_key, then auth_token when asked, then args in the
        /// given order, and returns the response element of the XML reply.
        /// </summary>
        public XElement RestRequest(string apiName, bool includeToken, params RestParam[] args)
        {
            //REQUEST
            string request = ConvertProtocol(REST_ENDPOINT) + "?action=" + apiName;
            request += new RestParam("api_key", API_KEY).Format();
            if (includeToken)
            {
                request += new RestParam("auth_token", AuthToken).Format();
            }

            foreach (RestParam param in args)
            {
                request += param.Format();
            }

            XDocument x = null;
            try
            {
                x = this.LoadXml(request);
            }
            catch (WebException e)
            {
                // Only a WebException caused by an AuthenticationException, before the http
                // switch, leads to the question; any other failure, or a refusal, is rethrown.
                // After a Yes the question is not asked again, because ConvertToHttp stays true;
                // after a No, the next such failure asks again.
                if (e.InnerException is AuthenticationException && !ConvertToHttp)
                {
                    if (AskUseHttp())
                    {
                        ConvertToHttp = true;
                        // The built request is converted again rather than rebuilt, so its query
                        // parameters stay; a failure of this retry is not caught here.
                        request = ConvertProtocol(request);
                        x = this.LoadXml(request);
                    }
                    else
                    {
                        throw e;
                    }
                }
                else
                {
                    throw e;
                }
            }
            if (x != null)
            {
                //RESPONSE
                XElement response = x.SelectSingleNode("response");
                // The logged request is the one actually sent, http switch included; HideSecrets
                // masks key and token before writing.
                WriteLog(apiName, request, response.ToString());
                return response;
            }

            return null;
        }

        // Apart from RestRequest, so that it runs without WPF until the question is asked.
        private static bool AskUseHttp()
        {
            // Any result other than Yes counts as a refusal.
            var result = AppMessage.AppMessageBoxUiThread("BOX_NET_ASK_USE_HTTP", MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns null when the response gives no stream; otherwise the whole body is parsed
        /// before the stream and the response are closed.
        /// </summary>
        private XDocument LoadXml(string url)
        {
            XDocument x = null;
            //REQUEST
            WebRequest request = HttpWebRequest.Create(url);
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            if (stream != null)
            {
                StreamReader reader = new StreamReader(stream);
                x = XDocument.Load(reader);
                stream.Close();
            }

            response.Close();
            return x;
        }

        /// <summary>
        /// Returns the text of the status child, or null when there is none; GetToken and
        /// GetUserName compare it with the API's *_ok strings.
        /// </summary>
        public static string GetResponseStatus(XElement response)
        {
            XElement statusNode = response.SelectSingleNode("status");
            if (statusNode != null)
            {
                return statusNode.Value;
            }

            return null;
        }

        #endregion

        #region ** upload/download

        public const string UPLOAD_URL = "https://upload.box.net/api/1.0/upload/";
        public const string DOWNLOAD_URL = "https://www.box.net/api/1.0/download/";

        /// <summary>
        /// Token and id are path segments, not query parameters, so the URL is base + token + "/" +
        /// id; AuthToken must be set first.
        /// </summary>
        private string GetUploadUrl(string folderId)
        {
            //auth_token/folder_id
            return ConvertProtocol(UPLOAD_URL + this.AuthToken + "/" + folderId);
        }

        private string GetDownloadUrl(string fileId)
        {
            //auth_token/file_id
            return ConvertProtocol(DOWNLOAD_URL + this.AuthToken + "/" + fileId);
        }

        #endregion

        #region ** authenticate

        public const string AUTHENTICATE_URL = "https://www.box.net/api/1.0/auth/";

        public string AuthToken
        {
            get;
            set;
        }

        /// <summary>
        /// The ticket from GetTicket is appended to the auth URL; the user signs in there before
        /// GetToken can exchange the same ticket.
        /// </summary>
        public string GetTicketAuthenticateUrl(string ticket)
        {
            return ConvertProtocol(AUTHENTICATE_URL + ticket);
         }

        public string GetTicket()
        {
            // Sent without a token, since none exists yet at this step.
            XElement response = this.RestRequest(
                "get_ticket",
                false
                );
            string ticket = response.ReadElementText("ticket");
            return ticket;
        }

        public XElement GetToken(string ticket)
        {
            XElement response = this.RestRequest(
                "get_auth_token",
                false,
                new RestParam("ticket", ticket)
                );
            string status = GetResponseStatus(response);
            // AuthToken changes only on the ok status; on any other status the previous token is
            // kept, and the caller must inspect the returned element.
            if (status == "get_auth_token_ok")
            {
                this.AuthToken = response.ReadElementText("auth_token");
            }

            return response;
        }

        #endregion

        #region ** upload

        /// <summary>
        /// http://developers.box.net/w/page/12923958/ApiFunction_Upload-and-Download
        /// </summary>
        public XElement UploadFiles(
            string folderId,
            List<KeyValuePair<string, Stream>> files,
            List<KeyValuePair<string, string>> parameters,
            CreateProgressHandler progressHandler)
        {
            // Sends one multipart/form-data POST: all parameter parts first, then one part per
            // file named file0, file1 and so on, then the closing boundary. The content length is
            // fixed before writing, so each file stream must report Length (a non-seekable stream
            // throws there) and yield exactly that many bytes when copied.
            string url = GetUploadUrl(folderId);

            //predefined parts
            string boundary = Environment.TickCount.ToString();

            Encoding encoding = Encoding.UTF8;
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            // Each part opens with --boundary and a CRLF; the body ends with --boundary--, written
            // once.
            byte[] boundaryBytes = encoding.GetBytes("--" + boundary);
            byte[] closingBoundaryBytes = encoding.GetBytes("--" + boundary + "--");
            byte[] CRLFBytes = encoding.GetBytes("\r\n");


            //metadata parts
            List<byte[]> metadataBytesList = new List<byte[]>();
            List<byte[]> parameterBytesList = new List<byte[]>();

            Int64 length = 0;

            if (parameters != null)
            {
                foreach (var kv in parameters)
                {
                    // A parameter part is its header, a blank line and the raw value, with no
                    // Content-Type.
                    String paramHeader =
                        "Content-Disposition: form-data; name=\"" + kv.Key + "\"" + "\r\n\r\n" + kv.Value;
                    byte[] paramBytes = encoding.GetBytes(paramHeader);
                    parameterBytesList.Add(paramBytes);
                    length += paramBytes.Length;
                }
            }

            //files parts
            for (int i = 0; i < files.Count; i++)
            {
                string metadataHeader =
                   "Content-Disposition: form-data; name=\"file" + i.ToString() + "\"; filename=\"" + files[i].Key + "\"\r\n" +
                   "Content-Type: application/octet-stream\r\n" +
                   "Content-Transfer-Encoding: binary\r\n\r\n";
                byte[] metadataBytes = encoding.GetBytes(metadataHeader);


                metadataBytesList.Add(metadataBytes);
                // Counts header and file bytes only; boundaries and CRLFs are added in the
                // ContentLength sum below.
                length += metadataBytes.Length + files[i].Value.Length;
            }

            // Each part adds one boundary and two CRLFs, one after the boundary and one after the
            // content. Example: boundary "12345" gives a 7-byte "--12345" and a 2-byte CRLF, so
            // each part costs 11 bytes beyond its own content, and the closing "--12345--" adds 9.
            request.ContentLength = length +
                                    (boundaryBytes.Length + CRLFBytes.Length + CRLFBytes.Length) * files.Count +
                                    (boundaryBytes.Length + CRLFBytes.Length + CRLFBytes.Length) * parameterBytesList.Count +
                                    closingBoundaryBytes.Length;

            //WRTIE TO BOXNET
            XElement response = null;
            // The writes must match the length computed above byte for byte; adding or reordering
            // a write without updating ContentLength breaks the request.
            using (Stream stream = request.GetRequestStream())
            {
                foreach (byte[] paramBytesList1 in parameterBytesList)
                {
                    stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    stream.Write(CRLFBytes, 0, CRLFBytes.Length);
                    stream.Write(paramBytesList1, 0, paramBytesList1.Length);
                    stream.Write(CRLFBytes, 0, CRLFBytes.Length);
                }


                for (int i = 0; i < files.Count; i++)
                {
                    stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    stream.Write(CRLFBytes, 0, CRLFBytes.Length);
                    stream.Write(metadataBytesList[i], 0, metadataBytesList[i].Length);

                    Stream input = files[i].Value;
                    // progressHandler is handed to StorageHelper.CopyStream once per file.
                    StorageHelper.CopyStream(input, stream, progressHandler);

                    stream.Write(CRLFBytes, 0, CRLFBytes.Length);
                }


                stream.Write(closingBoundaryBytes, 0, closingBoundaryBytes.Length);

                // The reply is read and parsed inside the using block; its response element is
                // logged under "upload" and returned.
                WebResponse webResponse = request.GetResponse();
                StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                XDocument x = XDocument.Load(reader);

                if (x != null)
                {
                    //RESPONSE
                    XElement response2 = x.SelectSingleNode("response");
                    WriteLog("upload", url, response2.ToString());
                    response = response2;
                }

                reader.Close();
                webResponse.Close();
            }

            return response;
        }

        #endregion

        #region ** download

        /// <summary>
        /// Returns the live response stream; the WebResponse is not closed here, so the caller owns
        /// the stream and must close it.
        /// </summary>
        public Stream DownloadFile(string fileId)
        {
            string url = GetDownloadUrl(fileId);
            //REQUEST
            WebRequest request = HttpWebRequest.Create(url);
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            //RESPONSE
            WriteLog("download", url, stream.ToString());

            return stream;
        }

        #endregion ** download

        #region ** log

        /// <summary>
        /// Masks credentials in three passes. It replaces every literal occurrence of the current
        /// token, which also covers the token as an upload or download path segment. It masks any
        /// auth_token= or api_key= value up to the next &amp;, and the text of any
        /// &lt;auth_token&gt; element. Example: "&amp;api_key=k1&amp;auth_token=t2" becomes
        /// "&amp;api_key=***&amp;auth_token=***". Null or empty text is returned unchanged.
        /// </summary>
        private string HideSecrets(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (!string.IsNullOrEmpty(this.AuthToken))
            {
                text = text.Replace(this.AuthToken, "***");
            }

            text = Regex.Replace(text, "(auth_token=|api_key=)[^&]*", "$1***");
            return Regex.Replace(text, "<auth_token>[^<]*</auth_token>", "<auth_token>***</auth_token>");
        }

        /// <summary>
        /// Writes the same block to debug output and appends it, under a date and time header, to
        /// boxnetlog.txt through ErrorMessage.WriteLogFile.
        /// </summary>
        private void WriteLog(string apiName, string request, string response)
        {
            request = HideSecrets(request);
            response = HideSecrets(response);
            string message = string.Format(
@"---BOX.NET [{0}]---request---:
[{1}]
---response---
response:
{2}
------", apiName, request, response);
            MyDebug.WriteLine(message);
            ErrorMessage.WriteLogFile("boxnetlog.txt",
                "------"
                + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "\r\n" + message + "\r\n");
        }

        #endregion ** log

        /// <summary>
        /// Needs AuthToken. Returns the account's login, or null on a non-ok status or on any
        /// exception, which is only written to debug output.
        /// </summary>
        public string GetUserName()
        {
            try
            {
                XElement response = this.RestRequest(
                       "get_account_info",
                       true
                       );
                string status = GetResponseStatus(response);
                if (status == "get_account_info_ok")
                {
                    XElement user = response.SelectSingleNode("user");
                    string name = user.ReadElementText("login");
                    return name;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }

            return null;
        }
    }
}
