using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quadavik.Shooter.UI.Multiplayer;
using UnityEngine;

namespace MyNetwork {
  /// <summary>
  /// Listens for game servers announcing themselves on the local network and shows a connect
  /// button for each new one. The UDP announcements and the TCP join use the same port.
  /// </summary>
  public class BroadcastReceiver : MonoBehaviour {
    [SerializeField]
    private string _listenAddress = "0.0.0.0";

    [SerializeField]
    private int _port = 47777;

    [SerializeField]
    private GameObject _buttonPrefab;

    [SerializeField]
    private Transform _buttonParent;

    private UdpClient _udp;

    private HashSet<string> _servers = new HashSet<string>();

    private TcpClient _server;

    void Start() {
      _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(_listenAddress), _port));
    }

    /// <summary>
    /// Reads only what has already arrived, so the frame never waits on the network.
    /// </summary>
    void Update() {
      while(_udp.Available > 0) {
        IPEndPoint sender = null;
        string message = Encoding.UTF8.GetString(_udp.Receive(ref sender));
        string address = sender.Address.ToString();
        if(_servers.Add(address)) {
          GameObject button = Instantiate(_buttonPrefab, _buttonParent);
          button.name = address;
          button.GetComponent<ConnectButton>().SetAddress(address, message);
        }
      }
    }

    public void JoinServer(string address) {
      try {
        _server = new TcpClient();
        _server.Connect(address, _port);
        Debug.Log("Joined server " + address);
      } catch(SocketException e) {
        Debug.Log("Could not join " + address + ": " + e.Message);
      }
    }

    void OnDestroy() {
      if(_udp != null) {
        _udp.Close();
      }
      if(_server != null) {
        _server.Close();
      }
    }
  }
}
