// Stand-in for Unity's modules as far as the game calls them: a plain 2D physics (no world: bodies
// sum forces, raycasts find nothing, the host sends collision messages), rendering and GPU with
// nothing drawn or run, audio and particles that only keep their state, SpriteShape, Tilemaps,
// UGUI, and the Input System with a keyboard the host presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> All = new();
        public float mass = 1;
        public Vector2 linearVelocity;
        public Vector2 totalForce; // what was added since the last physics step
        public Rigidbody2D() { All.Add(this); }
        public void AddForce(Vector2 force) => totalForce += force;
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = Array.Empty<Vector2>();
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    // Made by the host, which stands in for the physics world.
    public class Collision2D
    {
        public Collider2D collider;
        public Vector2 relativeVelocity;
        public ContactPoint2D contact;
        public GameObject gameObject => collider.gameObject;
        /// <summary>
        /// Ignores the index and returns the one contact the host set, where Unity returns the
        /// contact at that index.
        /// </summary>
        public ContactPoint2D GetContact(int index) => contact;
    }

    public struct LayerMask
    {
        public static readonly List<string> Names = new() { "Default" };
        public int value;
        public static implicit operator LayerMask(int v) => new() { value = v };
        public static int NameToLayer(string layerName) => Names.IndexOf(layerName);
    }

    public struct ContactFilter2D
    {
        public LayerMask layerMask;
        public bool useLayerMask;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance) => 0;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
    }

    public static class Screen
    {
        public static int width = 1920;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        public void SetTexture(string property, Texture texture) { }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
        public Material material = new();
        public Bounds localBounds => new(Vector3.zero, Vector3.one); // a unit sprite
    }

    public static class Shader
    {
        private static readonly List<string> Ids = new();

        public static int PropertyToID(string name)
        {
            if (!Ids.Contains(name)) Ids.Add(name);
            return Ids.IndexOf(name);
        }
    }

    public class RenderTexture : Texture
    {
        public int width, height;
        public bool enableRandomWrite, useMipMap, autoGenerateMips;
        public Rendering.TextureDimension dimension;
        public RenderTexture(int width, int height, int depth) { (this.width, this.height) = (width, height); }
        public bool Create() => true;
    }

    public class ComputeBuffer
    {
        private Array _data;
        public ComputeBuffer(int count, int stride) { }
        public void SetData(Array data) => _data = (Array)data.Clone();
        /// <summary>
        /// No kernel touches the data, so GetData copies back what the last SetData stored, and the
        /// count and stride given to the constructor are ignored.
        /// </summary>
        public void GetData(Array data) => Array.Copy(_data, data, data.Length);
        public void Release() => _data = null;
    }

    // Made from a .compute source; no GPU here, so Dispatch runs nothing.
    public class ComputeShader : Object
    {
        private readonly List<string> _kernels;
        public ComputeShader(string source)
        {
            _kernels = Regex.Matches(source, @"^#pragma kernel (\w+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        }

        public int FindKernel(string kernel) =>
            _kernels.Contains(kernel) ? _kernels.IndexOf(kernel) : throw new ArgumentException("Kernel not found: " + kernel);

        public void SetVector(int id, Vector4 v) { }
        public void SetFloat(int id, float v) { }
        public void SetInt(int id, int v) { }
        public void SetMatrix(int id, Matrix4x4 m) { }
        public void SetTexture(int kernel, int id, Texture t) { }
        public void SetBuffer(int kernel, int id, ComputeBuffer b) { }
        public void Dispatch(int kernel, int x, int y, int z) { }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1, time;
        public bool isPlaying;
        /// <summary>
        /// isPlaying stays true after Play and time never advances, while in Unity playback stops
        /// when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration;
        }

        public MainModule main = new() { duration = 1 };
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2 }
}

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode { Linear, Continuous, Broken }

    public class Spline
    {
        public readonly List<(Vector3 position, Vector3 left, Vector3 right, ShapeTangentMode mode, float height)> points = new();
        public void Clear() => points.Clear();
        public int GetPointCount() => points.Count;
        public void InsertPointAt(int index, Vector3 point) => points.Insert(index, (point, default, default, default, 1));
        public void RemovePointAt(int index) => points.RemoveAt(index);
        public void SetPosition(int i, Vector3 v) => points[i] = points[i] with { position = v };
        public void SetLeftTangent(int i, Vector3 v) => points[i] = points[i] with { left = v };
        public void SetRightTangent(int i, Vector3 v) => points[i] = points[i] with { right = v };
        public void SetTangentMode(int i, ShapeTangentMode m) => points[i] = points[i] with { mode = m };
        public void SetHeight(int i, float h) => points[i] = points[i] with { height = h };
    }

    public class SpriteShapeRenderer : Component
    {
        public Color color = Color.white;
    }

    public class SpriteShapeController : Component
    {
        public Spline spline { get; } = new();
        public SpriteShapeRenderer spriteShapeRenderer => GetComponent<SpriteShapeRenderer>();
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tilemap : Component
    {
        public Vector3 cellSize = Vector3.one;
        public List<Vector3Int> cells = new();
        /// <summary>
        /// The tile argument is ignored: each call appends the cell, even with a null tile, which
        /// in Unity clears the cell, and setting a cell twice lists it twice.
        /// </summary>
        public void SetTile(Vector3Int cell, TileBase tile) => cells.Add(cell);

        public bool HasTile(Vector3Int cell) => cells.Contains(cell);

        public BoundsInt cellBounds => cells.Count == 0 ? default : new BoundsInt
        {
            min = new Vector3Int(cells.Min(c => c.x), cells.Min(c => c.y), 0),
            max = new Vector3Int(cells.Max(c => c.x) + 1, cells.Max(c => c.y) + 1, 1)
        };
    }

    public class TilemapCollider2D : Collider2D
    {
        // True on a cell that holds a tile; the point is in the tilemap's space.
        public bool OverlapPoint(Vector2 point)
        {
            var map = GetComponent<Tilemap>();
            return map.HasTile(new Vector3Int(Mathf.FloorToInt(point.x / map.cellSize.x), Mathf.FloorToInt(point.y / map.cellSize.y)));
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.UIElements
{
    internal class Unused
    {
    }
}

namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    // The host presses and releases keys by control name ("a", "leftArrow", "enter", ...).
    public class Keyboard
    {
        public static Keyboard current = new();
        internal readonly List<InputAction> actions = new();
        private readonly HashSet<string> _pressed = new();
        internal bool IsPressed(string key) => _pressed.Contains(key);

        public void Press(string key) => Set(key, _pressed.Add(key));
        public void Release(string key) => Set(key, _pressed.Remove(key));

        private void Set(string key, bool changed)
        {
            if (!changed) return;
            foreach (var action in actions.ToList().Where(a => a.Binds(key))) action.Changed();
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }

        public struct CompositeSyntax
        {
            internal InputAction action;

            /// <summary>
            /// Any part not named "Negative" counts as positive, and the composite kind passed to
            /// AddCompositeBinding is never read.
            /// </summary>
            public CompositeSyntax With(string part, string path)
            {
                (part == "Negative" ? action._negative : action._positive).Add(path.Replace("<Keyboard>/", ""));
                return this;
            }
        }

        private readonly List<string> _positive = new(), _negative = new();
        private bool _enabled;
        private float _value;
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            if (binding != null) AddBinding(binding);
        }

        public void AddBinding(string path) => _positive.Add(path.Replace("<Keyboard>/", ""));
        public CompositeSyntax AddCompositeBinding(string composite) => new() { action = this };

        public void Enable()
        {
            if (!_enabled) Keyboard.current.actions.Add(this);
            _enabled = true;
        }

        /// <summary>
        /// Only a float is held, so asking for any other type, such as Vector2, fails the cast,
        /// while Unity reads the value type of the binding.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => (TValue)(object)_value;

        internal bool Binds(string key) => _positive.Contains(key) || _negative.Contains(key);

        internal void Changed()
        {
            var keyboard = Keyboard.current;
            var last = _value;
            _value = (_positive.Any(keyboard.IsPressed) ? 1 : 0) - (_negative.Any(keyboard.IsPressed) ? 1 : 0);
            if (last == 0 && _value != 0) started?.Invoke(default);
            if (_value != 0 && _value != last) performed?.Invoke(default);
            if (last != 0 && _value == 0) canceled?.Invoke(default);
        }
    }
}
