using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen overlay that shows a colour and fades back to clear in about a second.
/// </summary>
[RequireComponent(typeof(Image))]
public class HUDFlash : MonoBehaviour
{
    private Image _image;

    private void Awake()
    {
        _image = GetComponent<Image>();
        _image.color = Color.clear;
    }

    private void Update()
    {
        Color color = _image.color;
        color.a = Mathf.Max(0f, color.a - Time.deltaTime);
        _image.color = color;
    }

    public void SetColor(Color color, float intensity)
    {
        color.a = Mathf.Clamp01(intensity);
        _image.color = color;
    }
}
