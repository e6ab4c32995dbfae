using System.Diagnostics;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Starts the game as the start program does and types commands into it.</summary>
    public static class Play
    {
        /// <summary>A loopback port free when the tests start, so another run on this machine doesn't answer.</summary>
        public static readonly string Port = FreePort();

        static string FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port.ToString();
        }

        /// <summary>Everything printed while the commands run, in this process.</summary>
        public static string Run(params string[] commands)
        {
            Environment.SetEnvironmentVariable("GAME_PORT", Port);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Boot();
                UnityEngine.Random.InitState(0); // one fixed game for the tests: the game itself seeds anew at each start, as Unity does
                foreach (var c in commands) Commands.Execute(c);
            }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>The last screen printed in the output.</summary>
        public static string LastScreen(string output) => output.Substring(output.LastIndexOf("> screen", StringComparison.Ordinal));

        /// <summary>Each screen printed in the output, in order.</summary>
        public static string[] Screens(string output) => output.Split("> screen").Skip(1).ToArray();

        /// <summary>The lines of a screen that show the named object.</summary>
        public static string[] Lines(string screen, string name) =>
            screen.Split('\n').Where(l => l.TrimStart().StartsWith(name + " [")).ToArray();

        /// <summary>The first line of a screen that shows the named object, or "".</summary>
        public static string Line(string screen, string name) => Lines(screen, name).FirstOrDefault() ?? "";

        /// <summary>A second machine: the start program in its own process, fed the given commands.</summary>
        public static Process Start(string commands)
        {
            var info = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location)
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            };
            info.Environment["GAME_PORT"] = Port;
            var p = Process.Start(info);
            p.StandardInput.Write(commands);
            p.StandardInput.Flush();
            return p;
        }
    }
}
