using System.Linq;
using System.Text;
using Instrument;
using MiVisa;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        static readonly Device instrument = new Device();

        static ProgramTests()
        {
            instrument.Start();
        }

        [Theory]
        [InlineData("001_ConsoleApplication1")]
        [InlineData("002_ConsoleApplication1")]
        [InlineData("003_ConsoleApplication1")]
        public void ReportsWhyAnEmptyAddressDoesNotOpen(string program)
        {
            string screen = Terminal.Run(program, "", "viOpen: ");

            var description = new StringBuilder();
            Visa.GetDefaultRM(out ViSession rm);
            // The expected text comes from the stub itself: the empty host fails the regex's [^:]+
            // group, so Open returns VI_ERROR_INV_RSRC_NAME without connecting.
            Visa.StatusDesc(rm, Visa.Open(rm, "TCPIP::::8888::SOCKET::SNM", ViAccessMode.VI_EXCLUSIVE_LOCK, 5000, out _), description);
            Assert.Contains("viOpen: " + description, screen);
        }

        [Theory]
        [InlineData("001_ConsoleApplication1", "SWEEp")]
        [InlineData("002_ConsoleApplication1", "LIST")]
        [InlineData("003_ConsoleApplication1", "FIXed")]
        public void SetsUpTheOutputAndTurnsItOffAfterAKey(string program, string powerMode)
        {
            lock (instrument)
                instrument.Received.Clear();

            string screen = Terminal.Run(program, "127.0.0.1", "Press any key to exit...");

            Assert.Contains("0,\"No error\"", screen);
            lock (instrument)
            {
                Assert.Equal("*RST", instrument.Received.First());
                // Received holds whole lines, not commands split at ';', so this passes only if
                // the two commands arrive as separate lines.
                Assert.Equal(new[] { "OUTPut:STATe OFF", "OUTPut:STATe?" }, instrument.Received.TakeLast(2));
                Assert.Equal(powerMode, instrument.Settings["SOURce:POWer:MODE"]);
                Assert.Equal("OFF", instrument.Settings["OUTPut:STATe"]);
            }
        }
    }
}
