/*
 * Singleton parent for objects spawned during a level: Awake sets Instance, the last one to wake
 * winning, and DestroyEntities removes every child when Level.Quit calls it.
 */
using UnityEngine;

namespace White.Core.Input
{
    /// <summary>
    /// 关卡中实体的父物体，退出关卡时统一销毁
    /// </summary>
    public class EntityLocate : MonoBehaviour
    {
        public static EntityLocate Instance
        {
            get;
            private set;
        }

        private void Awake()
        {
            Instance = this;
        }

        public void DestroyEntities()
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // the loop and every child is reached by index.
            for (var i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
