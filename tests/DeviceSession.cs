using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Comic.Tests
{
    /// <summary>The API server and site stand-in that the device tests share.</summary>
    public static class Shared
    {
        public static readonly ServerFixture Server = Start();

        private static ServerFixture Start()
        {
            var server = new ServerFixture();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Dispose();
            return server;
        }
    }

    /// <summary>
    /// The app on the device stand-in (stubs/Device), used as a user does: it reads the printed screens
    /// and types actions. Each session is a new start of the app.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        private readonly Process _device;
        private readonly List<string> _output = new();
        private int _mark;

        public DeviceSession(string account = null)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            start.Environment["COMIC_API_URL"] = Shared.Server.BaseUrl;
            _device = Process.Start(start);
            _device.OutputDataReceived += (s, e) => { lock (_output) { if (e.Data != null) _output.Add(e.Data); Monitor.PulseAll(_output); } };
            _device.ErrorDataReceived += (s, e) => { lock (_output) { if (e.Data != null) _output.Add("! " + e.Data); } };
            _device.BeginOutputReadLine();
            _device.BeginErrorReadLine();
            if (account != null)
            {
                WaitForLine("sign in: account?");
                Send(account);
                WaitFor("image: coins\nlabel: ");
            }
        }

        /// <summary>The last screen printed.</summary>
        public string Screen
        {
            get
            {
                lock (_output)
                {
                    var start = _output.FindLastIndex(l => l.StartsWith("=== "));
                    return start < 0 ? "" : string.Join("\n", _output.Skip(start));
                }
            }
        }

        public void Send(string line)
        {
            lock (_output) _mark = _output.Count;
            _device.StandardInput.WriteLine(line);
        }

        /// <summary>Waits until the last screen holds each of the texts, and returns it.</summary>
        public string WaitFor(params string[] texts) => Wait(() => texts.All(Screen.Contains) ? Screen : null, string.Join("', '", texts), 60);

        /// <summary>Waits until the last screen matches the pattern, and returns it.</summary>
        public string WaitForMatch(string pattern) => Wait(() => Regex.IsMatch(Screen, pattern) ? Screen : null, pattern, 60);

        /// <summary>Waits until a line holding the text is printed after the last input, and returns it.</summary>
        public string WaitForLine(string text, int seconds = 60) =>
            Wait(() => { lock (_output) return _output.Skip(_mark).FirstOrDefault(l => l.Contains(text)); }, text, seconds);

        private string Wait(Func<string> found, string text, int seconds)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            lock (_output)
            {
                string result;
                while ((result = found()) == null)
                {
                    if (DateTime.Now > until || _device.HasExited)
                        throw new TimeoutException($"'{text}' not shown; output:\n{string.Join("\n", _output.TakeLast(80))}");
                    Monitor.Wait(_output, 500);
                }
                return result;
            }
        }

        /// <summary>The number of the element whose line holds the text, once a screen shows it.</summary>
        public int Number(string text)
        {
            string Element() => Regex.Matches(Screen, @"\[(\d+)\] ([^|\n]*)").FirstOrDefault(m => m.Groups[2].Value.Contains(text))?.Groups[1].Value;
            return int.Parse(Wait(Element, text, 60));
        }

        public void Tap(string text) => Send($"tap {Number(text)}");

        public void Dispose()
        {
            if (!_device.HasExited) _device.Kill(true);
            _device.WaitForExit();
        }
    }
}

namespace Comic.Tests
{
    using Comic.Modols.Interface.API;
    using Rest.API.Translator;

    public static class Api
    {
        /// <summary>The API server as the account's user, for what a test sets up or reads back.</summary>
        public static APIController<IDbController> As(string account) =>
            new APIController<IDbController>(Shared.Server.BaseUrl, headers =>
            {
                using var anonymous = new APIController<IDbController>(Shared.Server.BaseUrl);
                headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", anonymous.Execute(x => x.Authenticate(account, "")).Token);
            });
    }
}
