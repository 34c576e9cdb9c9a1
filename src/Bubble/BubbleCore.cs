/*
 * Simulates a soft bubble as a ring of pointsNum edge points, stored in parallel lists indexed by
 * point: distance from the center, speed and force. Each physics step shifts the distances by the
 * body's own motion and integrates spring, neighbor and resistance forces in parallel. It then
 * clamps each point against raycast hits, pushes the body away from nearby colliders, and rebuilds
 * point positions, the SpriteShape spline and the polygon trigger from the distances. ChangeNum
 * resizes every list to a new count; SetRadius then derives radius, mass and collider size from
 * that count and raises OnRadiusChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bubble.Utility;
using UnityEngine;
using UnityEngine.U2D;

namespace Bubble
{
    /// <summary>
    /// 气泡核心属性和计算
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
    public class BubbleCore : MonoBehaviour
    {
        public const int MIN_NUM = 8;

        [Range(MIN_NUM, 40)]
        [SerializeField]
        private int pointsNum = 8;
        
        [SerializeField]
        private BubbleSo set;
        [SerializeField]
        private CircleCollider2D circleCollider;
        [SerializeField]
        private Rigidbody2D body;
        [SerializeField]
        private LayerMask colliderLayer;
        [SerializeField]
        private float radius;
        [SerializeField]
        private float minRadius;
        [SerializeField]
        private float maxRadius;
        [SerializeField]
        private SpriteShapeController spriteShape;
        [SerializeField]
        private PolygonCollider2D polygonTrigger; // 实现范围内部检测，防止气泡堆叠时没有反应
        private readonly  List<float> _pointsDis = new List<float>();       // 点到中心距离
        private readonly List<float> _pointsForce = new List<float>();      // 点的受力
        private readonly List<float> _pointsSpeed = new List<float>();      // 点的速度
        private readonly List<Vector3> _pointsPos = new List<Vector3>();    // 点的位置（相对于世界坐标）
        private Vector2[] _localPointsPos;               // 点的位置（相对于自身）

        public event Action OnRadiusChanged;
        
        /// <summary>
        /// 是否死亡，如果死亡就不再更新位置，防止依赖对象的更多异常
        /// </summary>
        public bool Dead
        {
            set;
            get;
        }
        
        public SpriteShapeController SpriteShape => spriteShape;        // 依赖对象：SpriteShape渲染和SoftSpriteShape
        public float Radius => radius;                                  // minRadius是传过来的Rigidbody所依赖的大小
        public int PointsNum => pointsNum;
        
        #region LifeCircle
        
        private void Awake()
        {
            // 初始化点到中心的距离
            _pointsDis.Initialize(pointsNum, radius);           // 每个点到中心距离最初都是相等的
            // 初始化点的位置
            _pointsPos.Initialize(pointsNum);
            // 初始化受力
            _pointsForce.Initialize(pointsNum);
            // 初始化速度
            _pointsSpeed.Initialize(pointsNum);
            
            // 初始化边缘点，相对坐标
            _localPointsPos  = new Vector2[pointsNum];
            
            // 更新点的位置
            UpdatePos();
            // 绘制SpriteShape作气泡渲染
            spriteShape.spline.Clear();
            Render();
        }

        // 物理更新
        private void FixedUpdate()
        {
            // 根据气泡的速度修改点的速度
            var bodyVel = body.linearVelocity * Time.fixedDeltaTime;
            // 惯性作用——根据自身速度反方向的分量大小修改点的位置
            for (var i = 0; i < pointsNum; i++)
            {
                // bodyVel is this step's displacement; each distance shrinks by its projection on
                // the point's direction, so leading points dent inward and trailing points bulge
                // out. Example: moving right 0.1 per step with InertiaMul 1, the right-facing
                // point loses 0.1 and the left-facing one gains 0.1.
                _pointsDis[i] -= Vector2.Dot(bodyVel, GetPointDir(i)) * set.InertiaMul;
            }
            
            // 计算每个点的综合受力
            var deltaTime = Time.deltaTime;
            // 多线程
            Parallel.For(0, pointsNum, i =>
            {
                // 1. 气泡中心到点的作用力
                var resistance = -Mathf.Sign(_pointsSpeed[i]) * set.Resistance;
                // 2. 半径到点的作用力
                var appliedOut = (radius - _pointsDis[i]) * set.PointForceMul;
                // 3. 点与两边的点的平均位置作用力
                var sum = 0f;
                var count = 0f;
                // Neighbors looked at on each side: ceil(0.15 × pointsNum), so 8 points use two
                // each way and 40 points use six.
                var cut = Mathf.CeilToInt(0.15f * pointsNum);
                for (var j = -cut; j<=cut; j++)
                {
                    if (j == 0)
                        continue;
                    // Adding pointsNum before the modulo keeps the index non-negative, so point 0
                    // with j = -1 wraps to the last point.
                    var neighborIndex = (i + j +  pointsNum) % pointsNum;
                    var mul = 1 / Mathf.Abs(j);
                    var off = _pointsDis[neighborIndex] - _pointsDis[i];
                    sum += off * mul;
                    count += mul;
                }
                var average = (sum / count) * set.AverageMul;

                // Total force is the spring back toward radius, a constant resistance against the
                // sign of the current speed, and the pull toward the neighbors' distances.
                _pointsForce[i] = appliedOut + resistance + average;

                // 速度和位置的计算
                _pointsSpeed[i] += _pointsForce[i] * deltaTime;
                // Speed is updated before distance, so the new speed already moves the point in
                // this step; inside FixedUpdate, Time.deltaTime equals the fixed step.
                _pointsDis[i] += _pointsSpeed[i] * deltaTime;
            });

            // 射线碰撞检测
            for (var i = 0; i < pointsNum; i++)
            {
                // 跳过三角形的碰撞体
                var filter = new ContactFilter2D
                {
                    layerMask = colliderLayer,
                    useLayerMask = true
                };
                var raycastHits2D = new RaycastHit2D[2];
                // The ray is only as long as the point's current distance, so only obstacles
                // inside the current outline are found.
                Physics2D.Raycast(transform.position, GetPointDir(i), filter, raycastHits2D, _pointsDis[i]);
                // When the first hit is the bubble's own polygon trigger, the second slot is used
                // instead; an empty slot has no collider and counts as no hit.
                var nearestHit = raycastHits2D[0].collider == polygonTrigger ? raycastHits2D[1] : raycastHits2D[0];
                var hit = nearestHit.collider;
                
                var dis = nearestHit.distance;
                // Upper limit for this point: the hit distance if something was hit, otherwise
                // maxRadius, and never below minRadius.
                var max = Mathf.Max(minRadius, hit ? dis : maxRadius);
                
                if (_pointsDis[i] < minRadius)   // 没碰到边缘，低于理论最小
                {
                    // Clamping also zeroes the speed, so the point does not keep pressing past the
                    // limit on the next step.
                    _pointsDis[i] = minRadius;
                    _pointsSpeed[i] = 0f;

                }
                else if (_pointsDis[i] > max)    // 高于现有外接碰撞体
                {
                    _pointsDis[i] = max;
                    _pointsSpeed[i] = 0;
                }

                // 边缘作用力根据射线长度修改body受力
                if (hit)
                {
                    // Force along the opposite of the point's direction; it grows as the hit nears
                    // minRadius, measured against the gap radius - minRadius. Example: radius
                    // 0.32, minRadius 0.2133, hit at 0.3 gives 0.0867 / 0.1067 = 0.8125, so the
                    // force is 1.23 × Point2BodyForceMul. The 0.01 floor caps it at about 10.7 ×
                    // Point2BodyForceMul when the hit sits at minRadius.
                    var force = -set.Point2BodyForceMul / (Mathf.Max(0.01f, Mathf.Abs(dis - minRadius)) / (radius - minRadius)) * GetPointDir(i); 
                    body.AddForce(force);
                }
            }

            // 根据点到圆心的距离计算点的位置
            UpdatePos();
            
            // 绘制SpriteShape作气泡渲染——根据dis
            Render();

            // 根据新的顶点更新碰撞体范围
            polygonTrigger.points = _localPointsPos;
        }
        /// <summary>
        /// 绘制SpriteShape
        /// </summary>
        private void Render()
        {
            for (var i = 0; i < pointsNum; i++)
            {
                RenderPoint(i);
            }
        }

        /// <summary>
        /// 渲染单个点，如果点没有创建还创建点
        /// </summary>
        private void RenderPoint(int i)
        {
            // A spline point is created only when the index is past the current count, as after
            // Awake clears the spline or after ChangeNum grows the ring.
            if (i >= spriteShape.spline.GetPointCount())
            {
                spriteShape.spline.InsertPointAt(i, _localPointsPos[i]);
            }
            else
            {
                spriteShape.spline.SetPosition(i, _localPointsPos[i]);
            }
            spriteShape.spline.SetTangentMode(i, ShapeTangentMode.Continuous);
            // Tangent direction is the point's spoke in local space turned 90 degrees, so the
            // handles lie along the ring.
            var dir = Vector2.up.Rotate(i * 360f / pointsNum).Rotate(90);
            // Handle length scales with the point's distance relative to radius, so stretched
            // points get longer handles.
            var dis = dir * (set.TangentLength * _pointsDis[i] / radius);
            spriteShape.spline.SetLeftTangent(i, -dis);
            spriteShape.spline.SetRightTangent(i, dis);
            spriteShape.spline.SetHeight(i, set.Width);
        }
        
        #endregion

        /// <summary>
        /// 更新点的世界、局部位置，需求到中心的距离
        /// </summary>
        private void UpdatePos()
        {
            for (var i = 0; i < pointsNum; i++)
            {
                // _pointsPos is the offset from the center along the rotated spoke;
                // _localPointsPos removes the body's z rotation so the local-space spline and
                // polygon trigger line up with it.
                _pointsPos[i] = GetPointDir(i) * _pointsDis[i];
                _localPointsPos[i] = Quaternion.AngleAxis(-transform.rotation.eulerAngles.z, Vector3.forward) * _pointsPos[i];
            }
        }
        
        /// <summary>
        /// 得到点相对坐标位置
        /// </summary>
        /// <param name="index">点的索引</param>
        private Vector2 GetPointDir(int index)
        {
            return ((Vector2)transform.up).Rotate(index * 360f / pointsNum); // 顺时针旋转
        }

        /// <summary>
        /// 设置半径、点距离、碰撞体半径
        /// </summary>
        private void SetRadius()
        {
            // Radius follows the point count: 25 points give radius 1, minRadius 0.667 and
            // maxRadius 1.333; 8 points give 0.32, 0.213 and 0.427.
            radius = pointsNum / 25f;
            minRadius = radius * (2f / 3f);
            maxRadius = radius * (4f / 3f);
            // 重量
            body.mass = radius + set.MassOffset;
            
            // 碰撞体半径
            circleCollider.radius = minRadius;
            
            // Listeners such as BubbleInteract read Radius here to drop a pet the bubble can no
            // longer carry.
            OnRadiusChanged?.Invoke();
        }

        /// <summary>
        /// 修改气泡数量, 向指定位置更改
        /// </summary>
        /// <param name="where">方向</param>
        public void ChangeNum(int num, Vector2 where)
        {
            if (num == pointsNum)
            {
                return;
            }
            // 修改list
            var insertPos = Mathf.RoundToInt(((Vector2.SignedAngle(transform.up, where) + 360) % 360) / 360 * pointsNum) % pointsNum;
            if (num > pointsNum)
            {
                // Each pass adds one point at the rest distance with zero force and speed; its
                // spline point is added later by RenderPoint.
                for (var i = insertPos; i < insertPos + num - pointsNum; i++)
                {
                    i %= _pointsDis.Count;
                    _pointsDis.Insert(i, radius);
                    _pointsForce.Insert(i, 0);
                    _pointsSpeed.Insert(i, 0);
                    _pointsPos.Insert(i, Vector3.zero);
                }
            }
            else
            {
                // Runs pointsNum - num times, each time removing the point at insertPos, or at 0
                // once insertPos is past the end, together with its spline point.
                for (var i = pointsNum - num - 1 + insertPos; i >= insertPos; i--)
                {
                    var index = insertPos < _pointsDis.Count ? insertPos : 0;
                    _pointsDis.RemoveAt(index);
                    _pointsForce.RemoveAt(index);
                    _pointsSpeed.RemoveAt(index);
                    _pointsPos.RemoveAt(index);
                    SpriteShape.spline.RemovePointAt(index);
                }
            }
            
            pointsNum = num;
            _localPointsPos = new Vector2[pointsNum];
            
            // 修改碰撞体
            // 影响半径和其他
            SetRadius();
        }

        private void OnDrawGizmosSelected()
        {
            // Drawn only in edit mode: radius in green, maxRadius in red and the rest spokes in
            // blue, using world up rather than the object's rotation.
            if (Application.isPlaying)
                return;
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, radius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, maxRadius);
            Gizmos.color = Color.blue;
            
            for (var i = 0; i < pointsNum; i++)
            {
                Gizmos.DrawLine(transform.position,
                    (Vector2)transform.position + Vector2.up.Rotate(i * 360f / pointsNum) * radius);
            }
        }
    }
}
