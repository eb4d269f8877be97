using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    static class Terminal
    {
        // Runs a program's built dll in a terminal, as its users start it: types the address at
        // the prompt, then a key once the screen shows beforeKey. Returns what the screen showed.
        public static string Run(string program, string address, string beforeKey)
        {
            var start = new ProcessStartInfo("script", $"-qec \"dotnet {program}.dll\" /dev/null")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using Process script = Process.Start(start);
            var screen = new StringBuilder();
            script.OutputDataReceived += (_, e) => { lock (screen) screen.AppendLine(e.Data); };
            script.BeginOutputReadLine();
            string Screen() { lock (screen) return screen.ToString(); }

            Assert.True(SpinWait.SpinUntil(() => Screen().Contains("Enter device address:"), 30000), Screen());
            script.StandardInput.Write(address + "\n");
            script.StandardInput.Flush();
            Assert.True(SpinWait.SpinUntil(() => Screen().Contains(beforeKey), 30000), Screen());
            script.StandardInput.Write("x");
            script.StandardInput.Flush();
            Assert.True(script.WaitForExit(30000), Screen());
            script.WaitForExit();
            return Screen();
        }
    }
}
