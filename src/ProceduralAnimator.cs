/*
 * Procedural walk, run and jump cycle: Start records the rest local pose of twelve bones and tags
 * each with a flag set. Update rebuilds every bone each frame as rest pose plus offsets from one
 * shared phase and the run, jump, incline and _distance values. The setters ease fields by
 * Time.deltaTime, so they are meant to be called once per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProceduralAnimator : MonoBehaviour
{
    /// <summary>
    /// Bones carry a role (Target or Pole), a half (Lower or Upper), a side (Left, Right or Center)
    /// and Toe for the toes; Center and Toe bones have no role.
    /// </summary>
    [Flags]
    private enum Types
    {
        Target = 1 << 0,
        Pole = 1 << 1,

        Lower = 1 << 2,
        Upper = 1 << 3,

        Left = 1 << 4,
        Right = 1 << 5,
        Center = 1 << 6,
        Toe = 1 << 7
    }

    [SerializeField]
    private GameObject _hips = null;

    [SerializeField]
    private GameObject _chest = null;

    [SerializeField]
    private GameObject _leftFoot = null;

    [SerializeField]
    private GameObject _leftKnee = null;

    [SerializeField]
    private GameObject _leftHand = null;

    [SerializeField]
    private GameObject _leftElbow = null;

    [SerializeField]
    private GameObject _rightFoot = null;

    [SerializeField]
    private GameObject _rightKnee = null;

    [SerializeField]
    private GameObject _rightHand = null;

    [SerializeField]
    private GameObject _rightElbow = null;

    [SerializeField]
    private GameObject _leftToe = null;

    [SerializeField]
    private GameObject _rightToe = null;

    private Dictionary<GameObject, Vector3> _startPositions;
    private Dictionary<GameObject, Vector3> _startRotations;
    private Dictionary<GameObject, Types> _types;
    private GameObject[] _all;

    private float _speedTime;

    [Space(20f)]
    [Range(0f, 1f)]
    [SerializeField]
    private float _runSpeed = 0f;

    [Range(0f, 1f)]
    [SerializeField]
    private float _run = 0f;

    [Range(0.001f, 10f)]
    [SerializeField]
    private float _scale = 1f;

    [Range(-1f, 1f)]
    [SerializeField]
    private float _incline = 0f;

    [Range(0f, 1f)]
    [SerializeField]
    private float _jumping = 1f;

    [Range(-1f, 1f)]
    [SerializeField]
    private float _distance = 1f;

    [Space(20f)]
    [SerializeField]
    private bool _holdingGun = false;

    [Space(20f)]
    [SerializeField]
    private Vector3 _test = Vector3.zero;

    private void Start()
    {
        _startPositions = new Dictionary<GameObject, Vector3>();
        _startRotations = new Dictionary<GameObject, Vector3>();
        _types = new Dictionary<GameObject, Types>();
        // Each bone pairs with the flag set at the same index in types, so both lists must keep
        // the same order and length.
        _all = new GameObject[] { _leftFoot, _leftKnee, _leftHand, _leftElbow, _rightFoot, _rightKnee, _rightHand, _rightElbow, _hips, _chest, _leftToe, _rightToe };
        Types[] types = new Types[] { Types.Target | Types.Lower | Types.Left, Types.Pole | Types.Lower | Types.Left, Types.Target | Types.Upper | Types.Left, Types.Pole | Types.Upper | Types.Left, Types.Target | Types.Lower | Types.Right, Types.Pole | Types.Lower | Types.Right, Types.Target | Types.Upper | Types.Right, Types.Pole | Types.Upper | Types.Right, Types.Lower | Types.Center, Types.Upper | Types.Center, Types.Lower | Types.Left | Types.Toe, Types.Lower | Types.Right | Types.Toe };
        for (int i = 0; i < _all.Length; i++)
        {
            var bone = _all[i];
            _startPositions.Add(bone, bone.transform.localPosition);
            _startRotations.Add(bone, bone.transform.localEulerAngles);
            _types.Add(bone, types[i]);
        }
    }

    private void Update()
    {
        // The phase advances in radians, e.g. _runSpeed 0.5 and _run 1 give 8 rad/s; both at zero
        // freeze the cycle.
        _speedTime += Time.deltaTime * (_runSpeed * 10f + 3f * _run);
        float distance = _distance;
        for (int i = 0; i < _all.Length; i++)
        {
            var bone = _all[i];
            Types type = _types[bone];
            // Left-upper and right-lower bones use the phase, left-lower and right-upper bones add
            // π, so the feet alternate and each hand swings with the opposite foot.
            float time = HasFlag(type, Types.Left) ^ HasFlag(type, Types.Lower) ? _speedTime : _speedTime + Mathf.PI;
            // A negative _distance runs the cycle backwards; Mathf.Sign returns 1 for zero.
            time *= Mathf.Sign(distance);
            float radius = 0f;
            float height = 0f;
            float offset = 0f;

            if (!HasFlag(type, Types.Toe))
            {
                if (HasFlag(type, Types.Center))
                {
                    if (HasFlag(type, Types.Upper))
                    {
                        // The chest sways with the phase and shifts by 2 times _run when moving
                        // forward; its height blends toward 1 - _jumping, reaching 0 at full jump.
                        radius = Mathf.Sin(time) * 0.25f * distance - _run * 2f * Mathf.Max(distance, 0f);
                        offset = Mathf.Sin(time) * 0.5f * distance * (1f - _jumping) + _incline * distance * 2f;
                        height = Mathf.Lerp(Mathf.Sin(time * 2f) * 0.125f * distance * (1f + _run) - 1f, 1f - _jumping, _jumping);
                    }
                    else
                    {
                        // Hips rise toward 2 as _jumping approaches 1 and pitch by up to 20
                        // degrees at full run.
                        height = Mathf.Lerp(Mathf.Sin(time * 2f) * 0.125f * distance * (1f + _run) - 1f, 2f, _jumping);
                        bone.transform.localEulerAngles = GetOffsetRotation(bone, new Vector3(Mathf.Max(0f, _run) * 20f, 0f, 0f));
                    }
                }
                else
                {
                    if (!HasFlag(type, Types.Pole))
                    {
                        // Hand and foot targets trace a circle of radius _distance in the local
                        // y-z plane.
                        radius = Mathf.Sin(time) * distance;
                        height = -Mathf.Cos(time) * distance;
                    }
                    else if (HasFlag(type, Types.Lower))
                    {
                        // Knees are spread sideways by 2 times _jumping with opposite signs per
                        // side, and radius drops by _run.
                        offset += (HasFlag(type, Types.Left) ? _jumping : -_jumping) * 2f;
                        radius -= _run;
                    }

                    if (HasFlag(type, Types.Lower))
                    {
                        // Negative heights are clamped so the foot never goes below rest, then a
                        // lift is added; Mathf.Lerp clamps its factor, so backward motion adds no
                        // lift. At _jumping 1 all leg motion fades to zero.
                        height = Math.Max(0f, height * (1f + _run));
                        height += Mathf.Lerp(0f, Mathf.Sin(Mathf.Sin(time) * -Mathf.PI * 0.5f + Mathf.PI) * 0.5f, distance);
                        radius = radius * (2f + _run * 3f) + _run * 2f;
                        height *= 1f - _jumping;
                        radius *= 1f - _jumping;
                    }
                    else if (!HasFlag(type, Types.Pole))
                    {
                        // Holding a gun shrinks the swing to a quarter and adds a fixed pose:
                        // right hand (-3, 1, 0), left hand (5, 4, 2), plus _distance clamped to
                        // 0..1 on radius.
                        if (_holdingGun)
                        {
                            offset *= 0.25f;
                            radius *= 0.25f;
                            height *= 0.25f;
                            if (HasFlag(type, Types.Right))
                            {
                                offset += -3f;
                                radius += 1f;
                                height += 0f;
                            }
                            else
                            {
                                offset += 5f;
                                radius += 4f;
                                height += 2f;
                            }
                            radius += Mathf.Clamp01(_distance);
                        }
                        else
                        {
                            radius *= 0.15f;
                            radius += _run * 1f;
                            // Unarmed hands sit 0.66 out from the body with a small double-rate
                            // swing, mirrored for the left hand; at full run they drop by 4.9 and
                            // bounce with the absolute sine.
                            offset = Mathf.Cos(2f * time) * -0.1875f * distance + 0.66f;
                            offset = offset * (1 - _run) + offset * (_run * 1f);
                            height = height * (1 - _run) + (Mathf.Abs(Mathf.Sin(time)) * 3f * distance - 4.9f) * _run;
                            if (HasFlag(type, Types.Left))
                            {
                                offset *= -1f;
                            }
                        }
                    }
                }

                if (float.IsNaN(offset))
                {
                    offset = 0;
                }

                // Values map to local x, y, z as offset, radius, height and scale by 0.0025 ×
                // _scale, e.g. radius 2 at scale 1 moves 0.005 units.
                bone.transform.localPosition = GetOffsetPosition(bone, new Vector3(offset, radius, height) * 0.0025f * _scale);
                if (HasFlag(type, Types.Lower) && !HasFlag(type, Types.Center))
                {
                    // Feet and knees pitch between 0 and 40 degrees at _distance 1, flattening as
                    // _jumping reaches 1.
                    bone.transform.localEulerAngles = GetOffsetRotation(bone, new Vector3((Mathf.Sin(time) * 20f * distance + 20f) * (1f - _jumping), 0f, 0f));
                }
            }
            else
            {
                // Toes only rotate: cos(t - π/2) equals sin t, so yaw swings between 0 and 90 ×
                // _distance degrees.
                bone.transform.localEulerAngles = GetOffsetRotation(bone, new Vector3(0f, (Mathf.Cos(time - Mathf.PI * 0.5f) + 1f) * 0.5f * 90f * distance, 0f));
            }
        }
    }

    private bool HasFlag(Types type1, Types type2)
    {
        // True only when every bit of type2 is set in type1.
        return (type1 & type2) == type2;
    }

    private Vector3 GetOffsetPosition(GameObject go, Vector3 offset)
    {
        return _startPositions[go] + offset;
    }

    private Vector3 GetOffsetRotation(GameObject go, Vector3 offset)
    {
        return _startRotations[go] + offset;
    }

    public void SetRunning(bool b)
    {
        float value = b ? 1f : 0f;
        // Eases _run toward 0 or 1 by 10 × deltaTime of the gap per call, e.g. 20 percent at 50
        // frames per second.
        _run += (value - _run) * Time.deltaTime * 10f;
    }

    public void SetSpeed(float speed)
    {
        // Both fields are set directly with no smoothing; Range limits only the inspector, not
        // values set here.
        _runSpeed = speed;
        _distance = speed;
    }

    public void SetIncline(float incline)
    {
        // Eases toward 2.5 percent of the given incline at the same rate as SetRunning.
        _incline += (incline * 0.025f - _incline) * Time.deltaTime * 10f;
    }

    public void SetShooting(bool shooting)
    {

    }

    public void SetJumping(bool jumping)
    {
        // Jumping eases toward 1 while true but drops to 0 at once when false.
        if (jumping)
        {
            _jumping += (1f - _jumping) * Time.deltaTime * 10f;
        }
        else
        {
            _jumping = 0f;
        }
    }
}
