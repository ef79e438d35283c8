// Stand-in for ZendeTia's licence server (activation.example): a small HTTP listener on loopback that answers every
// licence request with a refusal (a status other than the accepted "00 ", then the error). The program reaches it
// through the standard HTTP proxy setting (http_proxy=http://127.0.0.1:<port>), its licence address unchanged.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class LicenseServer
{
    const string Refusal = "01 ERROR: the licence key is not registered.";

    /// <summary>Listens on 127.0.0.1 (port 0: any free port) and returns the port.</summary>
    public static int Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() => { while (true) Answer(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Answer(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            // read the request line and headers, then the body the request announces
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return;
                head.Append((char)b);
            }
            int length = 0;
            foreach (var line in head.ToString().Split("\r\n"))
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
            var body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            var answer = Encoding.UTF8.GetBytes(Refusal);
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(response, 0, response.Length);
            stream.Write(answer, 0, answer.Length);
        }
    }

    static void Main(string[] args)
    {
        int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8787);
        Console.WriteLine("Licence server stand-in refusing every request on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}
