/*
 * Holds the tuning numbers for a bubble's soft body as a ScriptableObject asset, each a serialized
 * private field exposed through a read-only property; the bubble template in Scene sets its
 * rigidbody mass to the radius plus MassOffset, 0.32 + 0.5 = 0.82 with the defaults.
 */
using UnityEngine;

namespace Bubble
{
    [CreateAssetMenu(fileName = "BubbleSo", menuName = "Bubble/BubbleSo", order = 0)]
    public class BubbleSo : ScriptableObject
    {
        public float InertiaMul => inertiaMul;
        public float Resistance => resistance;
        public float PointForceMul => pointForceMul;
        public float AverageMul => averageMul;
        public float Point2BodyForceMul => point2BodyForceMul;
        public float TangentLength => tangentLength;
        public float Width => width;
        public float MassOffset => massOffset;

        [SerializeField] private float inertiaMul = 0.05f;          // 惯性对点的影响
        [SerializeField] private float resistance = 2f;         // 点运动的阻力
        [SerializeField] private float pointForceMul = 40f;        // 点回到半径的力
        [SerializeField] private float averageMul = 20f;           // 点向两边平均的力
        [SerializeField] private float point2BodyForceMul = 0.1f;  // 边缘碰撞对气泡的力
        [SerializeField] private float tangentLength = 0.1f;
        [SerializeField] private float width = 0.1f;
        [SerializeField] private float massOffset = 0.5f;
    }
}
