/*
 * Fades the title material's colour up from black: it stays black for 1.5 seconds, then rises
 * linearly to 0.75 of the base colour at 4.5 seconds and holds there.
 */
using UnityEngine;

namespace Quadavik.Shooter.UI {
  public class TitleFade : MonoBehaviour {
    [SerializeField]
    private Material _material;

    private float _time;

    private Color _color;

    void Start() {
      _color = new Color(191f/255f, 19f/255f, 0/255f);
      _material.SetColor("_Color", _color*0);
    }

    void Update() {
      _time += Time.deltaTime;
      float value = Mathf.Clamp(_time - 1.5f, 0f, 3) * 0.25f;
      _material.SetColor("_Color", _color*value);
    }
  }
}
