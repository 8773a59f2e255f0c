// STAND-IN for the shop's devices: the print server, the kitchen displays (KDS) and the queue displays.
// It listens on 127.0.0.1 at every port it is given and appends each line it receives to a log,
// as "<port> <line>", without the line's trailing "\0". It answers nothing, as the service expects.
// Usage: mono DeviceStandIn.exe <log file> <port> [<port> ...]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class DeviceStandIn
{
    static readonly object oLogLock = new object();

    static void Main(string[] args)
    {
        string szLogPath = args[0];
        for (int i = 1; i < args.Length; i++)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[i]));
            listener.Start();
            new Thread(() => AcceptLoop(listener, szLogPath)).Start();
        }
    }

    static void AcceptLoop(TcpListener listener, string szLogPath)
    {
        int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Receive(client, iPort, szLogPath)).Start();
        }
    }

    static void Receive(TcpClient client, int iPort, string szLogPath)
    {
        using (client)
        using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
        {
            string szLine;
            while ((szLine = reader.ReadLine()) != null)
            {
                szLine = szLine.TrimEnd('\0');
                if (szLine == "") continue;
                lock (oLogLock)
                {
                    File.AppendAllText(szLogPath, iPort + " " + szLine + "\n");
                }
            }
        }
    }
}
