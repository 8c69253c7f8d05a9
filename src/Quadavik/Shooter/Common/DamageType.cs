namespace Quadavik.Shooter.Common
{
    public enum DamageType
    {
        Bullet,
        Explosion,
        Fire
    }
}
