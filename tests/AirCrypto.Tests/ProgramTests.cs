using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace AirCrypto.Tests
{
    // Runs the built program as its users do, typing into its menu and reading what it prints.
    sealed class ProgramRun : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();

        public ProgramRun()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AirCrypto.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            _process = Process.Start(start);
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        // Types the lines and returns where the output stood before them, for WaitFor.
        public int Type(params string[] lines)
        {
            int mark = Output.Length;
            foreach (var line in lines) _process.StandardInput.WriteLine(line);
            return mark;
        }

        public void WaitFor(string text, int from = 0)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (Output.IndexOf(text, from, StringComparison.Ordinal) < 0)
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException($"\"{text}\" not seen in:\n{Output}");
                Thread.Sleep(50);
            }
        }

        public void Exit()
        {
            Type("0");
            Assert.True(_process.WaitForExit(20000), "the program did not exit on 0");
            Assert.Equal(0, _process.ExitCode);
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.Dispose();
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void MenuRejectsAnUnknownEntryAndExitsOnZero()
        {
            using var run = new ProgramRun();
            run.WaitFor("Invalid choice.", run.Type("42"));
            run.Exit();
        }

        // Jobs 15 and 16 with a port that is not a number, a port already taken and no server at
        // all: each is reported, and the menu is shown again.
        [Fact]
        public void ChatReportsABadPortOrAMissingServerAndStaysInTheMenu()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var port = ((IPEndPoint)taken.LocalEndpoint).Port.ToString();

            using var run = new ProgramRun();
            run.WaitFor("Invalid port.", run.Type("15", "abc"));
            run.WaitFor("Invalid port.", run.Type("16", "", "abc"));
            run.WaitFor("Failed to start server", run.Type("15", port));
            taken.Stop();
            run.WaitFor("Failed to connect", run.Type("16", "", port));
            run.Exit();
        }

        // Jobs 15 and 16: one line each way, then one side quits and is back at the menu at once;
        // the other side's next line finds its peer gone and brings it back to the menu too.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChatCarriesLinesBothWaysAndEndsOnQuit(bool serverQuitsFirst)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();

            using var server = new ProgramRun();
            using var client = new ProgramRun();
            server.WaitFor("Server listening", server.Type("1", "chat password", "15", port));
            client.WaitFor("Connected to server", client.Type("1", "chat password", "16", "", port));
            server.WaitFor("Connected to");

            client.Type("from the client");
            server.WaitFor("Peer: from the client");
            server.Type("from the server");
            client.WaitFor("Peer: from the server");

            var (first, second) = serverQuitsFirst ? (server, client) : (client, server);
            first.WaitFor("AirCrypto Menu", first.Type("quit"));
            second.WaitFor("AirCrypto Menu", second.Type("anyone there?"));
            first.Exit();
            second.Exit();
            Assert.DoesNotContain("Exception", server.Output + client.Output);
        }
    }
}
