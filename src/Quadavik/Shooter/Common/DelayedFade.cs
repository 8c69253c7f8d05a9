/*
 * Counts the object's age every frame; once it reaches _maxAge (10 seconds unless changed by a
 * subclass or SetMaxAge), raises OnEndLife and destroys the game object.
 */
using UnityEngine;

namespace Quadavik.Shooter.Common
{
    public class DelayedFade : MonoBehaviour
    {
        protected float _maxAge = 10f;

        private float _age;

        public System.Action OnEndLife;

        protected virtual void Update()
        {
            _age += Time.deltaTime;

            if(_age >= _maxAge)
            {
                if (OnEndLife != null)
                {
                    OnEndLife();
                }
                Destroy(this.gameObject);
            }
        }

        public void SetMaxAge(float maxAge)
        {
            _maxAge = maxAge;
        }
    }
}
