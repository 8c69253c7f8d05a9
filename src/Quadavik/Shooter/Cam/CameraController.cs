using Quadavik.Shooter.Player;
using UnityEngine;

namespace Quadavik.Shooter.Cam
{
    /// <summary>
    /// Follows the player from a fixed view, yaw -135 degrees and looking down from above and
    /// behind, leading along the player's look vector, framed per weapon and shaken by explosions.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private float _pitch = 55f;

        [SerializeField]
        private float _yaw = -135f;

        /// <summary>
        /// Distance from the player for each weapon, in the order of the player's weapons.
        /// </summary>
        [SerializeField]
        private float[] _distances = { 22f, 20f, 26f, 30f };

        /// <summary>
        /// World units of shake per unit of jitter.
        /// </summary>
        [SerializeField]
        private float _jitterScale = 10f;

        private PlayerController _player;
        private int _weaponIndex;
        private float _distance;
        private float _jitter;
        private Vector3 _lead;
        private Vector3 _leadDamp;

        private void LateUpdate()
        {
            if (_player == null)
            {
                // There is no player until the terrain activates it.
                _player = FindObjectOfType<PlayerController>();
                if (_player == null)
                {
                    return;
                }
                _distance = _distances[_weaponIndex];
            }

            _lead = Vector3.SmoothDamp(_lead, _player.GetLookVector(), ref _leadDamp, 0.5f);
            _distance = Mathf.Lerp(_distance, _distances[_weaponIndex], Time.deltaTime * 2f);

            transform.rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            Vector3 shake = Random.insideUnitSphere * (_jitter * _jitterScale);
            transform.position = _player.transform.position + _lead - transform.forward * _distance + shake;

            // The shake dies away within about a second.
            _jitter = Mathf.Lerp(_jitter, 0f, Time.deltaTime * 5f);
        }

        /// <summary>
        /// Full strength at the player, weaker with distance and none from 50 units away.
        /// </summary>
        public void AddJitter(float amount, Vector3 position)
        {
            Vector3 center = _player != null ? _player.transform.position : transform.position;
            _jitter += amount * Mathf.InverseLerp(50f, 0f, Vector3.Distance(position, center));
        }

        public void SetWeaponIndex(int index)
        {
            _weaponIndex = index;
        }
    }
}
