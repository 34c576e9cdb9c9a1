/*
 * Holds a serialized point count, 20 by default, read through PointAmount.
 */
using UnityEngine;

namespace Bubble.Level.Components
{
    public class InsBubblePos:MonoBehaviour
    {
        [SerializeField] private int pointAmount = 20;
        public int PointAmount => pointAmount;
    }
}
