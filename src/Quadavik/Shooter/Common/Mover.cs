/*
 * Base class for bodies that walk and take damage. Start caches the Rigidbody and terrain layer
 * and builds a child life bar. Subclasses call Move each frame, which blends toward the requested
 * velocity plus any accumulated push, using IsGrounded to decide how firmly. IsGrounded casts
 * random rays at the terrain at most once per frame. It also deals damage on ground whose vertex
 * colours mark it toxic, and clamps the body above a floor when no ray hits. Damage lowers life,
 * pushes and tilts the body, updates the bar and raises OnDamage and OnKill.
 */
using UnityEngine;
using Quadavik.Shooter.Player;

namespace Quadavik.Shooter.Common
{
    public class Mover : MonoBehaviour, IDamageable
    {
        [SerializeField]
        protected float _speed = 15;

        /// <summary>
        /// Life is on a 0–100 scale; the life bar shows it as _life/100.
        /// </summary>
        protected float _life = 100;

        protected Vector3 _jumpVector = Vector3.up;
        public System.Action OnKill;
        protected System.Action OnDamage;
        public System.Action<bool> OnShot;

        protected LayerMask _terrainMask;

        protected bool _dead = false;

        /// <summary>
        /// Together with _lastGrounded, caches the ground check so the rays are cast only once per
        /// frame.
        /// </summary>
        protected int _lastRecalculation;
        protected bool _lastGrounded;

        protected ProgressBarScript _lifeBar;

        protected Rigidbody _rb;

        /// <summary>
        /// Set by the collision callbacks and cleared by IsGrounded, so a contact counts for one
        /// check only.
        /// </summary>
        protected bool _touchingGround;

        /// <summary>
        /// Pushes add up here until the next Move uses them and resets them to zero.
        /// </summary>
        protected Vector3 _pushVector;

        private Vector3 _velocityDamp;

        protected virtual void Start()
        {
            _terrainMask = LayerMask.GetMask("Terrain");
            _rb = GetComponent<Rigidbody>();

            var lifebar = new GameObject("Lifebar");
            lifebar.transform.parent = transform;
            lifebar.transform.localPosition = Vector3.up * 2;
            _lifeBar = lifebar.AddComponent<ProgressBarScript>();

            if(this is PlayerController)
            {
                _lifeBar.SetColor(Color.cyan);
            }

            _lifeBar.SetScale(0.2f);
        }

        // Update is called once per frame
        protected virtual void Update()
        {

        }

        public bool IsDead()
        {
            return _dead;
        }

        protected virtual void Move(Vector3 moveVector)
        {

            // Smooths toward the push plus moveVector times _speed over about 0.125 s; for
            // example, a unit moveVector with speed 15 targets 15 units per second.
            Vector3 targetVelocity = Vector3.SmoothDamp(_rb.velocity, _pushVector + moveVector * _speed, ref _velocityDamp, 0.125f);
            _pushVector = Vector3.zero;
            // Vertical velocity is kept, so gravity and jumps are not damped.
            targetVelocity.y = _rb.velocity.y;
            if (IsGrounded())
            {
                _rb.velocity = targetVelocity;
                return;
            }

            // In the air, velocity moves only 10% of the way toward the target on each call, which
            // limits air control.
            _rb.velocity = Vector3.Lerp(_rb.velocity, targetVelocity, 0.1f);

        }

