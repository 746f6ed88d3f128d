/*
 * Writes a few asset files into a temporary folder, serves that folder with SimpleHttpServer on a
 * free loopback port, and checks each file's status, media type and bytes. It then checks that an
 * unknown path gets 404 and that a locked file does not stop later requests. Finally it stops the
 * server and requires the StartAsync task to end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

public class SimpleHttpServerTests
{
    [Fact]
    public async Task ServesTheCachedAssetsUntilStopped()
    {
        // Laid out as MainWindow.DownloadAssetsAsync writes webAssets.
        string webAssets = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Each path is relative to webAssets; the font is expected as application/octet-stream.
        var files = new (string Path, string ContentType)[]
        {
            ("index.html", "text/html"),
            ("mandalav3/utility/styles.css", "text/css"),
            ("mandalav3/utility/js/VolumeMeter.js", "application/javascript"),
            ("mandalav3/utility/images/rim-zones.svg", "image/svg+xml"),
            ("mandalav3/utility/fontawesome-free-6.4.2-web/webfonts/fa-solid-900.woff2", "application/octet-stream"),
        };
        foreach (var file in files)
        {
            string savePath = Path.Combine(webAssets, file.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(savePath)!);
            File.WriteAllText(savePath, "content of " + file.Path);
        }

        // Port 0 makes the OS pick an unused port, which is read back and released for the server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string prefix = $"http://localhost:{port}/";

        var server = new SimpleHttpServer(prefix, webAssets);
        // StartAsync is not awaited, so serving continues while requests run; its task is checked
        // after Stop.
        Task serving = server.StartAsync();
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            foreach (var file in files)
            {
                using var response = await client.GetAsync(prefix + file.Path);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(file.ContentType, response.Content.Headers.ContentType?.MediaType);
                Assert.Equal(File.ReadAllBytes(Path.Combine(webAssets, file.Path)), await response.Content.ReadAsByteArrayAsync());
            }

            using var missing = await client.GetAsync(prefix + "mandalav3/utility/missing.js");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);

            // A file that can't be read (here, locked) ends only its own request: the server goes on serving.
            using (new FileStream(Path.Combine(webAssets, files[1].Path), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Whatever this request does is swallowed; only the next request's success is
                // asserted.
                await Record.ExceptionAsync(() => client.GetAsync(prefix + files[1].Path));
            }
            using var afterFailure = await client.GetAsync(prefix + files[0].Path);
            Assert.Equal(File.ReadAllBytes(Path.Combine(webAssets, files[0].Path)), await afterFailure.Content.ReadAsByteArrayAsync());
        }
        finally
        {
            server.Stop();
            Directory.Delete(webAssets, true);
        }

        // If serving has not finished within ten seconds, WhenAny returns the delay task and this
        // fails.
        Assert.Same(serving, await Task.WhenAny(serving, Task.Delay(TimeSpan.FromSeconds(10))));
    }
}
