// Stands in for the VISA library: sessions to TCPIP SOCKET resources over System.Net.Sockets,
// with only the calls that the programs make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace MiVisa
{
    /// <summary>
    /// These status codes are small numbers set by the stub, whereas real VISA gives the same names
    /// its own, different values.
    /// </summary>
    public enum ViStatus { VI_SUCCESS = 0, VI_ERROR_INV_OBJECT = -1, VI_ERROR_INV_RSRC_NAME = -2, VI_ERROR_RSRC_NFOUND = -3, VI_ERROR_TMO = -4, VI_ERROR_IO = -5 }

    public enum ViAccessMode { VI_EXCLUSIVE_LOCK = 1 }

    public enum ViAttr { VI_ATTR_TMO_VALUE }

    public readonly record struct ViSession(int Handle)
    {
        public static implicit operator ViSession(int handle) => new ViSession(handle);
    }

    public static class Visa
    {
        class Session
        {
            public ViSession Owner;
            public TcpClient Client;
        }

        static readonly Dictionary<ViSession, Session> sessions = new Dictionary<ViSession, Session>();
        static int lastHandle;

        static ViSession Add(Session session)
        {
            ViSession vi = ++lastHandle;
            sessions[vi] = session;
            return vi;
        }

        public static ViStatus GetDefaultRM(out ViSession rm)
        {
            rm = Add(new Session());
            return ViStatus.VI_SUCCESS;
        }

        // The lock mode is taken as given: nothing else contends for the instrument.
        public static ViStatus Open(ViSession rm, string resource, ViAccessMode mode, int openTimeout, out ViSession vi)
        {
            vi = 0;
            if (!sessions.ContainsKey(rm))
                return ViStatus.VI_ERROR_INV_OBJECT;
            // Only TCPIP SOCKET resources open here, while real VISA also opens other kinds such
            // as TCPIP INSTR, which this stub rejects as an invalid resource name.
            Match m = Regex.Match(resource, @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET(::.*)?$", RegexOptions.IgnoreCase);
            if (!m.Success || !ushort.TryParse(m.Groups[2].Value, out ushort port))
                return ViStatus.VI_ERROR_INV_RSRC_NAME;
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(m.Groups[1].Value, port).Wait(openTimeout))
                {
                    client.Dispose();
                    return ViStatus.VI_ERROR_TMO;
                }
            }
            catch (AggregateException)
            {
                client.Dispose();
                return ViStatus.VI_ERROR_RSRC_NFOUND;
            }
            client.SendTimeout = client.ReceiveTimeout = 2000;
            vi = Add(new Session { Owner = rm, Client = client });
            return ViStatus.VI_SUCCESS;
        }

        public static ViStatus StatusDesc(ViSession vi, ViStatus status, StringBuilder desc)
        {
            desc.Clear().Append(status switch
            {
                ViStatus.VI_SUCCESS => "The operation completed successfully.",
                ViStatus.VI_ERROR_INV_OBJECT => "The session is not open.",
                ViStatus.VI_ERROR_INV_RSRC_NAME => "The resource name is not a valid TCPIP::host::port::SOCKET address.",
                ViStatus.VI_ERROR_RSRC_NFOUND => "Nothing answers at the resource's address.",
                ViStatus.VI_ERROR_TMO => "The operation timed out.",
                _ => "The connection to the instrument failed.",
            });
            return ViStatus.VI_SUCCESS;
        }

        /// <summary>
        /// The attribute argument is ignored: any call sets both socket timeouts, while real VISA
        /// sets only the attribute it is given.
        /// </summary>
        public static ViStatus SetAttribute(ViSession vi, ViAttr attribute, int value)
        {
            if (!sessions.TryGetValue(vi, out Session session) || session.Client == null)
                return ViStatus.VI_ERROR_INV_OBJECT;
            session.Client.SendTimeout = session.Client.ReceiveTimeout = value;
            return ViStatus.VI_SUCCESS;
        }

        static ViStatus Transfer(ViSession vi, Action<NetworkStream> transfer)
        {
            if (!sessions.TryGetValue(vi, out Session session) || session.Client == null)
                return ViStatus.VI_ERROR_INV_OBJECT;
            try
            {
                transfer(session.Client.GetStream());
                return ViStatus.VI_SUCCESS;
            }
            catch (IOException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
            {
                return ViStatus.VI_ERROR_TMO;
            }
            catch (IOException)
            {
                return ViStatus.VI_ERROR_IO;
            }
        }

        public static ViStatus Printf(ViSession vi, string text)
        {
            // The text is sent as it stands, unlike real viPrintf, which treats its text as a
            // format string.
            return Transfer(vi, stream => stream.Write(Encoding.ASCII.GetBytes(text)));
        }

        // Reads one reply line, without its "\n", in place of what the buffer held.
        public static ViStatus Scanf(ViSession vi, string format, StringBuilder reply)
        {
            // The format argument is ignored, unlike real viScanf, which parses the reply by it.
            var line = new MemoryStream();
            ViStatus status = Transfer(vi, stream =>
            {
                int b;
                while ((b = stream.ReadByte()) != '\n')
                {
                    if (b < 0)
                        throw new IOException("The instrument closed the connection.");
                    line.WriteByte((byte)b);
                }
            });
            if (status == ViStatus.VI_SUCCESS)
                reply.Clear().Append(Encoding.ASCII.GetString(line.ToArray()));
            return status;
        }

        public static ViStatus Queryf(ViSession vi, string text, string format, StringBuilder reply)
        {
            ViStatus status = Printf(vi, text);
            return status == ViStatus.VI_SUCCESS ? Scanf(vi, format, reply) : status;
        }

        // Closing a resource manager closes the sessions it opened, too.
        public static ViStatus Close(ViSession vi)
        {
            if (!sessions.Remove(vi, out Session session))
                return ViStatus.VI_ERROR_INV_OBJECT;
            session.Client?.Dispose();
            foreach (ViSession owned in sessions.Where(s => s.Value.Owner == vi).Select(s => s.Key).ToList())
                Close(owned);
            return ViStatus.VI_SUCCESS;
        }
    }
}
