/*
 * Holds tuning values for the fluid simulation in an asset made from the Create menu. Each value
 * is a private serialized field set in the inspector and read through a get-only property. Code
 * can therefore read these values at run time but cannot change them.
 */
using UnityEngine;

namespace Fluid
{
    [CreateAssetMenu(fileName = "FluidSimulationSo", menuName = "Bubble/FluidSimulationSo", order = 0)]
    public class FluidSimulationSo : ScriptableObject
    {
        public float Gravity
        {
            get
            {
                return gravity;
            }
        }

        public float CollisionDamping
        {
            get
            {
                return collisionDamping;
            }
        }

        public float DensitySampleRadius
        {
            get
            {
                return densitySampleRadius;
            }
        }

        public float TargetDensity
        {
            get
            {
                return targetDensity;
            }
        }

        public float DensityForceMul
        {
            get
            {
                return densityForceMul;
            }
        }

        public float ViscosityForceMul
        {
            get
            {
                return viscosityForceMul;
            }
        }

        public float ParticleSize
        {
            get
            {
                return particleSize;
            }
        }

        public int HorizontalNums
        {
            get
            {
                return horizontalNums;
            }
        }

        public int VerticalNums
        {
            get
            {
                return verticalNums;
            }
        }

        public float Spacing
        {
            get
            {
                return spacing;
            }
        }

        public float ClearPower
        {
            get
            {
                return clearPower;
            }
        }
        
        public int Iteration
        {
            get
            {
                return iteration;
            }
        }

        public float Vel2ForceMul
        {
            get
            {
                return vel2ForceMul;
            }
        }

        public float Vel2ForceThreshold
        {
            get
            {
                return vel2ForceThreshold;
            }
        }

        [SerializeField]
        private float gravity;

        /// <summary>
        /// Range only bounds the inspector slider; a value assigned any other way is not checked
        /// against it.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float collisionDamping = 0.9f;

        [Range(0.2f, 1.2f)]
        [SerializeField]
        private float densitySampleRadius = 0.6f;

        [Range(0f, 60f)]
        [SerializeField]
        private float targetDensity = 5f;

        [SerializeField]
        private float densityForceMul = 8f;

        [SerializeField]
        private float viscosityForceMul = 0.2f;

        [SerializeField]
        private float particleSize = 0.08f;

        [SerializeField]
        private int horizontalNums = 48;

        [SerializeField]
        private int verticalNums = 48;

        [SerializeField]
        private float spacing = 1;

        [SerializeField]
        [Range(0f, 1f)]
        private float clearPower = 0.02f;

        /// <summary>
        /// Integer slider from 1 to 10, with a default of 9.
        /// </summary>
        [SerializeField]
        [Range(1, 10)]
        private int iteration = 9;

        [SerializeField]
        private float vel2ForceMul = 10f;

        [SerializeField]
        private float vel2ForceThreshold = 2f;
    }
}
