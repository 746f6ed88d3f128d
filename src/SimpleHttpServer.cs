/*
 * Serves static files from a base folder through HttpListener, answering each request with the
 * file's bytes or a 404. StartAsync runs the accept loop until the listener fails or is stopped,
 * and that failure ends the loop without any error reaching the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

public class SimpleHttpServer
{
    private HttpListener _listener;
    private string _basePath;

    public SimpleHttpServer(string uriPrefix, string basePath)
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add(uriPrefix);
        _basePath = basePath;
    }

    public async Task StartAsync()
    {
        _listener.Start();
        try
        {
            while (true)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                try
                {
                    // Requests are handled inline, so the next one waits until this one is
                    // written; a failure here aborts only this connection.
                    ProcessRequest(context);
                }
                catch
                {
                    context.Response.Abort();
                }
            }
        }
        catch
        {
        }
    }

    private void ProcessRequest(HttpListenerContext context)
    {
        // The path is resolved with .. segments applied, then it must start with the base folder
        // plus a separator: /../x.txt resolves outside and gets 404, as does / itself.
        string filePath = Path.GetFullPath(Path.Combine(_basePath, context.Request.Url.LocalPath.TrimStart('/')));
        if (filePath.StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(_basePath)) + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(filePath))
        {
            byte[] buffer = File.ReadAllBytes(filePath);
            context.Response.ContentType = GetContentType(filePath);
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
        }
        else
        {
            context.Response.StatusCode = 404;
        }
        context.Response.OutputStream.Close();
    }

    private string GetContentType(string filename)
    {
        // Lowercased so .CSS matches; the .woff2 and .ttf fonts fall through to
        // application/octet-stream.
        string ext = Path.GetExtension(filename).ToLower();
        switch (ext)
        {
            case ".html":
            case ".htm":
                return "text/html";
            case ".css":
                return "text/css";
            case ".js":
                return "application/javascript";
            case ".svg":
                return "image/svg+xml";
            default:
                return "application/octet-stream";
        }
    }

    public void Stop()
    {
        _listener.Stop();
    }
}
