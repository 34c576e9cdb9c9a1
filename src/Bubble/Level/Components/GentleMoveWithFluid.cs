/*
 * Makes an object drift with the level's fluid. FixedUpdate samples the fluid force at the local
 * position, over a radius of half the sprite's width. Each frame, LateUpdate eases the rotation
 * back to identity and eases the sprite child toward an offset that grows with that force.
 */
using Bubble.Utility;
using UnityEngine;

namespace Bubble.Level.Components
{
    public class GentleMoveWithFluid : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private float accel = 2f;
        [SerializeField] private float posOffsetMul = 0.04f;
        private Vector2 _fluidForce;
        private FluidSimulation _currentLevelFluid;

        private void Awake()
        {
            _currentLevelFluid = FindAnyObjectByType<Level>().Fluid;
        }

        private void FixedUpdate()
        {
            _fluidForce = _currentLevelFluid.GetForceAt(transform.localPosition,spriteRenderer.localBounds.size.x/2);
        }
        
        private void LateUpdate()
        {
            transform.rotation = Quaternion.Lerp(transform.rotation,Quaternion.identity, Time.deltaTime * accel);
            
            // The force is rotated by minus the fluid's z angle and scaled by posOffsetMul, e.g. a
            // force of length 10 gives an offset of length 0.4.
            spriteRenderer.transform.localPosition = Vector3.Lerp(spriteRenderer.transform.localPosition
                , _fluidForce.Rotate(-_currentLevelFluid.transform.rotation.eulerAngles.z) * posOffsetMul, Time.deltaTime * accel);
        }
    }
}
