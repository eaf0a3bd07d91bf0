// Stand-in for the GitHub REST interface, which can't be reached here: a working replacement of the calls
// the plug-in manager makes, over a folder laid out as <folder>/<repository id>/<ref>/<path>.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace GitHubServer
{
    /// <summary>
    /// Serves on 127.0.0.1, below /api/v3/ as an enterprise server does:
    /// GET repositories/{id}/contents/{path}[?ref=..] lists a folder or returns a file with its content in
    /// Base64 (without ref, the repository's first ref in ordinal order), and GET /raw/{id}/{ref}/{path}
    /// downloads a file. Every API answer carries the rate limit headers; past the limit within an hour the
    /// API answers 403.
    /// </summary>
    public sealed class RepositoryServer : IDisposable
    {
        private const string ApiPrefix = "/api/v3/repositories/";
        private const string RawPrefix = "/raw/";
        private readonly string _folder;
        private readonly int _rateLimit;
        private readonly HttpListener _listener = new();
        private int _used;
        private DateTimeOffset _reset;

        public RepositoryServer(string folder, int rateLimit = 5000)
        {
            _folder = Path.GetFullPath(folder);
            _rateLimit = rateLimit;
        }

        /// <summary>
        /// Starts serving on the port, or on a free one for 0, and returns the server's address.
        /// </summary>
        public Uri Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(BaseAddress.ToString());
            _listener.Start();
            _ = Task.Run(Serve);
            return BaseAddress;
        }

        public Uri BaseAddress { get; private set; }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath);
            if (path.StartsWith(RawPrefix))
            {
                var file = Path.Combine(_folder, path[RawPrefix.Length..]);
                if (File.Exists(file))
                    Write(context.Response, 200, File.ReadAllBytes(file), "application/octet-stream");
                else
                    Write(context.Response, 404, "Not Found");
                return;
            }
            if (!path.StartsWith(ApiPrefix))
            {
                Write(context.Response, 404, "Not Found");
                return;
            }
            if (!CountRequest(context.Response))
            {
                Write(context.Response, 403, "API rate limit exceeded");
                return;
            }
            // {id}/contents/{path}
            var parts = path[ApiPrefix.Length..].Split('/', 3);
            var repository = Path.Combine(_folder, parts[0]);
            if (parts.Length < 2 || parts[1] != "contents" || !Directory.Exists(repository))
            {
                Write(context.Response, 404, "Not Found");
                return;
            }
            var reference = context.Request.QueryString["ref"]
                ?? Directory.GetDirectories(repository).Select(Path.GetFileName).Order(StringComparer.Ordinal).FirstOrDefault();
            var contentPath = parts.Length > 2 ? parts[2].Trim('/') : "";
            var target = Path.Combine(repository, reference ?? "", contentPath);
            object answer;
            if (Directory.Exists(target))
                answer = Directory.EnumerateFileSystemEntries(target).Order(StringComparer.Ordinal)
                    .Select(entry => Item(parts[0], reference, Path.Combine(contentPath, Path.GetFileName(entry)).Replace('\\', '/'), entry, false))
                    .ToList();
            else if (File.Exists(target))
                answer = Item(parts[0], reference, contentPath, target, true);
            else
            {
                Write(context.Response, 404, "Not Found");
                return;
            }
            Write(context.Response, 200, JsonSerializer.Serialize(answer), "application/json; charset=utf-8");
        }

        /// <summary>
        /// Counts a call against the hourly limit and tells the client its state.
        /// </summary>
        private bool CountRequest(HttpListenerResponse response)
        {
            lock (_listener)
            {
                if (DateTimeOffset.UtcNow >= _reset)
                {
                    _reset = DateTimeOffset.UtcNow.AddHours(1);
                    _used = 0;
                }
                var allowed = _used < _rateLimit;
                if (allowed) _used++;
                response.Headers["X-RateLimit-Limit"] = _rateLimit.ToString();
                response.Headers["X-RateLimit-Remaining"] = (_rateLimit - _used).ToString();
                response.Headers["X-RateLimit-Reset"] = _reset.ToUnixTimeSeconds().ToString();
                return allowed;
            }
        }

        private Dictionary<string, object> Item(string repository, string reference, string path, string entry, bool withContent)
        {
            var isFile = File.Exists(entry);
            var bytes = isFile ? File.ReadAllBytes(entry) : [];
            // Items here carry only type, name, path and download_url, plus encoding and content
            // for a requested file; GitHub's content objects also carry fields such as sha, size
            // and url, which this stub never sends.
            var item = new Dictionary<string, object>
            {
                ["type"] = isFile ? "file" : "dir",
                ["name"] = Path.GetFileName(entry),
                ["path"] = path,
                ["download_url"] = isFile ? $"{BaseAddress}raw/{repository}/{reference}/{path}" : null
            };
            if (withContent)
            {
                item["encoding"] = "base64";
                item["content"] = Convert.ToBase64String(bytes);
            }
            return item;
        }

        private static void Write(HttpListenerResponse response, int status, string message) =>
            Write(response, status, JsonSerializer.Serialize(new { message }), "application/json; charset=utf-8");

        private static void Write(HttpListenerResponse response, int status, string text, string type) =>
            Write(response, status, Encoding.UTF8.GetBytes(text), type);

        private static void Write(HttpListenerResponse response, int status, byte[] body, string type)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
        }
    }
}
