/*
 * Adds hover lift to Mover movement: after each Move, a ray cast straight down looks for
 * scenario-tagged ground closer than 3 units and pushes the body upward.
 */
using UnityEngine;

namespace Quadavik.Shooter.Common
{
    public class Floater : Mover
    {
        protected override void Move(Vector3 moveVector)
        {
            base.Move(moveVector);

            RaycastHit hit;
            if (Physics.Raycast(new Ray(transform.position, Vector3.down), out hit) == true)
            {
                float distance = Vector3.Distance(hit.point, transform.position);
                if (hit.collider.CompareTag("Scenario") == true && distance < 3)
                {
                    // InverseLerp(3,0,d) is 0 at 3 units and 1 at contact, so the lift grows as
                    // the gap closes.
                    _rb.velocity += Vector3.up * Time.deltaTime * 50 * Mathf.InverseLerp(3f, 0, distance);
                }
            }
        }
    }
}
