/*
 * Runs the built launcher and gateway as separate dotnet processes so the tests can drive the app
 * end to end. Built finds each stub's dll from the test's own output folder. Gateway starts a
 * fresh server with its own uploads folder and polls a health URL until the server answers. xUnit
 * shares one Gateway across the "phone" collection. Phone feeds lines to the launcher's standard
 * input and counts the "tabs: " lines in its output to tell when each screen is done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace Peldaria.Tests
{
    /// <summary>Where the built launcher and gateway are, beside this test's own build.</summary>
    static class Built
    {
        /// <summary>
        /// The trailing slash is trimmed because a DirectoryInfo whose path ends in a slash has an
        /// empty Name, and Dll needs Output.Name.
        /// </summary>
        static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        /// <summary>
        /// Five parents up from the test's output folder, bin/&lt;two folders&gt; under
        /// tests/Peldaria.Tests, is the folder that holds both tests and stubs.
        /// </summary>
        static readonly string Root = Output.Parent.Parent.Parent.Parent.Parent.FullName;

        /// <summary>
        /// Uses the same two output folder names as this test's build, so a stub is only found if
        /// it was built with the same settings.
        /// </summary>
        public static string Dll(string project) => Path.Combine(Root, "stubs", project, "bin", Output.Parent.Name, Output.Name, project + ".dll");
    }

    /// <summary>The gateway, started fresh for each test that asks, stopped at the end.</summary>
    public sealed class Gateway : IDisposable
    {
        Process _process;
        readonly StringBuilder _console = new StringBuilder();

        /// <summary>Where this start's gateway stores the attachments it receives.</summary>
        public string Uploads { get; private set; }

        /// <summary>
        /// Locked because output handlers append on another thread.
        /// </summary>
        public string Console { get { lock (_console) return _console.ToString(); } }

        public void Start()
        {
            // Stopping first means a second Start doesn't leave the old process or its uploads
            // folder behind.
            Stop();
            Uploads = Directory.CreateTempSubdirectory("peldaria-uploads-").FullName;
            var info = new ProcessStartInfo("dotnet", Built.Dll("Gateway")) { RedirectStandardOutput = true };
            info.Environment["GATEWAY_UPLOADS"] = Uploads;
            _process = Process.Start(info);
            // Handlers are attached after Start, so lines written before this point may be
            // missing.
            _process.OutputDataReceived += (_, e) => { lock (_console) _console.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            using var client = new HttpClient();
            // Up to 100 tries, each followed by a 100 ms sleep, is about ten seconds plus request
            // time before the timeout.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // While the server isn't listening yet, the refused connection comes out of
                    // .Result wrapped in an AggregateException, which counts as one more try.
                    if (client.GetAsync("http://127.0.0.1:5080/auth/isServicesUP").Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("gateway did not start");
        }

        public void Stop()
        {
            // The null check makes a repeated Stop or Dispose do nothing.
            if (_process == null)
                return;
            _process.Kill();
            _process.WaitForExit();
            _process = null;
            // The uploads folder is deleted only after the process has exited.
            Directory.Delete(Uploads, true);
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// xUnit creates one Gateway for all tests in this collection and disposes it once they have
    /// run.
    /// </summary>
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Gateway>
    {
    }

    /// <summary>The launcher, driven as a user does: lines in, the screen out.</summary>
    public sealed class Phone : IDisposable
    {
        public const string Claire = "claire.morel@transports-aubrac.fr";
        public const string Hugo = "hugo.lambert@transports-aubrac.fr";

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        /// <summary>
        /// Only a folder this class created is deleted on Dispose; a folder passed in is kept so a
        /// later Phone can reuse its data.
        /// </summary>
        readonly bool _madeData;
        int _screens;

        public string Data { get; }

        public string Screen { get; private set; }

        public Phone(string data = null)
        {
            _madeData = data == null;
            Data = data ?? Directory.CreateTempSubdirectory("peldaria-phone-").FullName;
            var info = new ProcessStartInfo("dotnet", Built.Dll("Launcher")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.Environment["PELDARIA_DATA"] = Data;
            _process = Process.Start(info);
            // PulseAll wakes Wait as soon as a new line arrives, instead of leaving it to its 100
            // ms timeout.
            _process.OutputDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); Monitor.PulseAll(_output); } };
            _process.ErrorDataReceived += (_, e) => { lock (_output) Errors += e.Data + "\n"; };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Blocks until the first screen is printed.
            Wait();
        }

        public string Errors { get; private set; } = "";

        /// <summary>Sends the lines and gives what the screen shows once the app is idle again.</summary>
        public string Do(params string[] lines)
        {
            // Output before this offset is left out of the returned screen.
            int start;
            lock (_output)
                start = _output.Length;
            _process.StandardInput.WriteLine(string.Join("\n", lines));
            _process.StandardInput.Flush();
            // A photo's path, or an empty line that cancels, answers the camera: no screen of its own.
            return Wait(start, lines.Count(l => l.Length > 0 && !l.StartsWith("/")));
        }

        /// <summary>
        /// Three non-empty lines, so Do waits for three new screens.
        /// </summary>
        public string SignIn(string mail, string password) => Do("type EntryMail " + mail, "type EntryPassword " + password, "tap Se connecter");

        /// <summary>Ends the input, as a user leaves the app; gives the exit code.</summary>
        public int Close()
        {
            // Closing standard input is the end of input that makes the launcher exit.
            _process.StandardInput.Close();
            _process.WaitForExit();
            return _process.ExitCode;
        }

        string Wait(int start = 0, int screens = 1)
        {
            // A 60-second deadline, so a screen that never comes returns whatever output there is
            // instead of hanging.
            var deadline = DateTime.Now.AddSeconds(60);
            lock (_output)
                while (Count(_output.ToString(), "\ntabs: ") < _screens + screens && !_process.HasExited && DateTime.Now < deadline)
                    Monitor.Wait(_output, 100);
            // The argument-free WaitForExit also waits for the async output handlers to finish, so
            // the screen holds the last lines.
            if (_process.HasExited)
                _process.WaitForExit();
            lock (_output)
            {
                // The count is reset to what was actually seen, so surplus screens don't throw off
                // the next Do.
                _screens = Count(_output.ToString(), "\ntabs: ");
                Screen = _output.ToString(start, _output.Length - start);
                return Screen;
            }
        }

        static int Count(string text, string part)
        {
            int n = 0;
            // Searching again from i + 1 counts every match: "\ntabs: " appears twice in "a\ntabs:
            // x\ntabs: y", so the result is 2.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1))
                n++;
            return n;
        }

        public void Dispose()
        {
            // Kills only a launcher still running; one ended by Close is just waited on.
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            if (_madeData)
                Directory.Delete(Data, true);
        }
    }
}
