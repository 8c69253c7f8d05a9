/*
 * Drives a single projectile from setup to impact. A caller configures it through SetWeapon,
 * SetOwner and SetForward. Bullets without gravity are stepped each Update by Move, which raycasts
 * ahead along the forward direction; gravity bullets are carried by a non-kinematic Rigidbody.
 * Every touch, whether from that raycast, a trigger or a collision, goes through OnTouch into
 * Explode, which picks an effect, applies damage and destroys the bullet. SetWeapon must run
 * before the first Update or SetForward, because both read _weapon without a null check.
 */
using UnityEngine;
using Quadavik.Shooter.Cam;
using Quadavik.Shooter.Enemy;
using System.Linq;

namespace Quadavik.Shooter.Common
{
    public class BulletBehaviour : DelayedFade
    {
        private Shooter _owner;
        private bool _player;
        private Rigidbody _rb;
        private Weapon _weapon;
        private bool _homing;

        private Vector3 _turnDamp;
        private LayerMask _hitLayer;

        /// <summary>
        /// Static, so it is shared by all bullets: only the first bullet to hit something in a
        /// frame plays a hit sound.
        /// </summary>
        private static int _lastHitFrame;

        private void Start()
        {
            // When the DelayedFade lifetime runs out, the bullet explodes against its own collider
            // instead of vanishing silently.
            OnEndLife += OnDeath;
        }

        protected override void Update()
        {
            base.Update();

            // Gravity bullets are moved by physics, so only the others are advanced by hand, one
            // full frame step at a time.
            if (!_weapon.DoesUseGravity())
            {
                Move(1);
            }
        }

        private void OnDeath()
        {
            Explode(GetComponent<Collider>());
        }

        public void SetOwner(Shooter owner)
        {
            _owner = owner;
            transform.position = _owner.GetProjectileOrigin();
            // This flag selects the raycast layers below and, through IsPlayerBullet, tells
            // enemies which bullets to dodge.
            _player = owner is Player.PlayerController;

            if (_player)
            {
                // Player bullets test terrain and enemies; enemy bullets test terrain and the
                // player. The masks are combined with a bitwise OR.
                _hitLayer = LayerMask.GetMask("Terrain") | LayerMask.GetMask("Enemy");
            }
            else
            {
                _hitLayer = LayerMask.GetMask("Terrain") | LayerMask.GetMask("Player");
            }

        }

        private void OnTriggerEnter(Collider other)
        {
            OnTouch(other);
        }

        private void OnCollisionEnter(Collision other)
        {
            OnTouch(other.collider);
        }

        private void OnTouch(Collider other)
        {
            // A bullet never hits the transform of the shooter that fired it; with no owner,
            // anything counts.
            if (_owner == null || other.transform != _owner.transform)
            {
                // Gravity bullets bounce off surfaces that cannot take damage and explode only on
                // a damageable target, or at the end of their life.
                if (!_weapon.DoesUseGravity() || other.GetComponent<IDamageable>() != null)
                {
                    Explode(other);
                }
            }
        }

        private void Explode(Collider other)
        {

            GameObject particles = null;


            // Branch order matters: an explosive weapon explodes whatever it touched,
            // scenario-tagged colliders get dirt, and only then is a damageable target hit
            // directly.
            if (_weapon.IsExplosive() == true)
            {
                particles = Instantiate(Resources.Load("Particles/Explosion")) as GameObject;
                particles.transform.forward = Vector3.up;
                SplashDamage();
                FindObjectOfType<CameraController>().AddJitter(0.1f, transform.position);
            }
            else if (other.CompareTag("Scenario"))
            {
                particles = Instantiate(Resources.Load("Particles/Dirt")) as GameObject;
                particles.transform.forward = -transform.forward;
            }
            else
            {
                FindObjectOfType<CameraController>().AddJitter(0.001f, transform.position);
                IDamageable damageable = other.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    PlayHit();

                    particles = Instantiate(Resources.Load("Particles/Blood")) as GameObject;
                    particles.transform.forward = -transform.forward;

                    // For example, a weapon damage of 15 with an owner multiplier of 2 deals 30;
                    // an ownerless bullet uses a multiplier of 1.
                    float damage = _weapon.GetDamage() * (_owner == null ? 1 : _owner.GetDamageMultiplier());
                    damageable.Damage(damage, transform.forward, 20);
                }
            }

            if (particles != null)
            {
                // On a MeshCollider the effect is placed at the bullet's own position, because
                // Unity's ClosestPoint supports only convex mesh colliders.
                if (other is MeshCollider)
                {
                    particles.transform.position = transform.position;
                }
                else
                {
                    particles.transform.position = other.ClosestPoint(transform.position);
                }
            }

            // All branches end here, so each bullet hits at most once.
            Destroy(gameObject);
        }

        private void PlayHit()
        {
            if (_lastHitFrame >= Time.frameCount)
            {
                return;
            }

            _lastHitFrame = Time.frameCount;
            GameObject instance = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/SoundPlayer"));
            instance.transform.position = transform.position;
            instance.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            instance.GetComponent<RandomAudio>().SetClips(new AudioClip[1] { _weapon.GetHitSound() });
        }

