/*
 * Opens a VISA socket session to a typed instrument address, sends SCPI commands that set up a
 * fixed-frequency power sweep with output on, and prints the error-queue reply. After a keypress
 * it switches output off and closes the session, then the resource manager.
 */
using System;
using System.Text;
using MiVisa;

namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            // One buffer holds both the failure description and each reply read back.
            StringBuilder s = new StringBuilder(1000);
            ViStatus status;
            ViSession RMsession;
            ViSession session;


            status = Visa.GetDefaultRM(out RMsession);

            Console.Out.WriteLine("Enter device address:");

            string address = Console.In.ReadLine();

            // Port 8888 is fixed; the open waits up to 5000 ms and takes an exclusive lock.
            status = Visa.Open(RMsession, "TCPIP::" + address + "::8888::SOCKET::SNM", ViAccessMode.VI_EXCLUSIVE_LOCK, 5000, out session);

            if (status != ViStatus.VI_SUCCESS)
            {
                // No device session exists on this path, so the description is looked up through
                // the resource manager.
                Visa.StatusDesc(RMsession, status, s);
                Console.Out.WriteLine("viOpen: "+s);
                Console.ReadKey();
                return;
            }


            Visa.SetAttribute(session, ViAttr.VI_ATTR_TMO_VALUE, 3000);
            status = Visa.Printf(session, "*RST\n");
            status = Visa.Printf(session, "*CLS\n");
            status = Visa.Printf(session, "SENSe:FREQuency:MODE CW\n");
            status = Visa.Printf(session, "SENSe:FREQuency 10.005GHz\n");
            status = Visa.Printf(session, "SOURce:POWer:MODE SWEEp\n");
            // The semicolon keeps the SOURce:POWer path for STOP.
            status = Visa.Printf(session, "SOURce:POWer:STARt -10DBM;STOP 10DBM\n");
            status = Visa.Printf(session, "SENSe:SWEEp:POINts 101\n");
            status = Visa.Printf(session, "INITiate:CONTinuous ON\n");
            status = Visa.Printf(session, "OUTPut:STATe ON\n");
            status = Visa.Printf(session, "SYSTem:ERRor?\n");
            status = Visa.Scanf(session, "%T", s);
            Console.Out.WriteLine(s);

            Console.Out.WriteLine("Press any key to exit...");
            Console.ReadKey();

            // Output stays on until a key is pressed.
            status = Visa.Printf(session, "OUTPut:STATe OFF\n");
            status = Visa.Queryf(session, "OUTPut:STATe?\n", "%T", s);

            status = Visa.Close(session);
            Visa.Close(RMsession);

        }
    }
}
