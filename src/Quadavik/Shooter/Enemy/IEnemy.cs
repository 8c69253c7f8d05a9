using UnityEngine;

namespace Quadavik.Shooter.Enemy
{
    /// <summary>
    /// Marks the enemy kinds, so they can be found among the movers and tinted per wave.
    /// </summary>
    public interface IEnemy
    {
        void SetColor(Color color);
    }
}
