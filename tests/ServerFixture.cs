using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Comic.Tests
{
    /// <summary>
    /// Runs stubs/Server (the app's API server and the novel site stand-in) as a child process on a free
    /// 127.0.0.1 port, and points this process's WUXIAWORLDCO_URL, WUXIAWORLDCO_MOBILE_URL and
    /// COMIC_API_URL at it. Comic.Modols reads those settings once per process, on first use.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly string _dataFile;

        /// <summary>The address of the API (POST {BaseUrl}/api/...) and of the site stand-in.</summary>
        public string BaseUrl { get; }

        public ServerFixture() : this(null) { }

        /// <param name="data">The data file's JSON, shaped as stubs/Server/novels.json; null: the shipped file.</param>
        protected ServerFixture(string data)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(BaseUrl);
            start.Environment.Remove("COMIC_DATA");
            if (data != null)
            {
                _dataFile = Path.GetTempFileName();
                File.WriteAllText(_dataFile, data);
                start.Environment["COMIC_DATA"] = _dataFile;
            }
            foreach (var name in new[] { "WUXIAWORLDCO_URL", "WUXIAWORLDCO_MOBILE_URL", "COMIC_API_URL" })
            {
                start.Environment[name] = BaseUrl;
                Environment.SetEnvironmentVariable(name, BaseUrl);
            }
            _server = Process.Start(start);
            _server.OutputDataReceived += delegate { };
            _server.ErrorDataReceived += delegate { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();

            using var http = new HttpClient();
            for (var until = DateTime.Now.AddSeconds(60); DateTime.Now < until && !_server.HasExited; Thread.Sleep(200))
            {
                try
                {
                    if (http.GetAsync(BaseUrl + "/").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
            }
            Dispose();
            throw new InvalidOperationException("The server did not answer at " + BaseUrl);
        }

        public void Dispose()
        {
            if (!_server.HasExited) _server.Kill(true);
            _server.WaitForExit();
            if (_dataFile != null) File.Delete(_dataFile);
        }
    }
}
