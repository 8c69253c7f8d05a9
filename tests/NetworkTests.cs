using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void AnAnnouncedServerGetsAConnectButtonThatJoinsIt()
    {
        // Kept so the finally block can put back the static port that other tests read.
        int port = Scenes.port;
        Scenes.port = 47913;
        var listener = new TcpListener(IPAddress.Loopback, Scenes.port);
        try
        {
            Play.Load("Title");
            Play.Frames(1);
            // TCP and UDP ports are separate, so this listener can share the port number the
            // datagram is sent to.
            listener.Start();
            using (var udp = new UdpClient())
            {
                byte[] announcement = Encoding.UTF8.GetBytes("Game server");
                udp.Send(announcement, announcement.Length, "127.0.0.1", Scenes.port);
            }

            Button button = null;
            // The datagram arrives asynchronously, so this polls up to 100 frames, 10 ms apart,
            // for the button.
            for (int i = 0; i < 100 && button == null; i++)
            {
                Thread.Sleep(10);
                Play.Frames(1);
                button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == "127.0.0.1");
            }
            Assert.NotNull(button);
            Assert.Equal("Connect to: 127.0.0.1", button.GetComponent<Text>().text);

            Play.Frames(1);
            Play.Click("127.0.0.1");

            // Nothing accepts connections, so Pending is true only if the click began a TCP
            // connect.
            Assert.True(listener.Pending());
            Assert.False(button.interactable);
        }
        finally
        {
            listener.Stop();
            Scenes.port = port;
        }
    }
}
