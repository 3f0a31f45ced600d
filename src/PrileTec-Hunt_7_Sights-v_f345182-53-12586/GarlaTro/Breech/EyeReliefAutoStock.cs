/*
 * Reports whether the player's head is on the scope: no farther than EngageDistance from EyePoint
 * and turned no more than EngageAngle from its forward, with both limits inclusive. With the
 * defaults, a head 0.05 m off at 10° counts.
 */
using FistVR;
using UnityEngine;

namespace GarlaTro.Breech
{
    public class EyeReliefAutoStock : MonoBehaviour
    {
        [Tooltip("Where the player's eye sits when looking through the scope; its forward is the scope's line of sight.")]
        public Transform EyePoint;
        [Tooltip("How far (in meters) the head may be from the eye point and still count as on the scope.")]
        public float EngageDistance = 0.08f;
        [Tooltip("How far (in degrees) the head may turn from the scope's line of sight and still count as on the scope.")]
        public float EngageAngle = 15f;

        public bool IsEngaged
        {
            get
            {
                Transform head = GM.CurrentPlayerBody.Head;
                return Vector3.Distance(head.position, EyePoint.position) <= EngageDistance
                       && Vector3.Angle(head.forward, EyePoint.forward) <= EngageAngle;
            }
        }
    }
}
