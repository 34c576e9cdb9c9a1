/*
 * Reacts to a bubble's collisions and triggers. Sponges shrink the bubble or return it to the
 * pool, slow contact with another bubble merges the two, and hard impacts split it in half. A
 * cooldown timer is restarted on enable and after each reaction, and it blocks further collision
 * reactions while it runs. A large enough bubble also holds a pet, drawing it to its center every
 * frame until the pet leaves or the radius drops below what the pet needs.
 */
using UnityEngine;
using Bubble.Level.Components;
using Bubble.Utility;

namespace Bubble
{
    /// <summary>
    /// 气泡交互，包括碰撞反应等
    /// </summary>
    [RequireComponent(typeof(BubbleCore))]
    public class BubbleInteract : MonoBehaviour
    {
        [SerializeField] private Vector2 togetherSplitNeedSpeed;
        [SerializeField] private float bringPetAccel = 30;
        [SerializeField] private int spongeLoss = 5;
        [SerializeField] private float coolTime = 0.1f;
        
        private BubbleCore _bubble;
        private Pet _bringPet;
        private readonly Timer _coolTimer = new Timer();

        private void Awake()
        {
            _bubble = GetComponent<BubbleCore>();
            // OnRadiusChanged fires after any ChangeNum that alters the count, so a bubble shrunk
            // by a sponge or a split lets go of a pet it can no longer carry.
            _bubble.OnRadiusChanged += () =>
            {
                if (_bringPet && _bubble.Radius < _bringPet.NeedRadius)
                {
                    _bringPet = null;
                }
            };
        }

        private void OnEnable()
        {
            _coolTimer.StartTimer(coolTime);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (_bubble.Dead || _coolTimer.Running)
                return;
            
            var contact = collision.GetContact(0);
            // Unit direction from the contact point to the bubble's center; ChangeNum uses it to
            // pick where points are added or removed.
            var dir = ((Vector2)transform.position - contact.point).normalized;

            // 气泡海绵
            if (collision.gameObject.layer == LayerMask.NameToLayer("Sponge"))
            {
                BubbleEffect.Instance.PlaySound();
                _coolTimer.StartTimer(coolTime);
                BubbleEffect.Instance.PlayParticle(_bubble);
                if (_bubble.PointsNum > BubbleCore.MIN_NUM)
                {
                    _bubble.ChangeNum(_bubble.PointsNum - spongeLoss, dir);
                }
                else
                {
                    BubbleLocate.Instance.Release(_bubble);
                }
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Bubble"))  // 这里需要是气泡类
            {
                // 气泡融合
                
                // 判断是否是气泡并且是否足够小，融合
                if (collision.relativeVelocity.magnitude < togetherSplitNeedSpeed.x / _bubble.Radius && collision.collider.TryGetComponent(out BubbleCore other))
                {
                    // Reached only when relative speed is under togetherSplitNeedSpeed.x / Radius,
                    // so larger bubbles merge only on softer contact.
                    BubbleEffect.Instance.PlaySound();
                    _coolTimer.StartTimer(coolTime);
                    // 防止两个一起破裂
                    if (other.transform.position.y > transform.position.y)
                    {
                        return;
                    }
                    
                    // Point count scales with radius, so the merged count sqrt(a² + b²) keeps the
                    // total area: two 8-point bubbles give sqrt(128) = 11.3, rounded to 11.
                    var num = Mathf.Sqrt(Mathf.Pow(_bubble.PointsNum, 2) + Mathf.Pow(other.PointsNum, 2));
                    _bubble.ChangeNum(Mathf.RoundToInt(num), dir);
                    BubbleLocate.Instance.Release(other);
                }
            }
            else if (_bubble.PointsNum > BubbleCore.MIN_NUM && (collision.relativeVelocity.magnitude > togetherSplitNeedSpeed.y / _bubble.Radius || collision.gameObject.CompareTag("IronBall")))
            {
                // 大撞小，太大就破裂
                BubbleEffect.Instance.PlaySound();
                // A split needs more than MIN_NUM points and either an iron ball or a relative
                // speed over togetherSplitNeedSpeed.y / Radius.
                _coolTimer.StartTimer(coolTime);
                Split(dir);
            }
        }

        /// <summary>
        /// 直接一分两半
        /// </summary>
        /// <param name="dir">往哪个方向分离</param>
        private void Split(Vector2 dir)
        {
            // 从池中拿
            var other = BubbleLocate.Instance.Get();
            // Each half gets the count divided by sqrt(2), which keeps the total area: 20 points
            // give 14.14, rounded to 14 for both.
            var numEach = Mathf.RoundToInt(_bubble.PointsNum / Mathf.Sqrt(2));
            other.ChangeNum(numEach, dir);
            _bubble.ChangeNum(numEach, -dir);
            other.transform.position = transform.position;
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.TryGetComponent(out Pet pet))
            {
                if (_bubble.Radius > pet.NeedRadius)
                {
                    BubbleEffect.Instance.PlaySound();
                    _bringPet = pet;
                    
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.TryGetComponent(out Pet pet))
            {
                if (_bringPet == pet)
                {
                    _bringPet = null;
                }
            }
        }

        private void Update()
        {
            // The lerp factor is deltaTime × bringPetAccel: at 60 fps with 30 it is 0.5, halving
            // the pet's distance to the center each frame.
            if (_bringPet)
            {
                // 把宠物带到气泡中心
                _bringPet.transform.position = Vector3.Lerp(_bringPet.transform.position, transform.position,
                    Time.deltaTime * bringPetAccel);
            }
        }
    }
}
