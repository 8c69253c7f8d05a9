/*
 * Controls one enemy type that chases, shoots at and steers around the player, then dissolves
 * after death. Start supplies a default weapon if none was set, caches the player and audio
 * source, and hooks a gun sound to OnShot and score plus animation reset to OnKill. Each live
 * Update moves the enemy back to 25 units from the player if it strays past 50, fires within 15
 * units, and builds a steering vector: the direction to the player minus repulsion from other
 * enemies, the player and player bullets. That vector goes to Move, drives the animator, and
 * triggers jumps at nearby scenario walls.
 */
using UnityEngine;
using Quadavik.Shooter.Player;
using System.Linq;
using Quadavik.Shooter.Common;
using Quadavik.Shooter.Game;

namespace Quadavik.Shooter.Enemy
{
    public class GiodaiController : Common.Shooter, IEnemy
    {
        private PlayerController _player;

        [SerializeField]
        private ProceduralAnimator _animator;

        [SerializeField]
        private AudioClip[] _gunClips;
        private AudioSource _audioSource;

        [SerializeField]
        private Renderer _renderer;

        [SerializeField]
        private Renderer _eyeRenderer;

        [SerializeField]
        private float _friendAvoidance = 1;
        [SerializeField]
        private float _bulletAvoidance = 1;
        [SerializeField]
        private float _playerAvoidance = 1;

        private float _deadTime;
        private Color _color;

        protected override  void Start()
        {
            base.Start();

            if(_weapon == null)
            { 
                _weapon = new Weapon(5, 1, 1, false, false, 20f, 5f, 0.02f, false, "Particles/Bullet", int.MaxValue);
            }

            _lastShotTime = _weapon.GetRate();

            _player = FindObjectOfType<PlayerController>();

            _audioSource = GetComponent<AudioSource>();
            _audioSource.loop = false;
            OnShot += fired =>
            {
                if (fired)
                {
                    // A random clip is played only when a shot actually fires.
                    _audioSource.clip = _gunClips[UnityEngine.Random.Range(0, _gunClips.Length)];
                    _audioSource.Play();
                }
            };

            OnKill += () =>
        {
            _animator.SetSpeed(0);
            _animator.SetIncline(0);
            // Each kill adds one point to the score.
            FindObjectOfType<GameManager>().AddScore(1);

        };
        }

        public void SetColor(Color color)
        {
            _color = color;
            _renderer.material.SetColor("_Color", color);
        }