        protected bool IsGrounded()
        {
            bool newtouchingGround = _touchingGround;
            _touchingGround = false;

            // A second call in the same frame reuses the cached result, ORed with any contact
            // recorded since.
            if (_lastRecalculation == Time.frameCount)
            {
                return newtouchingGround || _lastGrounded;
            }

            _lastRecalculation = Time.frameCount;

            _lastGrounded = false;

            RaycastHit hit;

            for (int i = 0; i < 10; i++)
            {
                // Each ray points down, tilted by a random offset of length 0.75. Up to 10 rays
                // are tried, and the first one that hits decides the result.
                Vector3 direction = Vector3.down + UnityEngine.Random.rotation * Vector3.down * 0.75f;

                if (Physics.Raycast(new Ray(transform.position, direction), out hit, Mathf.Infinity, _terrainMask))
                {
                    MeshCollider other = hit.collider as MeshCollider;

                    var distance = transform.position.y - hit.point.y;
                    // The body counts as grounded when touching, or when it is less than 1.25
                    // units above the hit point.
                    _lastGrounded = newtouchingGround || distance < 1.25f;

                    if (_lastGrounded && other != null)
                    {
                        var mesh = other.sharedMesh;
                        var index = mesh.triangles;
                        var colors = mesh.colors;
                        // The three vertex colours of the hit triangle are found through the
                        // triangle index list, three entries per triangle.
                        var colorA = colors[index[hit.triangleIndex * 3]];
                        var colorB = colors[index[hit.triangleIndex * 3 + 1]];
                        var colorC = colors[index[hit.triangleIndex * 3 + 2]];

                        // Toxicity is ((1 − blue sum) × green sum)^10, with each sum clamped to
                        // 0–1. The tenth power keeps the 0.1 threshold for strongly green,
                        // blue-free ground: a product of 0.8 gives 0.107, but 0.79 gives 0.095.
                        var toxic = Mathf.Pow((1 - Mathf.Clamp01( colorA.b + colorB.b + colorC.b)) * Mathf.Clamp01(colorA.g + colorB.g + colorC.g) , 10);
                        var particle = GetComponent<ParticleSystem>();
                        if (toxic > 0.1f)
                        {
                            // Fire damage of up to 10 per second, with the particle system playing
                            // only while the ground is toxic.
                            Damage(10 * toxic * Time.deltaTime, Vector3.up, 0, DamageType.Fire);
                            if (particle != null && particle.isPlaying == false)
                            {
                                particle.Play();
                            }
                        }
                        else if (particle != null && particle.isPlaying == true)
                        {
                            particle.Stop();
                        }
                    }

                    return _lastGrounded;
                }
                else
                {
                    // A miss clears every ground flag, including the contact read above.
                    _lastGrounded = _touchingGround = newtouchingGround = false;
                }
            }
            // Reached only after all 10 rays miss. Below y 0.4 the body is snapped to that height
            // and its fall is stopped.
            float outOfBounds = 0.4f;
            //If we reach this point of the code, we are out of bounds
            if (transform.position.y < outOfBounds)
            {
                var pos = transform.position;
                pos.y = outOfBounds;
                transform.position = pos;
                var vel = _rb.velocity;
                vel.y = 0;
                _rb.velocity = vel;
            }

            return _lastGrounded;
        }

        public void Push(Vector3 pushVector)
        {
            // Each single push is limited to a magnitude of 400, but several pushes in one frame
            // still add up.
            _pushVector += Vector3.ClampMagnitude(pushVector,  400);
        }

        public virtual bool Damage(float damage, Vector3 direction, float kickback, DamageType type = DamageType.Bullet)
        {
            //Do NOT use ?. here , not compatible with our object comparison wrapper
            //If equal null with ?.
            //it will never call our overrice
            if (_life <= 0)
            {
                _dead = true;
                return false;
            }

            // A body that is already dead returns false above and ignores further damage.
            _life -= damage;
            if(_rb != null)
            {
                // Knockback is horizontal only. The body also tilts about a point half a unit
                // above its position by −tanh(kickback × 0.02) × 20 degrees. A kickback of 20
                // gives about −7.6°, and large kickbacks approach −20°.
                Vector3 kb = direction;
                kb.y = 0;
                Push(kb.normalized * kickback);
                transform.RotateAround(transform.position - Vector3.down * 0.5f, Vector3.Cross(kb, Vector3.up), (float)(-System.Math.Tanh(kickback * 0.02) * 20));
            }

            if (_lifeBar != null)
            {
                _lifeBar.SetPercentage(_life / 100f);
            }

            if(OnDamage != null)
            {
                OnDamage();
            }

            if (_life <= 0)
            {
                _dead = true;
                if(OnKill != null)
                {
                    OnKill();
                }
                
                if(_lifeBar != null)
                {
                    _lifeBar.gameObject.SetActive(false);
                }

                // An explosion that overkills by more than 10 bursts the body. The player is only
                // deactivated, while others are destroyed. Any other death unfreezes rotation and
                // adds a random spin.
                if(type == DamageType.Explosion && _life < -10)
                {
                    var particle = Instantiate(Resources.Load<GameObject>("Particles/BloodExplosion"));
                    particle.transform.position = transform.position;
                    if(GetType() == typeof(PlayerController))
                    {
                        this.gameObject.SetActive(false);
                    }
                    else
                    {
                        Destroy(this.gameObject);
                    }
                }
                else if(_rb != null)
                {
                    _rb.freezeRotation = false;
                    _rb.angularVelocity = UnityEngine.Random.onUnitSphere;
                }
            }

            return true;
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.collider.CompareTag("Scenario") == true)
            {
                Vector3 normal = Vector3.zero;

                // The contact normals are summed and normalized into _jumpVector; leaving the
                // scenario resets it to straight up.
                foreach (var contact in other.contacts)
                {
                    normal += contact.normal;
                }

                _jumpVector = normal.normalized;


                _touchingGround = true;
            }
        }

        private void OnCollisionExit(Collision other)
        {
            if (other.collider.CompareTag("Scenario") == true)
            {
                _jumpVector = Vector3.up;
                _touchingGround = false;
            }
        }

        public virtual float GetDamageMultiplier()
        {
            return 1;
        }

    }
}
