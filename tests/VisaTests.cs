/*
 * Tests the MiVisa stub directly against throwaway loopback listeners on ports the OS picks. The
 * first test shows that a SOCKET address with a listener opens even though nothing accepts, that
 * an INSTR address is refused by name, and that once the listener stops the same port gives
 * VI_ERROR_RSRC_NFOUND. The second test lowers the timeout to 200 ms so a read from a silent
 * listener times out. It then shows that closing the resource manager invalidates the session it
 * opened.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MiVisa;
using Xunit;

// The programs' tests and these share MiVisa's sessions in this process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class VisaTests
    {
        const ViAccessMode Lock = ViAccessMode.VI_EXCLUSIVE_LOCK;

        [Fact]
        public void OpenConnectsOnlyToASocketResourceThatAnswers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Visa.GetDefaultRM(out ViSession rm);

            Assert.Equal(ViStatus.VI_SUCCESS, Visa.Open(rm, $"TCPIP0::127.0.0.1::{port}::SOCKET", Lock, 5000, out _));
            Assert.Equal(ViStatus.VI_ERROR_INV_RSRC_NAME, Visa.Open(rm, $"TCPIP::127.0.0.1::{port}::INSTR", Lock, 5000, out _));
            listener.Stop();
            Assert.Equal(ViStatus.VI_ERROR_RSRC_NFOUND, Visa.Open(rm, $"TCPIP::127.0.0.1::{port}::SOCKET::SNM", Lock, 5000, out _));
            Visa.Close(rm);
        }

        [Fact]
        public void ScanfTimesOutAndClosingTheResourceManagerClosesItsSessions()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Visa.GetDefaultRM(out ViSession rm);
            Visa.Open(rm, $"TCPIP::127.0.0.1::{((IPEndPoint)listener.LocalEndpoint).Port}::SOCKET", Lock, 5000, out ViSession vi);
            Visa.SetAttribute(vi, ViAttr.VI_ATTR_TMO_VALUE, 200);

            Assert.Equal(ViStatus.VI_ERROR_TMO, Visa.Scanf(vi, "%T", new StringBuilder()));
            Visa.Close(rm);
            Assert.Equal(ViStatus.VI_ERROR_INV_OBJECT, Visa.Printf(vi, "*RST\n"));
            listener.Stop();
        }
    }
}