        private void SplashDamage()
        {

            //Check if we have a terrain, if we do, deform it
            var terrain = FindObjectOfType<TerrainGenerator>();

            if (terrain != null)
            {
                terrain.AddHole(transform.position);
            }



            //For all moveable objects, deal splash damage to them
            Mover[] moveables = FindObjectsOfType<Mover>();
            foreach (Mover mover in moveables)
            {
                Vector3 direction = mover.transform.position - transform.position;
                // Distance is measured in units of five. The multiplier is 1/(d+0.5)² capped at 1,
                // minus 0.1, and never below zero. At 0 units it is 0.9, at 5 units (d=1) it is
                // 1/2.25−0.1 ≈ 0.34, and it reaches zero at about 13.3 units.
                float distance = Vector3.Distance(transform.position, mover.transform.position) / 5f;
                float multiplier = Mathf.Max(0, 1f / System.Math.Max(1f, Mathf.Pow(Mathf.Abs(distance) + 0.5f, 2)) - 0.1f );
                float damage = _weapon.GetDamage() * (_owner == null ? 1 : _owner.GetDamageMultiplier());
                // The owner takes no damage from its own blast but is still knocked back, because
                // the kickback does not depend on this value.
                float finalDamage = (_owner == null || mover.gameObject != _owner.gameObject) ? multiplier * damage : 0;
                mover.Damage(finalDamage, direction, multiplier * 150, DamageType.Explosion);
            }
        }

        public void Move(float percentage)
        {
            if (_homing)
            {
                // Homing turns only toward enabled enemies within 45 degrees of the current
                // heading, picking the one at the smallest angle.
                float closestAngle = 45;
                Vector3 bestDirection = transform.forward;

                var enemies = FindObjectsOfType<Mover>().OfType<IEnemy>().ToArray();
                foreach (IEnemy enemy in enemies)
                {
                    Mover mover = enemy as Mover;
                    if (mover.enabled == false)
                    {
                        continue;
                    }

                    Vector3 direction = (mover.transform.position - transform.position).normalized;
                    float angle = Vector3.Angle(transform.forward, direction);
                    if (angle < closestAngle)
                    {
                        bestDirection = direction;
                        closestAngle = angle;
                    }
                }

                // Slerp turns the heading a fraction of the way each frame, so homing bullets
                // curve instead of snapping.
                transform.forward = Vector3.Slerp(transform.forward, bestDirection, Time.deltaTime * 4);
            }

            Vector3 nextPosition = transform.forward * Time.deltaTime * _weapon.GetBulletSpeed() * percentage;

            RaycastHit hit;
            // The ray is 10% longer than the step, but only hits closer than the step count. A hit
            // in that margin is left for the next frame's check.
            if(Physics.Raycast(new Ray(transform.position, nextPosition), out hit, nextPosition.magnitude*1.1f , _hitLayer))
            {
                if(Vector3.Distance(transform.position, hit.point) < nextPosition.magnitude)
                {
                    OnTouch(hit.collider);
                    return;
                }
            } 

            transform.position += nextPosition;
        }

        public bool IsPlayerBullet()
        {
            return _player;
        }

        public Rigidbody GetRigidbody()
        {
            // Adds a Rigidbody if none exists and caches it in _rb.
            var rigidbody = gameObject.GetComponent<Rigidbody>();

            if (rigidbody == null)
            {
                rigidbody = gameObject.AddComponent<Rigidbody>();
            }

            _rb = rigidbody;
            return _rb;
        }

        public void SetForward(Vector3 direction)
        {

            transform.forward = direction;
            if (_weapon.DoesUseGravity())
            {
                // Gravity bullets start at half the weapon's bullet speed along the aim direction.
                GetRigidbody().velocity = direction * _weapon.GetBulletSpeed() * 0.5f;
            }
            
        }

        public void SetWeapon(Weapon weapon)
        {
            _weapon = weapon;
            var collider = gameObject.GetComponent<Collider>();
            // float.Epsilon is the smallest positive float.
            GetRigidbody().mass = float.Epsilon;
            if (_weapon.DoesUseGravity())
            {
                // Gravity bullets live 2 seconds and bounce fully off surfaces. They collide
                // physically rather than as triggers, so OnCollisionEnter reaches OnTouch.
                _maxAge = 2f;
                GetRigidbody().isKinematic = false;
                collider.isTrigger = false;
                PhysicMaterial mat = new PhysicMaterial();
                mat.bounceCombine = PhysicMaterialCombine.Multiply;
                mat.bounciness = 1;
                collider.material = mat;
            }
            else
            {
                // Non-gravity bullets are kinematic triggers moved by Move; their contacts arrive
                // through OnTriggerEnter.
                GetRigidbody().isKinematic = true;
                collider.isTrigger = true;
            }


        }

        public Weapon GetWeapon()
        {
            return _weapon;
        }

        public void Clear()
        {
            // Unsubscribing first lets the bullet be removed without going through Explode.
            OnEndLife -= OnDeath;
            Destroy(gameObject);
        }

        public void SetHoming(bool homing)
        {
            _homing = homing;
        }
    }
}
