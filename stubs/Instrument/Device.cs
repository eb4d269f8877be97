// Stands in for the instrument at port 8888: it stores what each command sets, answers queries
// from what it stored, and prints each line it receives and each answer it sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Instrument
{
    public class Device
    {
        public readonly List<string> Received = new List<string>();
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 8888);

        static void Main()
        {
            new Device().Start();
            Console.WriteLine("Listening on 127.0.0.1:8888");
            Thread.Sleep(Timeout.Infinite);
        }

        // Serves one connection after another, on a background thread.
        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                using TcpClient client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("<< " + line);
                    lock (this)
                        Received.Add(line);
                    foreach (string command in line.Split(';'))
                    {
                        string answer = Execute(command.Trim());
                        if (answer == null)
                            continue;
                        Console.WriteLine(">> " + answer);
                        writer.WriteLine(answer);
                    }
                }
            }
        }

        string Execute(string command)
        {
            lock (this)
            {
                // Unlike a SCPI instrument, *RST here empties every setting instead of restoring
                // defaults. SYSTem:ERRor? never reports an error, and other common commands such
                // as *IDN? get no answer.
                if (command == "*RST")
                    Settings.Clear();
                else if (command == "SYSTem:ERRor?")
                    return "0,\"No error\"";
                else if (command.StartsWith("*") || command.Length == 0)
                    return null;
                else if (command.EndsWith("?"))
                    return Settings.GetValueOrDefault(command.TrimEnd('?'), "");
                else
                {
                    string[] parts = command.Split(' ', 2);
                    Settings[parts[0]] = parts.Length > 1 ? parts[1] : "";
                }
                return null;
            }
        }
    }
}
