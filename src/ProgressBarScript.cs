using UnityEngine;

/// <summary>
/// A life bar turned toward the main camera: a dark background and a fill in the set colour whose
/// width is the percentage. Its quads have no colliders, so raycasts pass through it.
/// </summary>
public class ProgressBarScript : MonoBehaviour
{
    private Transform _fill;

    private void Awake()
    {
        CreatePart("Background", new Color(0.1f, 0.1f, 0.1f));
        _fill = CreatePart("Fill", Color.red);
        SetPercentage(1f);
    }

    private Transform CreatePart(string partName, Color color)
    {
        GameObject part = GameObject.CreatePrimitive(PrimitiveType.Quad);
        part.name = partName;
        DestroyImmediate(part.GetComponent<Collider>());
        part.transform.parent = transform;
        part.transform.localPosition = Vector3.zero;
        part.transform.localRotation = Quaternion.identity;
        part.GetComponent<Renderer>().material.SetColor("_Color", color);
        return part.transform;
    }

    private void LateUpdate()
    {
        Camera main = Camera.main;
        if (main != null)
        {
            transform.rotation = main.transform.rotation;
        }
    }

    public void SetColor(Color color)
    {
        _fill.GetComponent<Renderer>().material.SetColor("_Color", color);
    }

    /// <summary>
    /// The bar is ten times as wide as it is high.
    /// </summary>
    public void SetScale(float scale)
    {
        transform.localScale = new Vector3(10f, 1f, 1f) * scale;
    }

    public void SetPercentage(float percentage)
    {
        float p = Mathf.Clamp01(percentage);
        // The fill shrinks toward the background's left edge, slightly in front of it.
        _fill.localScale = new Vector3(p, 1f, 1f);
        _fill.localPosition = new Vector3((p - 1f) * 0.5f, 0f, -0.01f);
    }
}
