// Stand-in for the game server, which can't be had here: it announces itself every second to the
// configured address and port (UDP) and accepts joins on that port (TCP), printing one line each.
// Usage: dotnet run --project stubs/GameServer [address] [port]   (default 127.0.0.1 47777)
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

string address = args.Length > 0 ? args[0] : "127.0.0.1";
int port = args.Length > 1 ? int.Parse(args[1]) : 47777;
var endPoint = new IPEndPoint(IPAddress.Parse(address), port);

var listener = new TcpListener(endPoint);
listener.Start();
Console.WriteLine("announcing to " + endPoint);

new Thread(() =>
{
    using var udp = new UdpClient();
    byte[] announcement = Encoding.UTF8.GetBytes("Game server on port " + port);
    while (true)
    {
        udp.Send(announcement, announcement.Length, endPoint);
        Thread.Sleep(1000);
    }
}) { IsBackground = true }.Start();

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    Console.WriteLine("joined from " + ((IPEndPoint)client.Client.RemoteEndPoint).Address);
}
