/*
 * Provides HTTP helpers that each spawn a persistent GameObject with a component that performs one
 * request and reports through a delegate. Get and Post go through Unity's WWW in WWWGet. Info and
 * Download write raw HTTP/1.1 over a TCP socket: Info sends HEAD and returns the parsed headers,
 * while Download sends GET with a Range header, streams the body into "<path>.download" from
 * Update and renames it to the final path on success. WebFile.HttpProcessHeader turns the raw
 * header text into a dictionary with lowercased keys plus "responsecode", which both socket
 * components read.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Playground.Transport {
    public static class PGHttp {
        public static void Download(string host, int port, string uri, string dest, ReqFileInfoDel del,
            ReqFloatDel progDel = null) {
            // DontDestroyOnLoad keeps the object across scene loads until the component destroys
            // itself.
            GameObject go = new GameObject();
            GameObject.DontDestroyOnLoad(go);
            go.name = "Playground WebFile";
            WebFileDownload f = go.AddComponent<WebFileDownload>();
            // The scheme is stripped because the raw socket connects by host name; Timeout is in
            // milliseconds.
            f.Host = StripHost(host);
            // The request line needs a leading slash, so "files/a.bin" becomes "/files/a.bin".
            if (uri.StartsWith("/")) {
                f.URI = uri;
            }
            else {
                f.URI = "/" + uri;
            }
            f.Port = port;
            f.Timeout = 5000;
            // The destination is made absolute too, so "cache/a.bin" is written under the working
            // directory.
            if (dest.StartsWith("/")) {
                f.Path = dest;
            }
            else {
                f.Path = Path.GetFullPath(dest);
            }
            f.InfoDel = del;
            f.ProgressDel = progDel;
        }

        /// <summary>
        /// pkgName appears only in the GameObject's name.
        /// </summary>
        public static void Info(string host, int port, string uri, string pkgName, ReqFileInfoDel del) {
            GameObject go = new GameObject();
            GameObject.DontDestroyOnLoad(go);
            go.name = "Playground WebFile - " + pkgName;
            WebFileInfo f = go.AddComponent<WebFileInfo>();
            f.Host = StripHost(host);
            if (uri.StartsWith("/")) {
                f.URI = uri;
            }
            else {
                f.URI = "/" + uri;
            }
            f.Port = port;
            f.Timeout = 5000;
            f.InfoDel = del;
        }

        public static void Get(string host, int port, string uri, ReqByteDel del) {
            string url = StripHost(host) + ":" + port + uri;

            GameObject go = new GameObject();
            GameObject.DontDestroyOnLoad(go);
            go.name = "Playground WWWGet";
            WWWGet f = go.AddComponent<WWWGet>();
            f.URL = url;
            f.Del = del;
        }

        public static void Post(string host, int port, string uri, byte[] data, ReqByteDel del) {
            // Unlike Get, the host keeps any scheme it was given.
            string url = host + ":" + port + uri;

            GameObject go = new GameObject();
            GameObject.DontDestroyOnLoad(go);
            go.name = "Playground WWWGet";
            WWWGet f = go.AddComponent<WWWGet>();
            f.URL = url;
            f.Del = del;
            // Non-null data turns the request into a POST with a JSON content type.
            f.data = data;
        }

        private static string StripHost(string host) {
            if (host.StartsWith("http://")) {
                host = host.Remove(0, 7);
            }
            else if (host.StartsWith("https://")) {
                host = host.Remove(0, 8);
            }
            return host;
        }

        private class WWWGet : MonoBehaviour {
            public string URL { get; set; }
            public string path { get; set; }
            public ReqByteDel Del { get; set; }
            public ReqDel CleanDel { get; set; }
            public byte[] data { get; set; }

            /// <summary>
            /// Unity runs this Start as a coroutine, and yielding the WWW resumes it when the
            /// request finishes. Success passes the body with NONE; on failure the STATUS header
            /// decides, so "HTTP/1.1 404 Not Found" gives NET_CONN_FAILED, a 503 gives
            /// NET_FILE_INVALID, and a missing header or other code gives NET_GENERIC. The object
            /// is destroyed in every case, including when Del is null.
            /// </summary>
            IEnumerator Start() {
                WWW www;
                if (data != null) {
                    Dictionary<string, string> postHeader = new Dictionary<string, string>();
                    postHeader.Add("Content-Type", "application/json");
                    www = new WWW(URL, data, postHeader);
                }
                else {
                    www = new WWW(URL);
                }
                yield return www;
                string err = www.error;
                if (Del != null) {
                    if (err == null) {
                        Del(www.bytes, Error.NONE);
                    }
                    else {
                        if (err != null) {
                            Debug.LogWarning("[Playground] Unity WWW Get request failed: " + www.error + "\nAccessing " + URL);
                        }
                        if (!www.responseHeaders.ContainsKey("STATUS")) {
                            Del(null, Error.NET_GENERIC);
                        }
                        else {
                            int errCode = parseResponseCode(www.responseHeaders["STATUS"]);
                            if (400 <= errCode && errCode < 500) {
                                Del(null, Error.NET_CONN_FAILED);
                            }
                            else if (errCode >= 500) {
                                Del(null, Error.NET_FILE_INVALID);
                            }
                            else {
                                Del(null, Error.NET_GENERIC);
                            }
                        }
                    }
                }
                gameObject.SetActive(false);
                Destroy(gameObject);
            }

            /// <summary>
            /// Takes the second space-separated word of the status line; a line of fewer than three
            /// words or a non-numeric code logs an error and returns 0, which the caller maps to
            /// NET_GENERIC.
            /// </summary>
            private static int parseResponseCode(string statusLine) {
                int result = 0;
                var words = statusLine.Split(' ');
                if (words.Length < 3) {
                    Debug.LogError("invalid response status: " + statusLine);
                }
                else if (!int.TryParse(words[1], out result)) {
                    Debug.LogError("invalid response code: " + words[1]);
                }
                return result;
            }
        }

        public class WebFile : MonoBehaviour {
            public string Host { get; set; }
            public string URI { get; set; }
            public Dictionary<string, string> Header { get; set; }
            public int Port { get; set; }
            public float Progress { get; protected set; }
            public ReqFileInfoDel InfoDel { get; set; }
            public ReqFloatDel ProgressDel { get; set; }
            /// <summary>
            /// Used as the socket ReceiveTimeout and, in WebFileDownload, as the idle limit, both
            /// in milliseconds.
            /// </summary>
            public long Timeout { get; set; }

            /// <summary>
            /// The first line is split on whitespace and its second token becomes "responsecode".
            /// Every other line must split into exactly two parts on ':', so a header whose value
            /// itself contains a colon is left out. Keys are lowercased, a later duplicate
            /// overwrites an earlier one, and any exception yields null.
            /// </summary>
            protected static Dictionary<string, string> HttpProcessHeader(string response) {
                try {
                    Dictionary<string, string> result = new Dictionary<string, string>();
                    string[] d = response.Split('\n');
                    int header_lines_count = d.Length;
                    string[] q = d[0].Split(new char[0]);
                    if (q.Length >= 2) {
                        result["responsecode"] = q[1];
                    }
                    for (int i = 1; i < header_lines_count; i++) {
                        string l = d[i];
                        string[] m = l.Split(new[] { ':' });
                        if (m.Length == 2) {
                            string c = m[0].Trim();
                            string v = m[1].Trim();
                            // Strip quotes from ETag response
                            if (c == "ETag") {
                                v = v.Replace("\"", string.Empty);
                            }
                            result[c.ToLower()] = v;
                        }
                    }
                    return result;
                }
                catch {
                    return null;
                }
            }
        }

        public class WebFileInfo : WebFile {
            private NetworkStream _networkStream;
            Socket _client;
            public WebFileInfo() {

            }

            /// <summary>
            /// Runs synchronously in the component's first frame, so Connect and the reads block
            /// that frame, bounded by ReceiveTimeout.
            /// </summary>
            public void Start() {
                try {
                    string req =
                        "HEAD " + URI.Replace(" ", "%20") + " HTTP/1.1\r\n" +
                        "Host: " + Host + "\r\n" +
                        "User-Agent: undefined\r\n" +
                        "Connection: close\r\n" +
                        "\r\n";

                    _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    _client.Connect(Host, Port);
                    _client.ReceiveTimeout = (int)Timeout;
                    _networkStream = new NetworkStream(_client);
                    byte[] outStream = System.Text.Encoding.Default.GetBytes(req);
                    _networkStream.Write(outStream, 0, outStream.Length);
                    BinaryReader reader = new BinaryReader(_networkStream, System.Text.Encoding.Default);
                    string all = string.Empty;
                    string line;
                    do {
                        line = string.Empty;

                        // Reads chars up to '\r' and discards the following char, assumed to be
                        // '\n'. An empty line ends the headers, so "HTTP/1.1 200 OK\r\nA:
                        // 1\r\n\r\n" becomes "HTTP/1.1 200 OK\nA: 1\n\n".
                        while (true) {
                            char chr = reader.ReadChar();
                            if (chr == '\r') {
                                break;
                            }
                            else {
                                line += chr;
                            }
                        }
                        reader.ReadChar();
                        all = all + line + "\n";
                    }
                    while (line.Length > 0);
                    Header = HttpProcessHeader(all);
                    ReqFileInfoDel thisReqFileInfoDel = InfoDel;
                    // Clearing InfoDel before dispatch means the catch below cannot report a
                    // second time once a result has been delivered.
                    InfoDel = null;
                    // A 200 passes the headers with NONE; any other code reports
                    // NET_FILE_INFO_FAILED with null headers.
                    switch (Header["responsecode"]) {
                        case "200":
                            if (thisReqFileInfoDel != null) {
                                Header = HttpProcessHeader(all);
                                thisReqFileInfoDel(Header, Error.NONE);

                            }
                            gameObject.SetActive(false);
                            Destroy(gameObject);
                            break;
                        default:
                            if (thisReqFileInfoDel != null) {
                                thisReqFileInfoDel(null, Error.NET_FILE_INFO_FAILED);
                            }
                            break;
                    }
                }
                catch (System.Exception ex) {
                    Debug.Log("[Playground] Exception downloading file: " + ex.Message + "\n" + ex.StackTrace);
                    if (InfoDel != null) {
                        InfoDel(null, Error.NET_GENERIC);
                    }
                }
            }
        }

        public class WebFileDownload : WebFile {
            private NetworkStream _networkStream;
            private FileStream _fileStream;
            Socket _client;

            /// <summary>
            /// Total bytes expected on disk, including any part kept from an earlier attempt.
            /// </summary>
            private long _contentLength;
            /// <summary>
            /// Bytes already on disk, counting a resumed partial file.
            /// </summary>
            private long _n;
            private string _path;
            /// <summary>
            /// Milliseconds at the last received chunk; Update measures the idle timeout from it.
            /// </summary>
            private long _startTime;

            public WebFileDownload() {

            }


            /// <summary>
            /// Path is the final file; data is written to Path + ".download" until End renames it.
            /// </summary>
            public string Path {
                get { return finalPath(); }
                set { _path = value; }
            }

            private void Start() {
                try {
                    // Dividing Ticks, which are 100 ns units, by 10000 gives milliseconds.
                    _startTime = System.DateTime.Now.Ticks / 10000;
                    _n = 0;
                    if (!Directory.Exists(System.IO.Path.GetDirectoryName(downloadPath()))) {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(downloadPath()));
                    }
                    // A partial file from an earlier attempt sets the Range start, so 400 bytes on
                    // disk asks for "bytes=400-" and a fresh download asks for "bytes=0-".
                    if (File.Exists(downloadPath())) {
                        System.IO.FileInfo f = new System.IO.FileInfo(downloadPath());
                        _n = f.Length;
                    }
                    string req =
                        "GET " + URI.Replace(" ", "%20") + " HTTP/1.1\r\n" +
                        "Host: " + Host + "\r\n" +
                        "User-Agent: undefined\r\n" +
                        "Connection: close\r\n" +
                        "Range: bytes=" + _n + "-\r\n" +

                        "\r\n";
                    _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    _client.Connect(Host, Port);
                    _client.ReceiveTimeout = (int)Timeout;
                    _networkStream = new NetworkStream(_client);
                    byte[] outStream = System.Text.Encoding.Default.GetBytes(req);
                    _networkStream.Write(outStream, 0, outStream.Length);
                    BinaryReader reader = new BinaryReader(_networkStream, System.Text.Encoding.Default);
                    string all = string.Empty;
                    string line;
                    do {
                        line = string.Empty;

                        // Reads the header lines the same way WebFileInfo does, stopping at the
                        // first empty line.
                        while (true) {
                            char chr = reader.ReadChar();
                            if (chr == '\r') {
                                break;
                            }
                            else {
                                line += chr;
                            }
                        }
                        reader.ReadChar();
                        all = all + line + "\n";
                    }
                    while (line.Length > 0);
                    Header = HttpProcessHeader(all);
                    switch (Header["responsecode"]) {
                        // A 200 means the server sent the whole file instead of the range, so the
                        // count restarts at zero and the partial file is replaced.
                        case "200":
                            _n = 0;
                            // A missing or non-numeric Content-Length throws here and ends the
                            // download through the catch with NET_GENERIC.
                            _contentLength = uint.Parse(Header["content-length"]);
                            if (File.Exists(downloadPath())) {
                                File.Delete(downloadPath());
                            }
                            _fileStream = new FileStream(downloadPath(), FileMode.Create, FileAccess.Write);
                            break;
                        case "206":
                            // For 206 the content length covers only the remaining bytes while _n
                            // already counts the partial file, so the kept length is added; e.g. 400
                            // kept plus 600 remaining ends once 1000 bytes are on disk.
                            _contentLength = _n + uint.Parse(Header["content-length"]);
                            _fileStream = new FileStream(downloadPath(), FileMode.Append, FileAccess.Write);
                            break;
                        default:
                            Debug.Log("[Playground] Invalid Rspcode = " + Header["responsecode"] + " for uri " + URI);
                            // Any other status ends with NET_DOWNLOAD_REJECTED and leaves the
                            // partial file for a later resume.
                            End(Error.NET_DOWNLOAD_REJECTED);
                            break;
                    }
                    Progress = ((float)_n) / _contentLength;
                }
                catch (System.Exception ex) {
                    Debug.Log("[Playground] Exception downloading file: " + ex.Message + "\n" + ex.StackTrace);
                    End(Error.NET_GENERIC);
                }
            }
            /// <summary>
            /// Closes the file and the socket before touching the files. On success the existing
            /// final file is deleted first because File.Move does not overwrite, then the .download
            /// file is moved into place; on failure the partial file stays for a later resume.
            /// Destroy takes effect at the end of the frame, so InfoDel still runs here.
            /// </summary>
            private void End(Error err) {
                if (_fileStream != null) {
                    _fileStream.Flush();
                    _fileStream.Close();
                    _fileStream = null;
                }
                if (_client != null) {
                    _client.Close();
                    _client = null;
                }
                if (err == Error.NONE) {
                    string finalpath = finalPath();
                    if (System.IO.File.Exists(finalpath)) {
                        System.IO.File.Delete(finalpath);
                    }
                    System.IO.File.Move(downloadPath(), finalpath);
                }
                else {
                    Debug.Log("[Playground] Error (" + err + ") saving file to: " + finalPath());
                }
                this.gameObject.SetActive(false);
                Destroy(this.gameObject);
                if (InfoDel != null) {
                    InfoDel(Header, err);
                }
            }
            private string finalPath() {
                return _path;
            }
            private string downloadPath() {
                return _path + ".download";
            }
            /// <summary>
            /// Each frame reads at most one 64 KiB chunk when data is waiting, and finishes once _n
            /// reaches _contentLength. It fails with NET_DOWNLOAD_TIMEOUT when no data has arrived
            /// for Timeout ms; with a 5000 ms Timeout and the last chunk at 1000 ms, the first
            /// frame after 6000 ms ends it.
            /// </summary>
            private void Update() {
                try {
                    long n = System.DateTime.Now.Ticks / 10000;
                    if (_n < _contentLength && _networkStream.DataAvailable) {
                        _startTime = n;
                        byte[] buff = new byte[65536];
                        int count = _networkStream.Read(buff, 0, buff.Length);
                        _n += count;
                        _fileStream.Write(buff, 0, count);
                        Progress = ((float)_n) / _contentLength;
                        // Clamped because the server may send more bytes than _contentLength
                        // predicted.
                        if (Progress > 1.0f) {
                            Progress = 1.0f;
                        }
                        if (ProgressDel != null) {
                            ProgressDel(Progress, Error.NONE);
                        }
                    }
                    else if (_n >= _contentLength) {
                        End(Error.NONE);
                    }
                    else if (_startTime + Timeout < n) {
                        End(Error.NET_DOWNLOAD_TIMEOUT);
                    }
                }
                catch {
                    // Any read or write exception ends the download with NET_GENERIC.
                    End(Error.NET_GENERIC);
                }
            }
        }
    }
}