        protected override void Update()
        {
            if(_dead == true)
            {
                _deadTime += Time.deltaTime;
                // The threshold stays at 1 for the first 6 seconds after death, then falls to 0 at
                // 8 seconds, when the object is destroyed.
                float t = Mathf.Clamp01(4 - _deadTime * 0.5f);
                _renderer.material.SetFloat("_DissolveThreshold", t);
                _eyeRenderer.material.SetFloat("_DissolveThreshold", t);
                if(t <= 0)
                {
                    Destroy(gameObject);
                }
                // Dead enemies skip all movement and shooting.
                return;
            }

            base.Update();

            // An inactive player, such as one hidden after an explosive death, is treated like a
            // missing one.
            if (_player != null && _player.gameObject.activeSelf == true)
            {
                float distance = Vector3.Distance(_player.transform.position, transform.position);

                RaycastHit hit;
                // Uses the same ground-snapped point 25 units from the player as the spawner, then
                // recomputes the distance for the checks below.
                if(distance > 50)
                {
                    Vector2 random = UnityEngine.Random.insideUnitCircle;
                    Vector3 originPosition = new Vector3(random.x, 0.1f, random.y);
                    originPosition = _player.transform.position + originPosition.normalized * 25;
                    if (Physics.Raycast(new Ray(originPosition, Vector3.down), out hit, 100f) == true)
                    {
                        transform.position = hit.point + Vector3.up;
                    }
                    else
                    {
                        transform.position = originPosition;
                    }
                    Instantiate(Resources.Load<GameObject>("Particles/EnemySpawn")).transform.position = transform.position;


                    distance = Vector3.Distance(_player.transform.position, transform.position);
                }

                Vector3 direction = _player.transform.position - transform.position;

                // Within 15 units, a configured bullet is created every frame and passed to Shoot;
                // the enemy turns to face the player only when Shoot returns true.
                if (distance < 15)
                {
                    GameObject instantiatedBullet = Instantiate(Resources.Load<GameObject>("Particles/EnemyBullet"));
                    BulletBehaviour bullet = instantiatedBullet.AddComponent<BulletBehaviour>();
                    bullet.SetWeapon(_weapon);
                    bullet.SetForward(direction);
                    instantiatedBullet.layer = LayerMask.NameToLayer("EnemyBullets");
                    if (Shoot(direction.normalized, bullet))
                    {
                        Vector3 dirNormalized = direction;
                        dirNormalized.y = 0;
                        transform.forward = dirNormalized.normalized;
                    }
                }

                IEnemy[] others = FindObjectsOfType<Mover>().OfType<IEnemy>().ToArray();
                foreach(IEnemy enemy in others)
                {
                    var other = enemy as Mover;
                    if(other == this)
                    {
                        continue;
                    }

                    var otherDistance = Vector3.Distance(other.transform.position , transform.position);
                    // Each neighbour pushes away by its offset × 150·f/(n·d²), so the push falls
                    // off as 1/d. With n = 3 and a neighbour 5 units away, the factor is 2, giving
                    // a 10-unit push. The count n includes this enemy itself.
                    direction = direction - (other.transform.position - transform.position) * (150 * _friendAvoidance /(others.Length * Mathf.Pow(otherDistance, 2)));
                }

                // This term scales the pull toward the player by 1 − 50·p/(n·d²). With one enemy
                // and p = 1, the pull reverses inside about 7.07 units, so the enemy backs off.
                direction = direction - (_player.transform.position - transform.position) * (50 * _playerAvoidance / (others.Length * Mathf.Pow(distance, 2)));

                BulletBehaviour[] bullets = FindObjectsOfType<BulletBehaviour>().Where(x => x.IsPlayerBullet() == true).ToArray();

                foreach(BulletBehaviour bullet in bullets)
                {
                    var bulletDistance = Vector3.Distance(bullet.transform.position, transform.position);
                    // Only player bullets repel, each by the same inverse-square rule.
                    direction = direction - (bullet.transform.position - transform.position) * (50 * _bulletAvoidance / (bullets.Length * Mathf.Pow(bulletDistance, 2)));
                }

                // Facing follows horizontal velocity, blended at 10 × deltaTime per frame.
                Vector3 targetDirection = _rb.velocity.normalized;
                targetDirection.y = 0;
                transform.forward = Vector3.Lerp(transform.forward, targetDirection, Time.deltaTime * 10);

                // Scaled by 0.1 and capped at 1.5 before Move multiplies it by speed; for example,
                // a 20-unit vector becomes 2 and is capped to 1.5.
                direction = Vector3.ClampMagnitude(direction * 0.1f, 1.5f);

                Move(direction);

                float speed = _rb.velocity.magnitude * 0.125f;


                // The run animation starts above a velocity of 2 units per second, since speed is
                // 0.125 × velocity.
                if (speed > 0.25f)
                {
                    _animator.SetRunning(true);
                    _animator.SetSpeed(speed);
                }
                else
                {
                    _animator.SetRunning(false);
                }

                // The fourth root of the angle keeps its sign, so a left turn inclines the other way.
                float angle = Vector3.SignedAngle(targetDirection, direction.normalized, Vector3.up);
                _animator.SetIncline(Mathf.Sign(angle) * Mathf.Pow(Mathf.Abs(angle), 0.25f));

                // The enemy jumps only when grounded and facing a scenario surface less than 2
                // units ahead.
                if (IsGrounded() && Physics.Raycast(new Ray(transform.position, transform.forward), out hit))
                {
                    if (hit.collider.CompareTag("Scenario") == true && Vector3.Distance(hit.point,transform.position) < 2 )
                    {
                        _rb.velocity += Vector3.up * _jumpStrength;
                    }
                }
            }
            else
            {
                // Keeps searching for a player until one is found.
                _player = FindObjectOfType<PlayerController>();
            }
        }
    }
}
