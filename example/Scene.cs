// The host's part: builds the scene in code as Unity would load it (values set as the inspector
// would; art is blank placeholders), and stands in for the physics world's messages.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bubble;
using Bubble.Audio;
using Bubble.Level;
using Bubble.Level.Components;
using Bubble.Ui;
using Fluid;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;
using UnityEngine.UI;
using White.Core.Input;

/// <summary>
/// Builds the whole test scene in its constructor, then serves Program as a lookup for objects and
/// bubbles and as the sender of collision and trigger messages.
/// </summary>
public class Scene
{
    /// <summary>
    /// Parent of every live object; Find and Show search only below it.
    /// </summary>
    public readonly GameObject Root = new("Scene");
    /// <summary>
    /// The bubble template and both level templates are built under this object, so their scripts
    /// never run in place.
    /// </summary>
    private readonly GameObject _prefabs = new("Prefabs"); // assets: never active
    private readonly Sprite _blank = new() { name = "blank" };
    /// <summary>
    /// Read from FluidSimulation.compute beside the program's binaries; a missing file throws while
    /// the Scene is being constructed.
    /// </summary>
    private readonly ComputeShader _fluidShader =
        new(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FluidSimulation.compute"))) { name = "FluidSimulation" };

    // Sets a serialized field, as the inspector does; reads one back for the host's view.
    public static void Set(object target, string field, object value) => FieldOf(target, field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)FieldOf(target, field).GetValue(target);

    /// <summary>
    /// GetField with NonPublic finds only private fields declared on that exact type, so the loop
    /// climbs BaseType to reach a private field declared in a base class; with no match anywhere t
    /// ends as null and GetField throws NullReferenceException.
    /// </summary>
    private static FieldInfo FieldOf(object target, string field)
    {
        for (var t = target.GetType(); ; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is { } f) return f;
    }

    /// <summary>
    /// Creates a named child of parent at local position (x, y) with the given components.
    /// </summary>
    private static GameObject Go(string name, GameObject parent, float x = 0, float y = 0, params Type[] types)
    {
        var go = new GameObject(name, types.Where(typeof(Transform).IsAssignableFrom).ToArray());
        go.transform.SetParent(parent.transform, false);
        // Only Transform kinds such as RectTransform go to the constructor; the other components
        // are added after parenting, so under the inactive Root or _prefabs their Awake waits
        // until Set has filled their fields.
        foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) go.AddComponent(t);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    public Scene()
    {
        PlayerLoop.Reset();
        // Layers are added only when absent, so building a second Scene in one run does not repeat
        // them; the bubble template and the sponge block take these layers by name.
        foreach (var layer in new[] { "Bubble", "Sponge" }.Where(l => !LayerMask.Names.Contains(l))) LayerMask.Names.Add(layer);
        // Root stays inactive until every serialized field is set, so Awake methods such as
        // SelectLevelUi's, which subscribes to selectLevel's events, find their references already
        // filled.
        Root.SetActive(false);
        _prefabs.SetActive(false);

        var cam = Go("Main Camera", Root, 0, 0, typeof(Camera), typeof(MainCam));
        // A z of -10 puts the camera in front of the scene's z = 0 plane; an orthographic size of
        // 4 is half the view height in world units.
        cam.transform.localPosition = new Vector3(0, 0, -10);
        cam.GetComponent<Camera>().orthographicSize = 4;
        Go("GameManager", Root, 0, 0, typeof(GameManager), typeof(InputHandler));
        var bgm = Go("Bgm", Root, 0, 0, typeof(BgmPlayer)).GetComponent<BgmPlayer>();
        Set(bgm, "bgms", new[] { "bgm0", "bgm1" }.Select(n => new AudioClip { name = n }).ToList());

        // The bubble pool's prefab is the inactive template built by BubblePrefab.
        Set(Go("Bubbles", Root, 0, 0, typeof(BubbleLocate)).GetComponent<BubbleLocate>(), "prefab", BubblePrefab());
        var effect = Go("BubbleEffect", Root, 0, 0, typeof(BubbleEffect));
        Set(effect.GetComponent<RandomAudioPlayer>(), "clips", new[] { "pop0", "pop1" }.Select(n => new AudioClip { name = n }).ToList());
        Set(effect.GetComponent<BubbleEffect>(), "prefab", Go("Pop", _prefabs, 0, 0, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        Go("Entities", Root, 0, 0, typeof(EntityLocate));

        var canvas = Go("Canvas", Root);
        var menu = Go("Menu", canvas, 0, 0, typeof(RectTransform));
        var levelText = Go("LevelText", menu, 0, 0, typeof(Text)).GetComponent<Text>();
        var inGame = Go("InGame", canvas, 0, 0, typeof(Image)).GetComponent<Image>();
        // Three in-game star images, one unit apart along x, each StarUi fading its own Image.
        var stars = Enumerable.Range(0, 3).Select(i =>
        {
            var star = Go("StarUi" + i, inGame.gameObject, i, 0, typeof(Image), typeof(StarUi));
            Set(star.GetComponent<StarUi>(), "star", star.GetComponent<Image>());
            return star.GetComponent<StarUi>();
        }).ToList();

        var select = Go("SelectLevel", Root, 0, 0, typeof(SelectLevel)).GetComponent<SelectLevel>();
        // Level1 is 12 wide with 2 stars and a 48 by 48 particle grid; Level2 is 9 wide with 1
        // star and a 24 by 24 grid.
        Set(select, "levels", new[] { Level("Level1", 12, 2, 48), Level("Level2", 9, 1, 24) }.ToList());
        Set(select, "outGameUis", new[] { (RectTransform)menu.transform }.ToList());
        Set(select, "inGameUis", new[] { (Graphic)inGame }.ToList());
        Set(select, "starUis", stars);
        var ui = Go("SelectLevelUi", canvas, 0, 0, typeof(SelectLevelUi)).GetComponent<SelectLevelUi>();
        Set(ui, "selectLevel", select);
        Set(ui, "levelText", levelText);

        Root.SetActive(true);
        PlayerLoop.Frame(); // the first frame: Start runs
    }

    /// <summary>
    /// Builds the inactive bubble template with its body, colliders, shape and interaction parts
    /// wired in as serialized fields.
    /// </summary>
    private BubbleCore BubblePrefab()
    {
        var go = Go("Bubble", _prefabs, 0, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PolygonCollider2D),
            typeof(SpriteShapeRenderer), typeof(SpriteShapeController), typeof(BubbleCore), typeof(BubbleInteract), typeof(AddFluidForce));
        go.layer = LayerMask.NameToLayer("Bubble");
        var core = go.GetComponent<BubbleCore>();
        var so = ScriptableObject.CreateInstance<BubbleSo>();
        var radius = 8 / 25f; // as SetRadius gives for 8 points
        Set(core, "set", so);
        Set(core, "circleCollider", go.GetComponent<CircleCollider2D>());
        Set(core, "body", go.GetComponent<Rigidbody2D>());
        Set(core, "spriteShape", go.GetComponent<SpriteShapeController>());
        Set(core, "polygonTrigger", go.GetComponent<PolygonCollider2D>());
        Set(core, "radius", radius);
        // With radius 8/25 = 0.32, minRadius is about 0.213 and maxRadius about 0.427; the circle
        // collider takes the minimum, and mass is 0.32 plus MassOffset, 0.82 with BubbleSo's
        // default 0.5.
        Set(core, "minRadius", radius * 2 / 3);
        Set(core, "maxRadius", radius * 4 / 3);
        go.GetComponent<CircleCollider2D>().radius = radius * 2 / 3;
        go.GetComponent<Rigidbody2D>().mass = radius + so.MassOffset;
        Set(go.GetComponent<BubbleInteract>(), "togetherSplitNeedSpeed", new Vector2(1, 4));
        return core;
    }

    /// <summary>
    /// Adds a SpriteRenderer to the given components and gives it the shared blank sprite.
    /// </summary>
    private GameObject Sprite(string name, GameObject parent, float x, float y, params Type[] types)
    {
        var go = Go(name, parent, x, y, types.Append(typeof(SpriteRenderer)).ToArray());
        go.GetComponent<SpriteRenderer>().sprite = _blank;
        return go;
    }

    /// <summary>
    /// Builds one level template under _prefabs: fluid with its tilemap and renderer, three
    /// sprayers, two bubble spawn points, starCount stars, a pet and the props.
    /// </summary>
    private Level Level(string name, float width, int starCount, int particles)
    {
        var level = Go(name, _prefabs, 0, 0, typeof(Level)).GetComponent<Level>();
        var fluid = Go("Fluid", level.gameObject, 0, 0, typeof(FluidSimulation)).GetComponent<FluidSimulation>();
        var so = ScriptableObject.CreateInstance<FluidSimulationSo>();
        Set(so, "horizontalNums", particles);
        Set(so, "verticalNums", particles);
        // For Level1, 12 / 48 = 0.25 per particle, less twice the FluidSimulationSo's
        // ParticleSize.
        Set(so, "spacing", width / particles - 2 * so.ParticleSize);
        var tilemap = Go("Tilemap", fluid.gameObject, 0, 0, typeof(Tilemap), typeof(TilemapCollider2D)).GetComponent<Tilemap>();
        // A row of four tiles in cells x = -2..1 at y = -2, then a column of three at x = 3, y =
        // 0..2.
        for (var x = -2; x < 2; x++) tilemap.SetTile(new Vector3Int(x, -2), new TileBase());
        for (var y = 0; y < 3; y++) tilemap.SetTile(new Vector3Int(3, y), new TileBase());
        var fluidRenderer = Sprite("FluidRenderer", fluid.gameObject, 0, 0);
        // The fluid renderer is scaled to the level width, 12 by 12 in Level1.
        fluidRenderer.transform.localScale = new Vector3(width, width, 1);
        Set(fluid, "fluidShader", _fluidShader);
        Set(fluid, "set", so);
        Set(fluid, "mapCollider", tilemap);
        Set(fluid, "fluidRenderer", fluidRenderer.GetComponent<SpriteRenderer>());
        Set(level, "fluid", fluid);
        Set(level, "width", width);

        for (var i = 0; i < 3; i++)
        {
            // Sprayers sit at x = -w/4, 0 and w/4, half a unit above -w/2: for width 12 that is x
            // = -3, 0, 3 at y = -5.5.
            var sprayer = Go("Sprayer" + i, level.gameObject, (i - 1) * width / 4, -width / 2 + 0.5f, typeof(FsInteractionForce));
            Set(sprayer.GetComponent<FsInteractionForce>(), "fluidSimulation", fluid);
            Set(sprayer.GetComponent<FsInteractionForce>(), "index", i);
            Set(sprayer.GetComponent<FsInteractionForce>(), "spriteRenderer", Sprite("Nozzle", sprayer, 0, 0).GetComponent<SpriteRenderer>());
        }
        // Level.Enter takes one pooled bubble per InsBubblePos, so these two spawn two bubbles, at
        // x = -2.4 and 2.4 in Level1.
        Go("BubblePos0", level.gameObject, -width / 5, 0, typeof(InsBubblePos));
        Go("BubblePos1", level.gameObject, width / 5, 0, typeof(InsBubblePos));
        for (var i = 0; i < starCount; i++)
        {
            // Stars sit one unit apart at height w/3, 4 in Level1; Level counts its StarInLel
            // children, so starCount is how many must be collected to pass.
            var star = Go("Star" + i, level.gameObject, i, width / 3, typeof(CircleCollider2D), typeof(ParticleSystem), typeof(StarInLel));
            Set(star.GetComponent<StarInLel>(), "particle", star.GetComponent<ParticleSystem>());
            Set(star.GetComponent<StarInLel>(), "spriteRenderer", Sprite("Sprite", star, 0, 0).GetComponent<SpriteRenderer>());
        }
        var pet = Sprite("Pet", level.gameObject, 0, 1, typeof(CircleCollider2D), typeof(Pet));
        Set(pet.GetComponent<Pet>(), "spriteRenderer", pet.GetComponent<SpriteRenderer>());
        // These two carry only a collider: the block is marked by its Sponge layer and the ball by
        // its IronBall tag.
        Sprite("SpongeBlock", level.gameObject, -width / 3, -1, typeof(CircleCollider2D)).layer = LayerMask.NameToLayer("Sponge");
        Sprite("IronBall", level.gameObject, width / 3, 1, typeof(CircleCollider2D), typeof(RemoteDestroy)).tag = "IronBall";
        var weed = Go("Weed", level.gameObject, 1, -1, typeof(GentleMoveWithFluid));
        Set(weed.GetComponent<GentleMoveWithFluid>(), "spriteRenderer", Sprite("Sprite", weed, 0, 0).GetComponent<SpriteRenderer>());
        Sprite("Sponge", level.gameObject, width / 3, -1, typeof(CircleCollider2D), typeof(Sponge));
        return level;
    }

    /// <summary>
    /// Plays n frames back to back; n of zero or less plays none.
    /// </summary>
    public static void Frames(int n)
    {
        for (var i = 0; i < n; i++) PlayerLoop.Frame();
    }

    // The bubbles out of the pool, "bubble0", "bubble1"... in their order under Bubbles; else any active object by name.
    public GameObject Find(string name) => name.StartsWith("bubble") && int.TryParse(name[6..], out var i)
        ? Bubbles().ElementAtOrDefault(i)?.gameObject
        : Root.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.gameObject.name == name)?.gameObject;

    /// <summary>
    /// GetComponentsInChildren skips inactive objects, so bubbles released to the pool drop out and
    /// later ones move down an index, changing which bubble "bubbleN" names.
    /// </summary>
    public BubbleCore[] Bubbles() => BubbleLocate.Instance.GetComponentsInChildren<BubbleCore>();

    // The physics world's messages: a collision at relative speed, a trigger entered or left.
    public static void Hit(GameObject a, GameObject b, float speed)
    {
        // The contact point is the midpoint of the two positions.
        var point = (Vector2)(a.transform.position + b.transform.position) / 2;
        // Each side gets the other's collider and a velocity pointing from itself toward the
        // other: a at (0, 0), b at (2, 0) and speed 3 give a (3, 0) and b (-3, 0); two objects at
        // one spot get zero, as normalized gives for a near-zero vector.
        foreach (var (to, other) in new[] { (a, b), (b, a) })
            to.SendMessage("OnCollisionEnter2D", new Collision2D
            {
                collider = other.GetComponent<Collider2D>(),
                relativeVelocity = ((Vector2)(other.transform.position - to.transform.position)).normalized * speed,
                contact = new ContactPoint2D { point = point }
            });
    }

    public static void Trigger(string message, GameObject a, GameObject b)
    {
        // a gets the message before b; GetComponent gives the first Collider2D found, or null for
        // an object without one.
        a.SendMessage(message, b.GetComponent<Collider2D>());
        b.SendMessage(message, a.GetComponent<Collider2D>());
    }
}
