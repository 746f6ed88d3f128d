/*
 * Hosts a WebView2 browser beside a local HTTP server on localhost:8080 that serves the webAssets
 * folder next to the executable. Startup is refused if that port already accepts connections;
 * otherwise WebView setup and the server are launched without waiting for either. When online,
 * setup saves a fixed list of remote assets into webAssets and shows the remote site; when offline
 * it shows the local copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace Mandalav3
{
    public partial class MainWindow : Window
    {
        private SimpleHttpServer? httpServer;
        private string directoryToLoad { get; set; }

        public MainWindow()
        {
            directoryToLoad = "webAssets";
            InitializeComponent();

            // The probe has to run before StartHttpServer, since afterwards it would find this
            // app's own listener.
            if (!IsLocalhostRunning("localhost", 8080))
            {
                InitializeWebView();
                StartHttpServer();
            }
            else
            {
                throw new Exception("Your localhost:8080 port is already being used. Please try closing other applications that may be using this port.");
            }
        }

        /// <summary>
        /// Async void: the constructor carries on at the first await, so failures here surface only
        /// through the message box below.
        /// </summary>
        private async void InitializeWebView()
        {
            try
            {
                // A new GUID folder under the temp directory gives each launch its own WebView2
                // user data folder.
                string appFolder = Path.Combine(Path.GetTempPath(), Environment.UserName ?? "", Guid.NewGuid().ToString());

                var options = new CoreWebView2EnvironmentOptions()
                {
                    AdditionalBrowserArguments = "--allow-file-access-from-files"
                };

                var env = await CoreWebView2Environment.CreateAsync(userDataFolder: appFolder, options: options);

                await webView.EnsureCoreWebView2Async(env);

                // Navigate only once the Internet connection is verified and assets are downloaded
                if (await IsOnlineAsync())
                {
                    await DownloadAssetsAsync(directoryToLoad);
                    // Navigation to the remote site happens even when the download reported an
                    // error, because DownloadAssetsAsync catches its own exceptions.
                    webView.Source = new Uri("https://assets.example/mandalav3/utility/");
                }
                else
                {
                    // Offline, the page comes from whatever the local server finds in webAssets,
                    // which may include files saved by an earlier online run.
                    webView.Source = new Uri("http://localhost:8080/index.html");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error initializing WebView2: " + ex.Message);
            }
        }

        private async void StartHttpServer()
        {
            string serverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryToLoad);
            httpServer = new SimpleHttpServer("http://localhost:8080/", serverPath);
            // The await yields at the server's first pending accept, so the constructor returns
            // while the server keeps listening.
            await httpServer.StartAsync();
            webView.Source = new Uri("http://localhost:8080/index.html");
        }

        private async Task<bool> IsOnlineAsync()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                bool isConnected = await InternetConnectionChecker.CheckInternetConnectionAsync();
                if (isConnected)
                {
                    Console.WriteLine("Internet connection is available.");
                }
                else
                {
                    Console.WriteLine("No internet connection.");
                }
                return isConnected;
            }
            return false;
        }

        private static bool IsLocalhostRunning(string hostname, int port)
        {
            try
            {
                // The TcpClient constructor connects immediately; a completed connection means
                // some process is listening, and a refused one throws SocketException.
                using var tcpConnection = new TcpClient(hostname, port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private async Task DownloadAssetsAsync(string baseDirectory)
        {
            string baseUrl = "https://assets.example/mandalav3/utility/";
            string localPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, baseDirectory);
            using (var client = new HttpClient())
            {
                try
                {
                    // Paths are relative to baseUrl; an exception on any file stops the loop and
                    // leaves files already written in place.
                    var filesToDownload = new List<string> { "index.html", "styles.css", "index.js", "js/VolumeMeter.js", "bootstrap-5.1.3-dist/css/bootstrap.min.css", "bootstrap-5.1.3-dist/css/bootstrap-utilities.min.css", "fontawesome-free-6.4.2-web/css/all.css", "js/jquery-3.3.1.min.js", "bootstrap-5.1.3-dist/js/bootstrap.bundle.min.js", "images/surface-zones.svg", "images/PaginationControls-up.svg", "images/PaginationControls-down.svg", "images/rim-zones.svg", "fontawesome-free-6.4.2-web/webfonts/fa-regular-400.woff2", "fontawesome-free-6.4.2-web/webfonts/fa-solid-900.woff2", "fontawesome-free-6.4.2-web/webfonts/fa-regular-400.ttf", "fontawesome-free-6.4.2-web/webfonts/fa-solid-900.ttf" };

                    foreach (var file in filesToDownload)
                    {
                        string fileUrl = baseUrl + file;
                        byte[] content = await client.GetByteArrayAsync(fileUrl);

                        string savePath = "";
                        
                        // index.html goes to the folder root so the server answers /index.html;
                        // other files keep their remote path, e.g. js/VolumeMeter.js lands in
                        // webAssets/mandalav3/utility/js/VolumeMeter.js.
                        if (file != "index.html")
                        {
                            savePath = Path.Combine(localPath, "mandalav3", "utility", file);
                        }
                        else
                        {
                             savePath = Path.Combine(localPath, file);
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(savePath) ?? String.Empty);
                        await File.WriteAllBytesAsync(savePath, content);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error downloading assets: " + ex.Message);
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the listener makes its pending accept throw, which ends the StartAsync
            // loop.
            httpServer.Stop();
            base.OnClosed(e);
        }
    }
}
