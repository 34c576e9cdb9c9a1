/*
 * Pools bubbles and keeps the set of bubbles currently handed out, so all of them can be released
 * or faded together. Getting a bubble adds it to the set, clears Dead and sets its alpha at once;
 * releasing it marks it Dead and removes it from the set.
 */
using System.Collections.Generic;
using System.Linq;
using Bubble.Level;
using Bubble.Utility;
using DG.Tweening;
using UnityEngine.U2D;

namespace Bubble
{
    public class BubbleLocate : BaseObjectPool<BubbleCore>
    {
        public static BubbleLocate Instance
        {
            get;
            private set;
        }

        private readonly HashSet<BubbleCore> _bubbles = new HashSet<BubbleCore>();

        private void Awake()
        {
            Instance = this;
            Initiate(true);
        }

        /// <summary>
        /// 销毁当前所有气泡
        /// </summary>
        public void DestroyBubbles()
        {
            // Copied to a list first, because Release removes each bubble from the set being
            // iterated.
            foreach (var bubble in _bubbles.ToList())
            {
                Release(bubble);
            }
        }
        
        /// <summary>
        /// 改变气泡透明度
        /// </summary>
        public void Fade(float from, float to, float duration = 0.3f)
        {
            foreach (var bubble in _bubbles)
            {
                DoFade(bubble.SpriteShape.spriteShapeRenderer, from, to, duration).SetEase(Ease.OutCirc);
            }
        }

        public Tweener DoFade(SpriteShapeRenderer shape, float from, float to, float duration = 0.3f)
        {
            // Tweens only the alpha and keeps the renderer's other color channels; the renderer is
            // the tween target, so the tween can be killed through it.
            return DOVirtual.Float(from, to, duration, v =>
            {
                var color = shape.color;
                color.a = v;
                shape.color = color;
            }).SetTarget(shape);
        }

        protected override void OnGetPoolItem(BubbleCore bubble)
        {
            base.OnGetPoolItem(bubble);
            _bubbles.Add(bubble);               // 恢复时以上个关卡的状态对象池中获取，所以显示上个关卡的气泡对象
            bubble.transform.SetParent(transform, true);
            bubble.Dead = false;               // 出队时即恢复
            // 渐入显示
            DoFade(bubble.SpriteShape.spriteShapeRenderer, 0, SelectLevel.Instance.InLevel ? 1 : 0, 0);
        }

        protected override void OnReleasePoolItem(BubbleCore bubble)
        {
            base.OnReleasePoolItem(bubble);
            bubble.Dead = true;                 // 销毁隔壁的对象，关卡舞台切换时bubble的活动会影响到别的bubble
            // Dead is set before the bubble leaves the set, so code still holding it this frame
            // can see it is gone.
            _bubbles.Remove(bubble);
        }
    }
}
