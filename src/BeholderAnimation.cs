/*
 * Idle animation that stores the local position and rotation of each eye and both mouth parts at
 * Start, then every frame rebuilds them as that rest pose plus a small offset, so the motion never
 * drifts.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeholderAnimation : MonoBehaviour
{
    private Dictionary<GameObject, Vector3> _startPositions;
    private Dictionary<GameObject, Vector3> _startRotations;

    [SerializeField]
    private GameObject[] _eyes = null;

    [SerializeField]
    private GameObject _upperMouth = null;

    [SerializeField]
    private GameObject _lowerMouth = null;

    [Range(0.001f, 1f)]
    [SerializeField]
    private float _scale = 1f;

    private void Start()
    {
        _startPositions = new Dictionary<GameObject, Vector3>();
        _startRotations = new Dictionary<GameObject, Vector3>();
        foreach (var eye in _eyes)
            SaveCurrentTransform(eye);
        SaveCurrentTransform(_upperMouth);
        SaveCurrentTransform(_lowerMouth);
    }

    private void SaveCurrentTransform(GameObject go)
    {
        // Dictionary.Add throws if the same object is listed twice, e.g. one eye entered twice in
        // the array.
        _startPositions.Add(go, go.transform.localPosition);
        _startRotations.Add(go, go.transform.localEulerAngles);
    }

    private void Update()
    {
        int index = 0;
        foreach (var eye in _eyes)
        {
            // Each eye is phased 0.3π after the previous one and circles at 5 rad/s with a radius
            // of 0.0025 times _scale in local units.
            float time = index * Mathf.PI * 0.3f + Time.time * 5f;
            float cos = Mathf.Cos(time);
            float sin = Mathf.Sin(time);
            eye.transform.localPosition = GetOffsetPosition(eye, new Vector3(cos, sin, 0f) * 0.0025f * _scale);
            index++;
        }

        // Both mouth parts share one cosine at 8 rad/s with opposite signs, so the upper tilts ±5
        // degrees while the lower tilts ∓15.
        float value = Mathf.Cos(Time.time * 8f);
        _upperMouth.transform.localEulerAngles = GetOffsetRotation(_upperMouth, new Vector3(value * 5f, 0f, 0f));
        _lowerMouth.transform.localEulerAngles = GetOffsetRotation(_lowerMouth, new Vector3(-value * 15f, 0f, 0f));
    }

    private Vector3 GetOffsetPosition(GameObject go, Vector3 offset)
    {
        return _startPositions[go] + offset;
    }

    private Vector3 GetOffsetRotation(GameObject go, Vector3 offset)
    {
        return _startRotations[go] + offset;
    }
}
