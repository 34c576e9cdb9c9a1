/*
 * Controls the main orthographic camera. Shake tweens it to a short offset and back. Each
 * LateUpdate eases the camera size toward the largest half-height among the tracked bounds, never
 * going below the starting size. Bounds are supplied as delegates, so they are read fresh every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace White.Core.Input
{
    [RequireComponent(typeof(Camera))]
    public class MainCam : MonoBehaviour
    {
        private readonly HashSet<Func<Bounds>> _trackingBounds = new HashSet<Func<Bounds>>();

        [SerializeField]
        private float sizeAccel = 5f;
        
        private float _iniPosZ;
        private float _iniSize;
        public static MainCam Instance
        {
            get;
            private set;
        }
        
        public Camera Main
        {
            get;
            private set;
        }

        private void Awake()
        {
            Main = GetComponent<Camera>();
            Instance = this;
            _iniPosZ = transform.position.z;
            _iniSize = Main.orthographicSize;
        }

        // 镜头位移震动
        public void Shake(Vector2 offset, float duration = 0.4f)
        {
            transform.DOKill();
            var seq = DOTween.Sequence(transform);
            seq.Append(transform.DOMove(new Vector3(offset.x, offset.y, _iniPosZ), duration / 3).SetEase(Ease.OutCirc));
            // Returns to x and y of zero, not to wherever the camera was before the shake.
            seq.Append(transform.DOMove(new Vector3(0, 0, _iniPosZ), duration * 2 / 3).SetEase(Ease.OutBack));
        }

        /// <summary>
        /// 将对象添加到追踪列表
        /// </summary>
        /// <param name="flag"> 加入/移除 1/0</param>
        public void TrackBound(Func<Bounds> bound, bool flag)
        {
            // Removal needs a delegate equal to the one that was added.
            if (flag) _trackingBounds.Add(bound);
            else _trackingBounds.Remove(bound);
        }

        private void LateUpdate()
        {
            UpdateSize();
        }

        /// <summary>
        /// 迭代镜头大小到合适的大小
        /// </summary>
        private void UpdateSize()
        {
            // Prepend makes the starting size the floor, and the result when nothing is tracked.
            // Example: a start size of 5 and a tracked bounds 12 tall give 6.
            var wantSize = _trackingBounds.Select(bounds => bounds().size.y / 2).Prepend(_iniSize).Max();
            // Lerps by sizeAccel × deltaTime: a value of 5 at 60 fps closes about 8% of the gap
            // each frame.
            Main.orthographicSize = Mathf.Lerp(Main.orthographicSize, wantSize, sizeAccel * Time.deltaTime);
        }
    }
}
