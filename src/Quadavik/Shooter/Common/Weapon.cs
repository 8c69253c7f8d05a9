using UnityEngine;

namespace Quadavik.Shooter.Common
{
    /// <summary>
    /// A weapon's numbers, its projectile resource and its ammo, which starts full.
    /// </summary>
    public class Weapon
    {
        private float _damage;
        private float _rate;
        private int _bullets;
        private bool _useGravity;
        private bool _explosive;
        private float _bulletSpeed;
        private float _spread;
        private string _projectile;
        private int _maxAmmo;
        private int _ammo;
        private string _name;
        private bool _homing;

        /// <summary>
        /// rate is the time between shots in seconds and bullets the projectiles of one shot.
        /// kickback and pellets are given by every caller but read by nothing.
        /// </summary>
        public Weapon(float damage, float rate, int bullets, bool useGravity, bool explosive, float bulletSpeed, float kickback, float spread, bool pellets, string projectile, int maxAmmo, string name = "", bool homing = false)
        {
            _damage = damage;
            _rate = rate;
            _bullets = bullets;
            _useGravity = useGravity;
            _explosive = explosive;
            _bulletSpeed = bulletSpeed;
            _spread = spread;
            _projectile = projectile;
            _maxAmmo = maxAmmo;
            _ammo = maxAmmo;
            _name = name;
            _homing = homing;
        }

        public float GetDamage()
        {
            return _damage;
        }

        public float GetRate()
        {
            return _rate;
        }

        public int GetBullets()
        {
            return _bullets;
        }

        public bool DoesUseGravity()
        {
            return _useGravity;
        }

        public bool IsExplosive()
        {
            return _explosive;
        }

        public float GetBulletSpeed()
        {
            return _bulletSpeed;
        }

        public float GetSpread()
        {
            return _spread;
        }

        public bool IsHoming()
        {
            return _homing;
        }

        public string GetName()
        {
            return _name;
        }

        public AudioClip GetHitSound()
        {
            return Resources.Load<AudioClip>("Sounds/Hit");
        }

        public GameObject InstantiateProjectile()
        {
            return Object.Instantiate(Resources.Load<GameObject>(_projectile));
        }

        public bool HasEnoughAmmo()
        {
            return _ammo > 0;
        }

        public int GetCurrentAmmo()
        {
            return _ammo;
        }

        public void UseAmmo()
        {
            _ammo--;
        }

        /// <summary>
        /// Adds up to the maximum; a full weapon refuses, so the ammo box stays.
        /// </summary>
        public bool AddAmmo(int amount)
        {
            if (_ammo >= _maxAmmo)
            {
                return false;
            }

            _ammo = Mathf.Min(_maxAmmo, _ammo + amount);
            return true;
        }

        public void Refill()
        {
            _ammo = _maxAmmo;
        }
    }
}
