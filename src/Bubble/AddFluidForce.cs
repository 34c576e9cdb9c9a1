/*
 * Pushes the bubble's Rigidbody2D each physics step with a force sampled from the current level's
 * fluid. The bubble's local position is rotated into the fluid's unrotated frame and sampled there
 * over the circle collider's radius. The result is rotated back by the fluid's rotation before it
 * is applied.
 */
using Bubble.Utility;
using Fluid;
using UnityEngine;

namespace Bubble
{
    /// <summary>
    /// 气泡受力相关计算
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(CircleCollider2D))]
    public class AddFluidForce : MonoBehaviour
    {
        private Rigidbody2D _body;
        private CircleCollider2D _circleCollider;
        private Vector2 _force;
        private FluidSimulation _currentLevelFluid;

        private void Awake()
        {
            _body = GetComponent<Rigidbody2D>();
            _circleCollider = GetComponent<CircleCollider2D>();
        }

        private void FixedUpdate()
        {
            // 这边传世界坐标到关卡中的流体中，返回的是世界坐标下受力
            // 传入对象的坐标要是相对原点的偏移位置，而不是世界坐标
            // 防止关卡有旋转时，位置不匹配
            if (Level.SelectLevel.Instance.EnterLeveling)
            {
                // No fluid force is applied while a level is being entered.
                return;
            }

            _currentLevelFluid = Level.SelectLevel.Instance.CurrentLevel.Fluid;
            // Example: with the fluid rotated 90 degrees, the position is rotated by -90 before
            // sampling and the returned force by +90 after.
            var force = _currentLevelFluid.GetForceAt(((Vector2)transform.localPosition).Rotate(-_currentLevelFluid.transform.rotation.eulerAngles.z), _circleCollider.radius)
                .Rotate(_currentLevelFluid.transform.rotation.eulerAngles.z);
            _body.AddForce(force);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + (Vector3)_force);
        }
    }
}
