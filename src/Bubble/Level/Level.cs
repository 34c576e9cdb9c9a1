/*
 * A level template holding its fluid and width: Enter spawns a pooled bubble at each InsBubblePos
 * child and starts turning, Update then rotates the level about z from the move input, and Quit
 * stops turning and destroys the spawned entities. GetStar counts collected stars and tells
 * SelectLevel the level is passed once the count reaches the number of StarInLel children.
 */
using System;
using Bubble.Level.Components;
using UnityEngine;
using White.Core.Input;

namespace Bubble.Level
{
    /// <summary>
    /// 关卡：流体、星星、初始气泡，进入后随输入旋转
    /// </summary>
    public class Level : MonoBehaviour
    {
        [SerializeField] private FluidSimulation fluid;
        [SerializeField] private float width = 10f;
        [SerializeField] private float turnSpeed = 60f;     // 每秒旋转角度
        private bool _turning;
        private int _starCount;

        public event Action<int> OnGetStar;
        public FluidSimulation Fluid => fluid;
        public float Width => width;
        public int AllStarAmount => GetComponentsInChildren<StarInLel>(true).Length;

        public void GetStar()
        {
            // Listeners get the star's index before it is counted: 0 for the first star.
            OnGetStar?.Invoke(_starCount++);
            // AllStarAmount includes inactive stars; in a two-star level the second call brings
            // the count to 2 and passes the level, and only that exact count does.
            if (_starCount == AllStarAmount)
            {
                SelectLevel.Instance.PassLevel(LevelStatus.Success);
            }
        }

        public void Enter()
        {
            foreach (var pos in GetComponentsInChildren<InsBubblePos>())
            {
                var bubble = BubbleLocate.Instance.Get();
                bubble.transform.position = pos.transform.position;
                bubble.ChangeNum(pos.PointAmount, Vector2.up);
            }
            _turning = true;
        }

        public void Quit()
        {
            _turning = false;
            EntityLocate.Instance.DestroyEntities();
        }

        private void Update()
        {
            if (!_turning)
            {
                return;
            }
            // D 顺时针
            var angle = -InputHandler.Instance.GetMoveValue() * turnSpeed * Time.deltaTime;
            // With a move value of 1 (D), 60 degrees a second and a 0.02 s frame, angle is -1.2, a
            // small clockwise turn about z.
            transform.rotation *= Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }
}
