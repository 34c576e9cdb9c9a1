/*
 * Runs a particle fluid on the GPU each physics step and draws it into a texture on a sprite
 * renderer. Awake sizes every array from the settings asset, scatters particles outside the
 * tilemap collider, builds box colliders from the tiles and pushes fixed shader parameters;
 * OnEnable then allocates compute buffers sized from those arrays. FixedUpdate runs the kernels in
 * a fixed order, uploading CPU arrays before each dispatch and reading back what changed, and
 * sorts the spatial lookup on the CPU between two kernels. GetForceAt reads the CPU copies of the
 * last step's positions, velocities and lookup tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bubble.Utility;
using Sirenix.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Bubble.Utility.Extensions;

public class FluidSimulation : MonoBehaviour
{
    /// <summary>
    /// Property IDs are resolved once here so the per-step Set calls avoid string lookups.
    /// </summary>
    private static readonly int BoundSizeId        = Shader.PropertyToID("bound_size");
    private static readonly int GravityId          = Shader.PropertyToID("gravity");
    private static readonly int CollisionDampingId = Shader.PropertyToID("collision_damping");

    private static readonly int DensitySampleRadiusId =
        Shader.PropertyToID("density_sample_radius");

    private static readonly int TargetDensityId   = Shader.PropertyToID("target_density");
    private static readonly int DensityForceMulId = Shader.PropertyToID("density_force_multiplier");
    private static readonly int ParticleSizeId    = Shader.PropertyToID("particle_size");
    private static readonly int ClearPowerId      = Shader.PropertyToID("clear_power");
    private static readonly int ParticleNumId     = Shader.PropertyToID("particle_num");

    private static readonly int ParticleInitialSpacingId =
        Shader.PropertyToID("particle_initial_spacing");

    private static readonly int DeltaTimeId = Shader.PropertyToID("delta_time");
    private static readonly int ResultId    = Shader.PropertyToID("result");
    private static readonly int PositionsId = Shader.PropertyToID("positions");

    private static readonly int PredictedPositionsId =
        Shader.PropertyToID("predicted_positions");

    private static readonly int VelocitiesId    = Shader.PropertyToID("velocities");
    private static readonly int DensitiesId     = Shader.PropertyToID("densities");
    private static readonly int SpatialLookupId = Shader.PropertyToID("spatial_lookup");
    private static readonly int StartIndicesId  = Shader.PropertyToID("start_indices");

    private static readonly int InteractionForcesID =
        Shader.PropertyToID("interaction_forces");

    private static readonly int BoxCollidersID = Shader.PropertyToID("box_colliders");

    private static readonly int          PIId                  = Shader.PropertyToID("pi");
    private static readonly int ViscosityForceMulID            = Shader.PropertyToID("viscosity_force_mul");
    private static readonly int InteractionForceNumId          = Shader.PropertyToID("interaction_force_num");
    private static readonly int BoxCollidersNumId              = Shader.PropertyToID("box_colliders_num");
    private static readonly int InertiaId                      = Shader.PropertyToID("inertia");
    private static readonly int BlurMatrixId                   = Shader.PropertyToID("blur_matrix");
    /// <summary>
    /// Fixed slot counts: interaction forces always fill three slots, and the box collider array
    /// starts at twenty entries but grows if the tilemap yields more boxes.
    /// </summary>
    public const            int MAX_INTERACTION_FORCE_NUM     = 3;
    public const            int MAX_BOX_COLLIDER_NUM          = 20;

    private int _predictPositionHandle;
    private int _initialLookUpHandle;
    private int _updateLookUpHandle;
    private int _updateDensityHandle;
    private int _updatePositionHandle;
    private int _clearHandle;
    private int _drawHandle;
    private int _blurHandle;

    /// <summary>
    /// Thread group counts are particle or pixel counts divided by 8 and rounded up, e.g. 100
    /// particles give 13 groups.
    /// </summary>
    private int _particleNums;
    private int _particleThreadX;
    private int _textureThreadX;
    private int _textureThreadY;

    [SerializeField] private ComputeShader fluidShader;
    [SerializeField] private Fluid.FluidSimulationSo                     set;
    [SerializeField] private Tilemap                                     mapCollider = new();
    [SerializeField] private UnityEngine.SpriteRenderer                  fluidRenderer;

    /// <summary>
    /// CPU mirrors of the GPU buffers, indexed by particle; each dispatch overwrites the buffer
    /// from these arrays, so they must hold the latest read-back data.
    /// </summary>
    private Vector2[] _positions;
    private Vector2[] _predictedPositions;
    private Vector2[] _velocities;
    private float[]   _densities;

    /// <summary>
    /// After SortLookUp this array is ordered by CellKey, and _startIndices maps a key to its first
    /// entry there, or -1 if no particle has that key.
    /// </summary>
    private LookUpEntry[]          _spatialLookUp;
    private int[]                  _startIndices;
    private InteractionForceParam[] _interactionForces;
    private BoxColliderParam[]     _boxColliders;
    private int _validBoxCollidersNum;

    private float4x4 _blurMatrix;

    // buffers
    private ComputeBuffer _positionsBuffer;
    private ComputeBuffer _predictedPositionsBuffer;
    private ComputeBuffer _velocitiesBuffer;
    private ComputeBuffer _densitiesBuffer;
    private ComputeBuffer _spatialLookupBuffer;
    private ComputeBuffer _startIndicesBuffer;
    private ComputeBuffer _interactionForcesBuffer;
    private ComputeBuffer _boxCollidersBuffer;

    private RenderTexture _result;

    /// <summary>
    /// Transform pose from the previous step, used to turn the object's own motion into an inertia
    /// vector for the shader.
    /// </summary>
    private Vector3 _lastPos;
    private float   _lastRotZ;
    private Vector3 _posDiffer;
    private float   _rotDiffer;

    /// <summary>
    /// The renderer's local scale sets both the simulation bounds sent to the shader and the
    /// texture size.
    /// </summary>
    public Vector2 BoundSize => fluidRenderer.transform.localScale;
    public UnityEngine.SpriteRenderer FluidRenderer => fluidRenderer;

    private void Awake()
    {
        // 获取着色器kernel
        _predictPositionHandle = fluidShader.FindKernel("predict_position");
        _initialLookUpHandle   = fluidShader.FindKernel("initial_look_up");
        _updateLookUpHandle    = fluidShader.FindKernel("update_look_up");
        _updateDensityHandle   = fluidShader.FindKernel("update_density");
        _updatePositionHandle  = fluidShader.FindKernel("update_position");
        _clearHandle           = fluidShader.FindKernel("clear");
        _drawHandle            = fluidShader.FindKernel("draw");
        _blurHandle            = fluidShader.FindKernel("blur");

        // 配置参数
        _particleNums    = set.HorizontalNums * set.VerticalNums;
        // One thread group per 8 particles, rounded up, so the last group may cover indices past
        // the particle count.
        _particleThreadX = Mathf.CeilToInt((float)_particleNums / 8);

        _lastPos  = transform.position;
        _lastRotZ = transform.localRotation.eulerAngles.z;

        // Pixels per unit are capped by a 1920-wide screen: at 1920 wide this is about 108, so a
        // scale of (4, 2) gives a 432 by 216 texture and 54 by 27 thread groups.
        var scale = Mathf.Min(Screen.width, 1920) / 17.7777f;
        _result = new RenderTexture((int)(scale * fluidRenderer.transform.localScale.x),
            (int)(scale * fluidRenderer.transform.localScale.y), 0)
        {
            enableRandomWrite = true
        };
        _result.dimension   = UnityEngine.Rendering.TextureDimension.Tex2D;
        _result.useMipMap   = false;
        _result.autoGenerateMips = false;
        _textureThreadX     = Mathf.CeilToInt((float)_result.width / 8);
        _textureThreadY     = Mathf.CeilToInt((float)_result.height / 8);
        _result.Create();
        fluidRenderer.material.SetTexture("_FluidTex", _result);

        // 初始化主要参数内存
        _positions         = new Vector2[_particleNums];
        _predictedPositions = new Vector2[_particleNums];
        _velocities        = new Vector2[_particleNums];
        _densities         = new float[_particleNums];
        _spatialLookUp     = new LookUpEntry[_particleNums];
        _startIndices      = new int[_particleNums];

        // All slots start as zero vectors so unset interaction forces have no length.
        _interactionForces = new InteractionForceParam[MAX_INTERACTION_FORCE_NUM];
        for (var i = 0; i < MAX_INTERACTION_FORCE_NUM; ++i)
        {
            _interactionForces[i] = new InteractionForceParam(Vector2.zero, Vector2.zero, Vector2.zero);
        }

        // Only the upper-left 3x3 is used as weights; corners 4 x 1/12, edges 4 x 1/8 and centre
        // 1/6 add up to exactly 1, so blurring keeps total intensity.
        _blurMatrix = new float4x4(
            1 / 12f, 1 / 8f, 1 / 12f, 0,
            1 / 8f, 1 / 6f, 1 / 8f, 0,
            1 / 12f, 1 / 8f, 1 / 12f, 0,
            0, 0, 0, 0);

        // 配置初始位置
        var interval   = set.Spacing + (set.ParticleSize * 2);
        var tilemapCollider = mapCollider.GetComponent<TilemapCollider2D>();
        for (var i = 0; i < set.VerticalNums; ++i)
        {
            for (var j = 0; j < set.HorizontalNums; ++j)
            {
                float x;
                float y;
                // Rejection sampling: a point is redrawn until OverlapPoint on the tilemap
                // collider returns false, so no particle starts inside a tile.
                do
                {
                    x = UnityEngine.Random.Range(-set.HorizontalNums / 2f * interval, set.HorizontalNums / 2f * interval);
                    y = UnityEngine.Random.Range(-set.VerticalNums / 2f * interval, set.VerticalNums / 2f * interval);
                } while (tilemapCollider.OverlapPoint(new Vector2(x, y)));

                var index = i * set.HorizontalNums + j;
                _positions[index]          = new Vector2(x, y);
                _predictedPositions[index] = new Vector2(x, y);
                _velocities[index]         = Vector2.zero;
                _densities[index]          = 0;
                _spatialLookUp[index]      = new LookUpEntry(0, 0);
                // -1 marks a key with no particles, the same sentinel GetForceAt checks before
                // scanning.
                _startIndices[index]       = -1;
            }
        }

        // Must run before OnEnable allocates buffers, since it creates _boxColliders whose length
        // sizes the collider buffer.
        ConfigureShader();
    }

    private void OnEnable()
    {
        // Strides must match the struct layouts in bytes: a Vector2 is 8, LookUpEntry is an int
        // plus a uint, InteractionForceParam three Vector2s and BoxColliderParam two.
        _positionsBuffer       = new ComputeBuffer(_particleNums, 2 * 4);
        _predictedPositionsBuffer = new ComputeBuffer(_particleNums, 2 * 4);
        _velocitiesBuffer       = new ComputeBuffer(_particleNums, 2 * 4);
        _densitiesBuffer        = new ComputeBuffer(_particleNums, 4);
        _spatialLookupBuffer    = new ComputeBuffer(_particleNums, 4 + 4);
        _startIndicesBuffer     = new ComputeBuffer(_particleNums, 4);
        _interactionForcesBuffer = new ComputeBuffer(MAX_INTERACTION_FORCE_NUM, (2 + 2 + 2) * 4);
        _boxCollidersBuffer     = new ComputeBuffer(_boxColliders.Length, (2 + 2) * 4);
    }

    private void OnDisable()
    {
        // Null-conditional calls let this run even if OnEnable never allocated the buffers.
        _positionsBuffer?.Release();
        _predictedPositionsBuffer?.Release();
        _velocitiesBuffer?.Release();
        _densitiesBuffer?.Release();
        _spatialLookupBuffer?.Release();
        _startIndicesBuffer?.Release();
        _interactionForcesBuffer?.Release();
        _boxCollidersBuffer?.Release();
    }

    /// <summary>
    /// Merges tilemap cells into axis-aligned boxes: each cell still unclaimed starts a run along
    /// the first neighbour direction found, claiming consecutive cells in that direction, and the
    /// run becomes one box.
    /// </summary>
    private void UpdateBoxColliders()
    {
        _boxColliders = new BoxColliderParam[MAX_BOX_COLLIDER_NUM];
        var              boundingBoxCells = new List<List<Vector2Int>>();
        // cells holds tiles not yet claimed by a box, while allCells keeps every tile for the
        // end-extension checks below.
        HashSet<Vector2Int> cells = mapCollider
            .GetTilesPos()
            .ToHashSet();

        var allCells = new HashSet<Vector2Int>();
        allCells.AddRange(cells);


        // The Where filter is re-checked lazily on each step, so cells removed while walking a run
        // are skipped instead of starting their own box.
        foreach (var cell in allCells.Where(cell => cells.Contains(cell)))
        {
            // Only cells with both coordinates in -16..15 are turned into colliders.
            if (cell.x > 15 || cell.x < -16)
            {
                continue;
            }

            if (cell.y > 15 || cell.y < -16)
            {
                continue;
            }

            cells.Remove(cell);

            var aroundOffsets = AroundCellOffsets(cell, cells)
                .ToList();

            // A cell with no unclaimed neighbour in any of the eight directions becomes a one-cell
            // box.
            if (!aroundOffsets.Any())
            {
                boundingBoxCells.Add(new List<Vector2Int> { cell });
            }
            else
            {
                var items       = new List<Vector2Int> { cell };
                // Only the first direction is followed; AroundCellOffsets yields lower rows first,
                // so a cell with neighbours to the right and above runs to the right.
                var offsetCell = aroundOffsets.First();
                var curCell     = cell + offsetCell;

                while (cells.Contains(curCell))
                {
                    items.Add(curCell);
                    cells.Remove(curCell);
                    curCell += offsetCell;
                }

                // Each end may be extended by one cell that is a tile even if another box already
                // claimed it, so boxes can overlap at corners and joins.
                if (allCells.Contains(items.Last() + offsetCell))
                {
                    items.Add(items.Last() + offsetCell);
                }

                if (allCells.Contains(items.First() - offsetCell))
                {
                    items.Insert(0, items.First() - offsetCell);
                }

                boundingBoxCells.Add(items);
            }
        }

        // Grows the array beyond twenty when needed; unused slots stay zeroed and are excluded by
        // _validBoxCollidersNum.
        Array.Resize(ref _boxColliders, Mathf.Max(_boxColliders.Length, boundingBoxCells.Count));
        var cellSize = mapCollider.cellSize.x;
        for (var i = 0; i < boundingBoxCells.Count; ++i)
        {
            var item     = boundingBoxCells[i];
            var minCell = item.First();
            var maxCell = item.Last();

            // Runs can go in a negative direction, but the midpoint and Abs make the box
            // independent of order: cells (0,0) to (2,0) give centre (1.5, 0.5) and size (3, 1),
            // so half-extents (1.5, 0.5) at cell size 1.
            var pos = (Vector2)(minCell + maxCell) / 2 + Vector2.one * .5f;

            var extend = ((Vector2)(maxCell - minCell)).Abs() + Vector2.one;
            _boxColliders[i] = new BoxColliderParam(pos * cellSize, extend * cellSize / 2);
            _validBoxCollidersNum = i + 1;
        }
    }

    private void ConfigureShader()
    {
        // Colliders are built once here, so tile changes after Awake are not picked up.
        UpdateBoxColliders();
        // 计算着色器参数
        fluidShader.SetVector(BoundSizeId, (Vector2)fluidRenderer.transform.localScale);
        // These values are pushed only once from Awake; later changes to the settings asset do not
        // reach the shader, except gravity and inertia, which are set every step.
        fluidShader.SetFloat(CollisionDampingId, set.CollisionDamping);
        fluidShader.SetFloat(DensitySampleRadiusId, set.DensitySampleRadius);
        fluidShader.SetFloat(TargetDensityId, set.TargetDensity);
        fluidShader.SetFloat(DensityForceMulId, set.DensityForceMul);
        fluidShader.SetFloat(ParticleSizeId, set.ParticleSize);
        // The single clear value is copied into all four channels.
        fluidShader.SetVector(ClearPowerId, new Vector4(set.ClearPower, set.ClearPower, set.ClearPower, set.ClearPower));
        fluidShader.SetInt(ParticleNumId, _particleNums);
        fluidShader.SetFloat(ParticleInitialSpacingId, set.Spacing);
        fluidShader.SetFloat(DeltaTimeId, Time.fixedDeltaTime);
        fluidShader.SetFloat(PIId, 3.1415925f);
        fluidShader.SetFloat(ViscosityForceMulID, set.ViscosityForceMul);
        fluidShader.SetMatrix(BlurMatrixId, _blurMatrix);
        // The full slot count is always passed, so zeroed slots are processed alongside active
        // ones.
        fluidShader.SetInt(InteractionForceNumId, MAX_INTERACTION_FORCE_NUM);
        fluidShader.SetInt(BoxCollidersNumId, _validBoxCollidersNum);

        fluidShader.SetTexture(_clearHandle, ResultId, _result);
        fluidShader.SetTexture(_drawHandle, ResultId, _result);
        fluidShader.SetTexture(_blurHandle, ResultId, _result);
    }

    /// <summary>
    /// Stores the pose change since the last step and updates the stored pose, so it must run
    /// exactly once per step.
    /// </summary>
    private void PassDataToShader()
    {
        _posDiffer = transform.position          - _lastPos;
        // DeltaAngle gives the signed shortest turn, e.g. from 350 to 10 degrees it is +20, not
        // -340; it is converted to radians below.
        _rotDiffer = Mathf.DeltaAngle(_lastRotZ, transform.rotation.eulerAngles.z);
        _lastPos   = transform.position;
        _lastRotZ  = transform.rotation.eulerAngles.z;

        fluidShader.SetVector(InertiaId, new Vector4(_posDiffer.x, _posDiffer.y, Mathf.Deg2Rad * _rotDiffer, 0));

        // Gravity is rotated by the negative z angle so it stays world-down in the object's
        // rotated frame.
        fluidShader.SetVector(GravityId,
            new Vector2(0, -set.Gravity).Rotate(-transform.rotation.eulerAngles.z));
    }

    /// <summary>
    /// Order matters: positions are predicted, keys computed, sorted on the CPU, start indices
    /// rebuilt from the sorted order, then density and position use those tables.
    /// </summary>
    private void FixedUpdate()
    {
        PassDataToShader();
        PredictPositions();
        InitialLookUp();
        // CPU 使用快排
        SortLookUp();
        UpdateLookUp();
        UpdateDensity();
        UpdatePosition();
        OutputToTexture();
    }

    private void PredictPositions()
    {
        var kernel = _predictPositionHandle;
        // Each kernel needs its own buffer bindings, so every step rebinds and re-uploads the
        // arrays it reads.
        SetDataAndBuffer(_interactionForcesBuffer, _interactionForces, kernel, InteractionForcesID);
        SetDataAndBuffer(_velocitiesBuffer,        _velocities,        kernel, VelocitiesId);
        SetDataAndBuffer(_predictedPositionsBuffer,  _predictedPositions,  kernel, PredictedPositionsId);
        SetDataAndBuffer(_positionsBuffer,        _positions,        kernel, PositionsId);
        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);

        // Read back so the next kernel's upload carries this kernel's output instead of stale
        // values.
        _velocitiesBuffer.GetData(_velocities);
        _predictedPositionsBuffer.GetData(_predictedPositions);
    }

    private void InitialLookUp()
    {
        var kernel = _initialLookUpHandle;
        SetDataAndBuffer(_predictedPositionsBuffer, _predictedPositions, kernel, PredictedPositionsId);
        SetDataAndBuffer(_spatialLookupBuffer,    _spatialLookUp,    kernel, SpatialLookupId);
        SetDataAndBuffer(_startIndicesBuffer,     _startIndices,     kernel, StartIndicesId);
        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);

        _spatialLookupBuffer.GetData(_spatialLookUp);
        _startIndicesBuffer.GetData(_startIndices);
    }

    private void SortLookUp()
    {
        // Sorting by key groups all entries of a cell key together, which the scan in GetForceAt
        // and the start-index pass rely on.
        Array.Sort(_spatialLookUp, (a, b) => a.CellKey.CompareTo(b.CellKey));
    }

    private void UpdateLookUp()
    {
        var kernel = _updateLookUpHandle;
        SetDataAndBuffer(_spatialLookupBuffer, _spatialLookUp, kernel, SpatialLookupId);
        SetDataAndBuffer(_startIndicesBuffer,  _startIndices,  kernel, StartIndicesId);
        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);

        // Start indices are rebuilt from the sorted lookup, so they point into the sorted order
        // rather than particle order.
        _startIndicesBuffer.GetData(_startIndices);
    }

    private void UpdateDensity()
    {
        var kernel = _updateDensityHandle;
        SetDataAndBuffer(_densitiesBuffer,         _densities,         kernel, DensitiesId);
        SetDataAndBuffer(_startIndicesBuffer,      _startIndices,      kernel, StartIndicesId);
        SetDataAndBuffer(_spatialLookupBuffer,     _spatialLookUp,     kernel, SpatialLookupId);
        SetDataAndBuffer(_predictedPositionsBuffer, _predictedPositions, kernel, PredictedPositionsId);
        SetDataAndBuffer(_velocitiesBuffer,        _velocities,        kernel, VelocitiesId);
        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);

        _densitiesBuffer.GetData(_densities);
        _velocitiesBuffer.GetData(_velocities);
    }

    private void UpdatePosition()
    {
        var kernel = _updatePositionHandle;
        SetDataAndBuffer(_densitiesBuffer,         _densities,         kernel, DensitiesId);
        SetDataAndBuffer(_startIndicesBuffer,      _startIndices,      kernel, StartIndicesId);
        SetDataAndBuffer(_spatialLookupBuffer,     _spatialLookUp,     kernel, SpatialLookupId);
        SetDataAndBuffer(_predictedPositionsBuffer, _predictedPositions, kernel, PredictedPositionsId);
        SetDataAndBuffer(_positionsBuffer,        _positions,        kernel, PositionsId);
        SetDataAndBuffer(_velocitiesBuffer,        _velocities,        kernel, VelocitiesId);
        // The whole collider array is uploaded, including zeroed slots past the valid count.
        SetDataAndBuffer(_boxCollidersBuffer,     _boxColliders,     kernel, BoxCollidersID);

        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);

        _velocitiesBuffer.GetData(_velocities);
        _positionsBuffer.GetData(_positions);
    }

    private void OutputToTexture()
    {
        // The clear and blur kernels cover the texture in 8x8 groups, while draw is dispatched per
        // particle like the simulation kernels.
        fluidShader.Dispatch(_clearHandle, _textureThreadX, _textureThreadY, 1);
        var kernel = _drawHandle;
        SetDataAndBuffer(_densitiesBuffer, _densities, kernel, DensitiesId);
        SetDataAndBuffer(_velocitiesBuffer, _velocities, kernel,VelocitiesId);
        SetDataAndBuffer(_positionsBuffer,  _positions,  kernel,PositionsId);
        fluidShader.Dispatch(kernel, _particleThreadX, 1, 1);
        
        // An Iteration of zero skips blurring; each pass reuses the same texture.
        for (int i = 0; i < set.Iteration; i++)
        {
            fluidShader.Dispatch(_blurHandle, _textureThreadX, _textureThreadY, 1);
        }
    }

    /// <summary>
    /// Uploads the whole array and binds the buffer to one kernel; the array length and element
    /// size must match the buffer's count and stride.
    /// </summary>
    private void SetDataAndBuffer(ComputeBuffer buffer, Array data, int kernelIndex, int nameId)
    {
        buffer.SetData(data);
        fluidShader.SetBuffer(kernelIndex, nameId, buffer);
    }

    /// <summary>
    /// The segment runs from pos plus radius along the force direction to pos minus that, so it is
    /// 2 x radius long; a zero force normalises to zero and collapses both ends onto pos. index
    /// must be 0 to 2.
    /// </summary>
    public void ChangeInteractionForce(Vector2 pos, float radius, Vector2 force, int index)
    {
        var forceDirection = force.normalized;
        _interactionForces[index] = new InteractionForceParam(pos + radius * forceDirection,
            pos - radius * forceDirection, force.Rotate(-transform.eulerAngles.z));
    }

    /// <summary>
    /// Returns a distance-weighted average of nearby particle velocities, shrunk by a threshold and
    /// scaled, using the CPU copies from the last step; localPos must be in the same space as
    /// _positions.
    /// </summary>
    public Vector2 GetForceAt(Vector2 localPos, float radius)
    {
        // Capping the radius at the cell size keeps every particle within range inside the 3x3
        // block of cells scanned below.
        radius = Mathf.Min(radius, set.DensitySampleRadius);
        var v     = Vector2.zero;
        // Starting above zero keeps the division finite when no particle is in range, giving a
        // zero result.
        var  distSum = 0.0001f;
        var cell    = position_to_cell(localPos, set.DensitySampleRadius);
        for (var dx = -1; dx <= 1; ++dx)
        {
            for (var dy = -1; dy <= 1; ++dy)
            {
                var key        = get_hash_key_from_cell(cell + new int2(dx, dy));
                var curStartIndex = _startIndices[key];
                // Keys with no particles are skipped using the -1 sentinel.
                if (curStartIndex < 0)
                {
                    continue;
                }

                // Entries of one key are contiguous after sorting, so the scan stops at the first
                // differing key; different cells can share a key, so the distance test filters
                // those.
                for (var i = curStartIndex; i < _particleNums; ++i)
                {
                    if (_spatialLookUp[i].CellKey != key)
                    {
                        break;
                    }

                    var                   other       = _spatialLookUp[i].Index;
                    var dir     = _positions[other] - localPos;
                    var dist    = dir.magnitude;

                    if (dist > radius)
                    {
                        continue;
                    }

                    // Each velocity is weighted by its distance to localPos.
                    v +=dist * _velocities[other];
                    distSum += dist;
                }
            }
        }

        v /= distSum;
        if (!Mathf.Approximately(v.magnitude, 0))
        {
            // Removes the threshold from the magnitude but keeps direction: magnitude 3 with
            // threshold 1 becomes 2, and anything at or below the threshold becomes zero.
            v *= Mathf.Max(v.magnitude - set.Vel2ForceThreshold, 0) / (v.magnitude);
        }
        return v * set.Vel2ForceMul;
        
    }

    /// <summary>
    /// Cells are squares of side radius; flooring makes -0.5 map to cell -1, not 0.
    /// </summary>
    private static int2 position_to_cell(Vector2 pos, float radius)
    {
        return new int2(Mathf.FloorToInt(pos.x / radius), Mathf.FloorToInt(pos.y / radius));
    }

    /// <summary>
    /// Must give the same keys as those stored in _spatialLookUp, or lookups miss. Multiplication
    /// wraps unchecked and the cast maps negatives into uint range: with 1000 particles, cell (1,2)
    /// gives 19490489, key 489.
    /// </summary>
    private uint get_hash_key_from_cell(int2 cell)
    {
        return (uint)(cell.x * 15823 + cell.y * 9737333) % (uint)_particleNums;
    }

    /// <summary>
    /// Layout must match the 8-byte stride of the lookup buffer; Index is a particle index and
    /// CellKey its hashed cell.
    /// </summary>
    struct LookUpEntry
    {
        public int Index;

        public readonly uint CellKey;

        public LookUpEntry(int index, uint cellKey)
        {
            Index   = index;
            CellKey = cellKey;
        }
    }

    /// <summary>
    /// Field order must match the 24-byte stride of the interaction force buffer.
    /// </summary>
    struct InteractionForceParam
    {
        public Vector2 StartPos;

        public Vector2 EndPos;

        public Vector2 Force;

        public InteractionForceParam(Vector2 startPos, Vector2 endPos, Vector2 force)
        {
            StartPos = startPos;
            EndPos = endPos;
            Force = force;
        }
    }

    /// <summary>
    /// Pos is the box centre and Extend its half-size, both in tile units scaled by cell size;
    /// layout must match the 16-byte stride.
    /// </summary>
    struct BoxColliderParam
    {
        public Vector2 Pos;

        public Vector2 Extend;

        public BoxColliderParam(Vector2 pos, Vector2 extend)
        {
            Pos = pos;
            Extend = extend;
        }

        public override string ToString()
        {
            return $"pos: {Pos} ,extend: {Extend} ";
        }
    }
    
    /// <summary>
    /// Yields each occupied neighbour offset, diagonals included, in row order from dy -1 to 1 and
    /// dx -1 to 1; the origin is skipped.
    /// </summary>
    private static IEnumerable<Vector2Int> AroundCellOffsets(Vector2Int cell, HashSet<Vector2Int> cells)
    {
        for (var dy = -1; dy <= 1; dy++)
        {
            for (var dx = -1; dx <= 1; ++dx)
            {
                Vector2Int offset = new(dx,dy);

                if (offset == Vector2Int.zero)
                {
                    continue;
                }

                var aroundCell = cell + offset;

                if (cells.Contains(aroundCell))
                {
                    yield return offset;
                }
            }
        }
    }
    
    
}
