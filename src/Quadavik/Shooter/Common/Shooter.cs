using UnityEngine;

namespace Quadavik.Shooter.Common
{
    /// <summary>
    /// A Mover that fires its current weapon, at most once per weapon rate and while it has ammo.
    /// </summary>
    public class Shooter : Mover
    {
        protected Weapon _weapon;
        protected Weapon[] _weapons;

        /// <summary>
        /// Seconds since the last shot.
        /// </summary>
        protected float _lastShotTime;

        [SerializeField]
        protected float _jumpStrength = 8f;

        protected override void Update()
        {
            base.Update();
            _lastShotTime += Time.deltaTime;
        }

        public void SetWeapon(Weapon weapon)
        {
            _weapon = weapon;
        }

        public Weapon GetCurrentWeapon()
        {
            return _weapon;
        }

        public virtual Vector3 GetProjectileOrigin()
        {
            return transform.position;
        }

        /// <summary>
        /// Sends the given bullet, and for a weapon of several bullets as many more, each turned
        /// at random within the spread. When the weapon can't fire yet, the bullet is cleared
        /// without exploding.
        /// </summary>
        protected bool Shoot(Vector3 direction, BulletBehaviour bullet)
        {
            if (_lastShotTime < _weapon.GetRate() || !_weapon.HasEnoughAmmo())
            {
                bullet.Clear();
                if (OnShot != null)
                {
                    OnShot(false);
                }
                return false;
            }

            _weapon.UseAmmo();
            _lastShotTime = 0;

            Send(bullet, direction);
            for (int i = 1; i < _weapon.GetBullets(); i++)
            {
                GameObject obj = _weapon.InstantiateProjectile();
                obj.layer = bullet.gameObject.layer;
                BulletBehaviour extra = obj.AddComponent<BulletBehaviour>();
                extra.SetWeapon(_weapon);
                Send(extra, direction);
            }

            if (OnShot != null)
            {
                OnShot(true);
            }
            return true;
        }

        private void Send(BulletBehaviour bullet, Vector3 direction)
        {
            bullet.SetOwner(this);
            bullet.SetForward((direction + Random.insideUnitSphere * _weapon.GetSpread()).normalized);
            bullet.SetHoming(_weapon.IsHoming());
        }
    }
}
