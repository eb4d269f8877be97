using System;
using System.Collections.Generic;
using System.Text;
using MiVisa;

namespace ConsoleApplication1
{
    class Program
    {
        static void Main(string[] args)
        {
            
            // The same buffer is reused for error text and every query reply.
            StringBuilder VisaResponse = new StringBuilder(1000); // Visa response buffer
            ViStatus VisaStatus;
            ViSession VisaMgrHandle;
            VisaStatus = Visa.GetDefaultRM(out VisaMgrHandle);

            //Getting instrument IP
            Console.Out.WriteLine("Enter device address:");
            string ip = Console.In.ReadLine();

            ViSession VisaStreamHandler = 0;
            // The resource string targets raw socket port 8888; an exclusive lock keeps other
            // sessions off the instrument, and 5000 ms is how long Open waits for that lock.
            VisaStatus = Visa.Open(VisaMgrHandle, "TCPIP::" + ip + "::8888::SOCKET::SNM", ViAccessMode.VI_EXCLUSIVE_LOCK, 5000, out VisaStreamHandler);
            if (VisaStatus != ViStatus.VI_SUCCESS)
            {
                // The description comes from the resource manager session, since no instrument
                // session exists when Open fails.
                Visa.StatusDesc(VisaMgrHandle, VisaStatus, VisaResponse); // Provide a
                
                // description of the error encountered on opening session
                Console.Out.WriteLine("viOpen: " + VisaResponse); // Tell us about the error

                Console.ReadKey();
                return;
            }
            // From here on, each read or write gives up after 3000 ms instead of blocking.
            Visa.SetAttribute(VisaStreamHandler, ViAttr.VI_ATTR_TMO_VALUE, 3000);

            VisaStatus = Visa.Printf(VisaStreamHandler, "*RST\n"); //RESET to default

            // Clears out the status system, including the error queue, status bit registers, status enable registers, status changed filters,status conditions of the OPERation, QUEStionable, and LIMit registers.
            VisaStatus = Visa.Printf(VisaStreamHandler, "*CLS\n"); 

            // Frequency List defining
            VisaStatus = Visa.Printf(VisaStreamHandler, "SENSe:LIST:FREQuency 10MHz,100MHz,200MHz,500MHz,1000MHz,2GHz,5GHz,10GHz,15GHz,20GHz\n");

            // Define "List" as the current value of the CW frequency
            VisaStatus = Visa.Printf(VisaStreamHandler, "SENSe:FREQuency:MODE LIST\n");

            // Power list definition
            VisaStatus = Visa.Printf(VisaStreamHandler, "SOURce:LIST:POWer -10,-9,-8,-7,-6,-5,-4,-3,-2,-1\n");

            // Define "List" as the current value of the power
            VisaStatus = Visa.Printf(VisaStreamHandler, "SOURce:POWer:MODE LIST\n");

            // Allow (sweep) cycles  to proceed when a trigger occurs, using list mode
            VisaStatus = Visa.Printf(VisaStreamHandler, "INITiate:CONTinuous ON\n");

            // Enabling output
            VisaStatus = Visa.Printf(VisaStreamHandler, "OUTPut:STATe ON\n");

            // Checking for Errors
            VisaStatus = Visa.Printf(VisaStreamHandler, "SYSTem:ERRor?\n");
            // Reads one whole response line into the 1000-character buffer, so the reply must fit
            // within it.
            VisaStatus = Visa.Scanf(VisaStreamHandler, "%T", VisaResponse);
            //Print to screen the error message
            System.Console.Out.WriteLine(VisaResponse);

            //displaying closing message
            Console.Out.WriteLine("Press any key to exit...");
            // The output stays on until a key is pressed; closing the window instead skips the OFF
            // command below.
            Console.ReadKey();

            // Disabling output
            VisaStatus = Visa.Printf(VisaStreamHandler, "OUTPut:STATe OFF\n");
            // The state is read back but never printed or checked, so a failed OFF goes
            // unreported.
            VisaStatus = Visa.Queryf(VisaStreamHandler, "OUTPut:STATe?\n", "%T", VisaResponse); // Query output state

            // close connection and free allocated resources
            VisaStatus = Visa.Close(VisaStreamHandler);
            // The resource manager is closed last, after the instrument session it opened.
            Visa.Close(VisaMgrHandle);

        }
    }
}
