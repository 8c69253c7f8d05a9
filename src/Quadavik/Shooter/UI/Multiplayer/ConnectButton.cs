/*
 * Shows a discovered server address on a button. When clicked, the button disables itself and asks
 * the scene's BroadcastReceiver to join that address. SetAddress must run first, or the join
 * receives a null address.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quadavik.Shooter.UI.Multiplayer {
  public class ConnectButton : MonoBehaviour {
    private Button _button;

    private string _ipAddress;

    [SerializeField]
    private Text _text;

    private void Start() {
      _button = GetComponent<Button>();
      _button.onClick.AddListener(OnClick);
    }

    private void OnClick() {
      _button.interactable = false;
      FindObjectOfType<MyNetwork.BroadcastReceiver>().JoinServer(_ipAddress);
    }

    public void SetAddress(string ipAddress, string message) {
      _ipAddress = ipAddress;
      _text.text = "Connect to: " + ipAddress;
    }
  }
}
