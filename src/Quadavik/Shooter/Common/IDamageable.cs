using UnityEngine;

namespace Quadavik.Shooter.Common
{
    /// <summary>
    /// Anything a bullet or an explosion can hurt; returns false when the hit is not taken.
    /// </summary>
    public interface IDamageable
    {
        bool Damage(float damage, Vector3 direction, float kickback, DamageType type = DamageType.Bullet);
    }
}
