using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// A small static file server on 127.0.0.1 (HttpListener) for tests: files are added by path
/// under BaseUrl, "Range: bytes=N-" is honoured, and a delay per chunk makes a download slow
/// enough to act on while it runs. Requests are recorded. Dispose stops it.
/// </summary>
internal sealed class LocalFileServer : IDisposable
{
    public readonly string BaseUrl;

    /// <summary>Each request as "path" or "path range-header".</summary>
    public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

    /// <summary>Pause after each chunk written, in milliseconds (0: no pause).</summary>
    public int ChunkDelayMs;

    public int ChunkSize = 16 * 1024;

    private readonly HttpListener listener = new HttpListener();

    private readonly ConcurrentDictionary<string, byte[]> files = new ConcurrentDictionary<string, byte[]>();

    private readonly Thread thread;

    public LocalFileServer()
    {
        // The free port is probed, then released before the listener binds it: another may take it between.
        for (var attempt = 1; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.BaseUrl = "http://127.0.0.1:" + port + "/";
            this.listener.Prefixes.Add(this.BaseUrl);
            try
            {
                this.listener.Start();
                break;
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                this.listener.Prefixes.Clear();
            }
        }

        this.thread = new Thread(this.Run) { IsBackground = true };
        this.thread.Start();
    }

    /// <summary>Serves content at BaseUrl + path (path without a leading slash).</summary>
    public string Add(string path, byte[] content)
    {
        this.files[path] = content;
        return this.BaseUrl + path;
    }

    public void Dispose()
    {
        try
        {
            this.listener.Stop();
            this.listener.Close();
        }
        catch (ObjectDisposedException)
        {
        }

        this.thread.Join(2000);
    }

    private void Run()
    {
        while (this.listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ => this.Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            var range = context.Request.Headers["Range"];
            this.Requests.Enqueue(range == null ? path : path + " " + range);

            byte[] content;
            if (!this.files.TryGetValue(path, out content))
            {
                response.StatusCode = 404;
                return;
            }

            long start = 0;
            if (range != null && range.StartsWith("bytes="))
            {
                start = long.Parse(range.Substring(6).Split('-')[0]);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + start + "-" + (content.Length - 1) + "/" + content.Length);
            }

            response.ContentLength64 = content.Length - start;
            var output = response.OutputStream;
            for (var offset = start; offset < content.Length; offset += this.ChunkSize)
            {
                output.Write(content, (int)offset, (int)Math.Min(this.ChunkSize, content.Length - offset));
                output.Flush();
                if (this.ChunkDelayMs > 0)
                {
                    Thread.Sleep(this.ChunkDelayMs);
                }
            }
        }
        catch (Exception)
        {
            // The client went away (a paused or cancelled download): nothing more to send.
        }
        finally
        {
            try
            {
                response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
