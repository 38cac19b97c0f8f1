// Stands in for the Box.net REST API v1 server, on loopback, for the calls that
// 012_BulletinBoard/src/BoxNet/BoxNetHelper.cs makes: the REST actions get_ticket, get_auth_token,
// get_account_info, get_account_tree, create_folder and delete (www.box.net/api/1.0/rest), the
// multipart upload (upload.box.net/api/1.0/upload/<token>/<folder id>), the download
// (www.box.net/api/1.0/download/<token>/<file id>) and the sign-in page of a ticket
// (www.box.net/api/1.0/auth/<ticket>). The program's BoxNetServer setting points it here.
//
// Sign-in is not rebuilt: requesting the page of a ticket signs the ticket in, as the account its
// "login" query value names, else as the user running the server. Every account sees the one folder
// tree (as if each folder were shared with all); a folder keeps the user id of the account that made
// it. File times are seconds since 1970, as Box.net gives them.
//
// State, in the folder given on the command line: BoxNet.xml (accounts, tickets, tokens and the tree
// in the form get_account_tree answers with) and the file contents, files/<file id>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace BoxNet.StandIn
{
    public class BoxNetServer : IDisposable
    {
        public const int DEFAULT_PORT = 8760;
        static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        readonly object _lock = new object();
        readonly string _dir;
        readonly string _defaultLogin;
        readonly XElement _state;
        HttpListener _listener;

        /// <summary>usage: BoxNetServer.exe STATE_DIR [PORT]; runs until it is stopped.</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BoxNetServer.exe STATE_DIR [PORT]");
                Environment.Exit(2);
            }
            var server = new BoxNetServer(args[0], Environment.UserName);
            string url = server.Start(args.Length > 1 ? int.Parse(args[1]) : DEFAULT_PORT);
            Console.WriteLine("Box.net stand-in at {0}; Configuration.xml: <BoxNetServer>{0}</BoxNetServer>", url);
            Thread.Sleep(Timeout.Infinite);
        }

        public BoxNetServer(string stateDir, string defaultLogin)
        {
            _dir = stateDir;
            _defaultLogin = defaultLogin;
            Directory.CreateDirectory(Path.Combine(_dir, "files"));
            _state = File.Exists(StatePath)
                ? XElement.Load(StatePath)
                : new XElement("BoxNet", new XAttribute("next_id", 1),
                    new XElement("accounts"), new XElement("tickets"), new XElement("tokens"),
                    new XElement("folder", new XAttribute("id", "0"), new XAttribute("name", ""), new XAttribute("shared", "0")));
        }

        string StatePath { get { return Path.Combine(_dir, "BoxNet.xml"); } }

        /// <summary>Scheme, host and port, e.g. http://127.0.0.1:8760: the value of the BoxNetServer setting.</summary>
        public string Url { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (port 0: a free one) and returns Url.</summary>
        public string Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            _listener = listener;
            // One thread per request: a client may upload while it still reads a download.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }   // stopped
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
            return Url;
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string[] url = context.Request.RawUrl.Split(new[] { '?' }, 2);
                var query = ParseQuery(url.Length > 1 ? url[1] : "");
                string[] path = url[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                string call = path.Length > 2 && path[0] == "api" && path[1] == "1.0" ? path[2] : null;
                if (call == "rest" && path.Length == 3)
                {
                    WriteXml(response, Rest(query));
                }
                else if (call == "upload" && path.Length == 5)
                {
                    WriteXml(response, Upload(path[3], path[4], ReadFileParts(context.Request)));
                }
                else if (call == "download" && path.Length == 5)
                {
                    byte[] content = Download(path[3], path[4]);
                    if (content == null)
                    {
                        response.StatusCode = 404;
                    }
                    else
                    {
                        response.ContentType = "application/octet-stream";
                        response.ContentLength64 = content.Length;
                        response.OutputStream.Write(content, 0, content.Length);
                    }
                }
                else if (call == "auth" && path.Length == 4)
                {
                    string login = Get(query, "login");
                    login = string.IsNullOrEmpty(login) ? _defaultLogin : login;
                    bool signedIn = SignIn(path[3], login);
                    response.StatusCode = signedIn ? 200 : 404;
                    WriteText(response, "text/html", signedIn
                        ? "<html><body>Signed in to the Box.net stand-in as " + WebUtility.HtmlEncode(login) + ". Go back to the program.</body></html>"
                        : "<html><body>Unknown ticket.</body></html>");
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        // The client puts the parameters in the query unescaped; the HTTP stack escapes what a URL can't hold.
        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                result[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            return result;
        }

        static string Get(Dictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value : null;
        }

        static void WriteText(HttpListenerResponse response, string contentType, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void WriteXml(HttpListenerResponse response, XElement xml)
        {
            WriteText(response, "text/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml.ToString(SaveOptions.DisableFormatting));
        }

        static XElement Response(string status, params object[] content)
        {
            return new XElement("response", new XElement("status", status), content);
        }

        #region state (called under _lock)

        static long Now()
        {
            return (long)(DateTime.UtcNow - EPOCH).TotalSeconds;
        }

        string NextId()
        {
            long id = (long)_state.Attribute("next_id");
            _state.SetAttributeValue("next_id", id + 1);
            return id.ToString();
        }

        void Save()
        {
            _state.Save(StatePath);
        }

        string ContentPath(string fileId)
        {
            return Path.Combine(_dir, "files", fileId);
        }

        XElement Account(string login)
        {
            return _state.Element("accounts").Elements("account").FirstOrDefault(a => (string)a.Attribute("login") == login);
        }

        XElement AccountOfToken(string token)
        {
            var t = _state.Element("tokens").Elements("token").FirstOrDefault(e => (string)e.Attribute("id") == token);
            return t == null ? null : Account((string)t.Attribute("login"));
        }

        XElement Folder(string id)
        {
            return _state.Element("folder").DescendantsAndSelf("folder").FirstOrDefault(f => (string)f.Attribute("id") == id);
        }

        XElement FileNode(string id)
        {
            return _state.Element("folder").Descendants("file").FirstOrDefault(f => (string)f.Attribute("id") == id);
        }

        static XElement Child(XElement folder, string container, string element, string nameAttribute, string name)
        {
            var list = folder.Element(container);
            return list == null ? null : list.Elements(element).FirstOrDefault(e => string.Equals((string)e.Attribute(nameAttribute), name, StringComparison.OrdinalIgnoreCase));
        }

        // A folder lists <folders> and <files> only when it has some.
        static void AddChild(XElement folder, string container, XElement child)
        {
            var list = folder.Element(container);
            if (list == null)
            {
                list = new XElement(container);
                folder.Add(list);
            }
            list.Add(child);
        }

        static void RemoveNode(XElement node)
        {
            var list = node.Parent;
            node.Remove();
            if (!list.HasElements)
            {
                list.Remove();
            }
        }

        /// <summary>
        /// Only login and user_id are given, while the Box.net answers to get_auth_token and
        /// get_account_info also carry the account's email, access id, space amount, space used and
        /// upload size limit.
        /// </summary>
        static XElement User(XElement account)
        {
            return new XElement("user",
                new XElement("login", (string)account.Attribute("login")),
                new XElement("user_id", (string)account.Attribute("user_id")));
        }

        static XElement FolderInfo(XElement folder)
        {
            return new XElement("folder",
                new XElement("folder_id", (string)folder.Attribute("id")),
                new XElement("folder_name", (string)folder.Attribute("name")),
                new XElement("user_id", (string)folder.Attribute("user_id")),
                new XElement("parent_folder_id", (string)folder.Parent.Parent.Attribute("id")),
                new XElement("shared", (string)folder.Attribute("shared")));
        }

        #endregion

        XElement Rest(Dictionary<string, string> query)
        {
            // The api_key parameter, which Box.net requires on every REST action, is never read
            // here, so a call with any key, or none, is answered as if its key were valid.
            string action = Get(query, "action");
            lock (_lock)
            {
                if (action == "get_ticket")
                {
                    string ticket = Guid.NewGuid().ToString("N");
                    _state.Element("tickets").Add(new XElement("ticket", new XAttribute("id", ticket)));
                    Save();
                    return Response("get_ticket_ok", new XElement("ticket", ticket));
                }
                if (action == "get_auth_token")
                {
                    string id = Get(query, "ticket");
                    var ticket = _state.Element("tickets").Elements("ticket").FirstOrDefault(t => (string)t.Attribute("id") == id);
                    if (ticket == null)
                    {
                        return Response("get_auth_token_error");
                    }
                    string login = (string)ticket.Attribute("login");
                    if (login == null)
                    {
                        return Response("not_logged_in");
                    }
                    string token = Guid.NewGuid().ToString("N");
                    ticket.Remove();
                    _state.Element("tokens").Add(new XElement("token", new XAttribute("id", token), new XAttribute("login", login)));
                    Save();
                    return Response("get_auth_token_ok", new XElement("auth_token", token), User(Account(login)));
                }

                var account = AccountOfToken(Get(query, "auth_token"));
                if (account == null)
                {
                    return Response("not_logged_in");
                }
                switch (action)
                {
                    case "get_account_info":
                        return Response("get_account_info_ok", User(account));
                    case "get_account_tree":
                        {
                            // Box.net's params[] options for get_account_tree, such as onelevel,
                            // nofiles and nozip, are ignored. The whole subtree under the folder
                            // always comes back as plain XML with every folder and file, where
                            // Box.net sends it zipped and base64-encoded unless nozip is given.
                            var folder = Folder(Get(query, "folder_id"));
                            return folder == null ? Response("e_folder_id") : Response("listing_ok", new XElement("tree", new XElement(folder)));
                        }
                    case "create_folder":
                        {
                            var parent = Folder(Get(query, "parent_id"));
                            string name = Get(query, "name");
                            if (parent == null)
                            {
                                return Response("e_no_parent_folder");
                            }
                            if (string.IsNullOrEmpty(name))
                            {
                                return Response("e_no_folder_name");
                            }
                            var existing = Child(parent, "folders", "folder", "name", name);
                            if (existing != null)
                            {
                                return Response("s_folder_exists", FolderInfo(existing));
                            }
                            var folder = new XElement("folder", new XAttribute("id", NextId()), new XAttribute("name", name),
                                new XAttribute("shared", Get(query, "share") == "1" ? "1" : "0"),
                                new XAttribute("user_id", (string)account.Attribute("user_id")));
                            AddChild(parent, "folders", folder);
                            Save();
                            return Response("create_ok", FolderInfo(folder));
                        }
                    case "delete":
                        {
                            string target = Get(query, "target");
                            string id = Get(query, "target_id");
                            var node = target == "file" ? FileNode(id) : target == "folder" && id != "0" ? Folder(id) : null;
                            if (node == null)
                            {
                                return Response("e_delete_node");
                            }
                            foreach (var file in node.DescendantsAndSelf("file"))
                            {
                                File.Delete(ContentPath((string)file.Attribute("id")));
                            }
                            RemoveNode(node);
                            Save();
                            return Response("s_delete_node");
                        }
                }
                // Any other action, such as logout, rename or move, gets wrong_input here, where
                // Box.net carries it out.
                return Response("wrong_input");
            }
        }

        /// <summary>A file of the same name in the folder is overwritten: it keeps its id and gets a new time.</summary>
        XElement Upload(string token, string folderId, List<KeyValuePair<string, byte[]>> files)
        {
            lock (_lock)
            {
                if (AccountOfToken(token) == null)
                {
                    return Response("not_logged_in");
                }
                var folder = Folder(folderId);
                if (folder == null)
                {
                    return Response("upload_some_files_failed");
                }
                var uploaded = new XElement("files");
                foreach (var kv in files)
                {
                    long now = Now();
                    var file = Child(folder, "files", "file", "file_name", kv.Key);
                    if (file == null)
                    {
                        file = new XElement("file", new XAttribute("id", NextId()), new XAttribute("file_name", kv.Key), new XAttribute("created", now));
                        AddChild(folder, "files", file);
                    }
                    file.SetAttributeValue("size", kv.Value.Length);
                    file.SetAttributeValue("updated", now);
                    File.WriteAllBytes(ContentPath((string)file.Attribute("id")), kv.Value);
                    uploaded.Add(new XElement("file", new XAttribute("file_name", (string)file.Attribute("file_name")),
                        new XAttribute("id", (string)file.Attribute("id")), new XAttribute("folder_id", folderId)));
                }
                Save();
                return Response("upload_ok", uploaded);
            }
        }

        byte[] Download(string token, string fileId)
        {
            lock (_lock)
            {
                return AccountOfToken(token) == null || FileNode(fileId) == null ? null : File.ReadAllBytes(ContentPath(fileId));
            }
        }

        bool SignIn(string ticketId, string login)
        {
            lock (_lock)
            {
                var ticket = _state.Element("tickets").Elements("ticket").FirstOrDefault(t => (string)t.Attribute("id") == ticketId);
                if (ticket == null)
                {
                    return false;
                }
                if (Account(login) == null)
                {
                    _state.Element("accounts").Add(new XElement("account", new XAttribute("login", login), new XAttribute("user_id", NextId())));
                }
                ticket.SetAttributeValue("login", login);
                Save();
                return true;
            }
        }

        /// <summary>
        /// The parts of a multipart/form-data body that carry a file name. The closing boundary may
        /// lack its trailing "--", as BoxNetHelper sends it.
        /// </summary>
        static List<KeyValuePair<string, byte[]>> ReadFileParts(HttpListenerRequest request)
        {
            var result = new List<KeyValuePair<string, byte[]>>();
            var m = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)");
            if (!m.Success)
            {
                return result;
            }
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string dashBoundary = "--" + m.Groups[1].Value;
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n" + dashBoundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            // The body starts with the first boundary; each next one follows a CRLF.
            int partStart = IndexOf(body, Encoding.ASCII.GetBytes(dashBoundary), 0) == 0 ? dashBoundary.Length : -1;
            while (partStart >= 0)
            {
                int next = IndexOf(body, boundary, partStart);
                if (next < 0)
                {
                    break;   // after the closing boundary
                }
                int contentStart = IndexOf(body, headerEnd, partStart);
                if (contentStart >= 0 && contentStart < next)
                {
                    string headers = Encoding.UTF8.GetString(body, partStart, contentStart - partStart);
                    var name = Regex.Match(headers, "filename=\"([^\"]*)\"");
                    if (name.Success)
                    {
                        contentStart += headerEnd.Length;
                        byte[] content = new byte[next - contentStart];
                        Buffer.BlockCopy(body, contentStart, content, 0, content.Length);
                        result.Add(new KeyValuePair<string, byte[]>(name.Groups[1].Value, content));
                    }
                }
                partStart = next + boundary.Length;
            }
            return result;
        }

        /// <summary>Index of pattern in data from start, or -1.</summary>
        static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
