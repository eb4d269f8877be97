/*
 * Opens a VISA TCP/IP socket session to an instrument at a user-typed address, resets it, and sets
 * a fixed-power CW output at 10.005 GHz and -10 dBm with output on. It then prints the
 * instrument's error reply and waits for a key before turning output off, querying its state and
 * closing both sessions.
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
            // One buffer serves both the status text on open failure and the instrument's query
            // replies.
            StringBuilder outputBuffer = new StringBuilder(1000);

            ViStatus status;
            ViSession defaultRM;

            status = Visa.GetDefaultRM(out defaultRM);

            //将"8888"改为仪表的端口号。
            /*You need to convert "8888" to the instrumentation's port number.*/

            Console.Out.WriteLine("Enter device address:");
            string myDeviceAddress = Console.In.ReadLine();

            #region "open device resource"
            ViSession vi;
            // For an entered host H the resource string becomes "TCPIP::H::8888::SOCKET::SNM",
            // opened with an exclusive lock and a 5000 ms open timeout.
            status = Visa.Open(defaultRM, "TCPIP::" + myDeviceAddress + "::8888::SOCKET::SNM", MiVisa.ViAccessMode.VI_EXCLUSIVE_LOCK, 5000, out vi);

            if (status != ViStatus.VI_SUCCESS)
            {
                // The description is looked up through defaultRM because vi was never opened.
                Visa.StatusDesc(defaultRM, status, outputBuffer);
                Console.Out.WriteLine("viOpen: " + outputBuffer);
                Console.ReadKey();
                return;
            }

            #endregion

            // Sets a 3000 ms timeout for later reads, such as the Scanf below.
            Visa.SetAttribute(vi, ViAttr.VI_ATTR_TMO_VALUE, 3000);


            ///SCPI命令编程格式
            ///SCPI commands' programming format
            #region "配置信号分析仪的中心频率及其信号界面 Configure Receiver Frequency and Amplitude"
            status = Visa.Printf(vi, "*RST\n");
            // Clearing status after the reset means the error query reports only what the
            // following commands cause.
            status = Visa.Printf(vi, "*CLS\n");
            status = Visa.Printf(vi, "SENS:FREQuency:MODE CW\n");
            status = Visa.Printf(vi, "SOURce:POWer:MODE FIXed\n");
            status = Visa.Printf(vi, "SENS:FREQuency 10.005GHz\n");
            status = Visa.Printf(vi, "SOURce:POWer:LEVel -10DBM\n");
            status = Visa.Printf(vi, "OUTPut:STATe ON\n");
            #endregion
            #region "查询错误号 Query Error Number"
            status = Visa.Printf(vi, "SYSTem:ERRor?\n");
            status = Visa.Scanf(vi, "%T", outputBuffer);
            Console.Out.WriteLine(outputBuffer);
            Console.Out.WriteLine("Press any key to exit...");
            Console.ReadKey();
            #endregion
            #region "命令关闭信号输出 Turn Off LO Output"
            // Turn Off LO Output
            status = Visa.Printf(vi, "OUTPut:STATe OFF\n");
            // Queryf writes the command and then reads the reply into outputBuffer, which is not
            // printed.
            status = Visa.Queryf(vi, "OUTPut:STATe?\n", "%T", outputBuffer);
            #endregion
            #region "关闭仪表并退出程序 Close Instrumentation After programming"
            // The instrument session is closed before the resource manager that created it.
            status = Visa.Close(vi);
            Visa.Close(defaultRM);
            #endregion
        }
    }
}
