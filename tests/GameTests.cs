using System;
using System.Linq;
using Bubble;
using Bubble.Audio;
using Bubble.Level;
using Bubble.Level.Components;
using Fluid;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using White.Core.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test for each thing a player does, then the rules beneath them, each on a fresh scene of the start.
public class GameTests
{
    private readonly Scene _scene = new();

    private static void Tap(string key)
    {
        Keyboard.current.Press(key);
        PlayerLoop.Frame();
        Keyboard.current.Release(key);
    }

    private static void Hold(string key, int frames)
    {
        Keyboard.current.Press(key);
        Scene.Frames(frames);
        Keyboard.current.Release(key);
    }

    private string LevelText => _scene.Find("LevelText").GetComponent<Text>().text;

    // Enter level 1 and wait out the transition and the bubbles' cool time.
    private BubbleCore[] EnterLevel1()
    {
        Tap("d");
        Tap("enter");
        Scene.Frames(30);
        return _scene.Bubbles();
    }

    private GameObject Obj(string name) => _scene.Find(name);

    [Fact]
    public void Start_LocksCursorPlaysFirstBgmShowsTitle()
    {
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        var music = BgmPlayer.Instance.GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("bgm0", music.clip.name);
        Assert.Equal("", LevelText);
        Assert.Equal(0, Obj("InGame").GetComponent<Graphic>().color.a);
    }

    [Fact]
    public void Browse_StepsLevelsAndWarnsAtBothEndsAndOnTitleSubmit()
    {
        var warns = new System.Collections.Generic.List<int>();
        SelectLevel.Instance.OnWarn += warns.Add;
        Tap("leftArrow");
        Tap("enter");
        Scene.Frames(5);
        Assert.True(MainCam.Instance.transform.position.x < 0 || MainCam.Instance.transform.position.y < 0);
        Tap("d");
        Assert.Equal("1 Unlock", LevelText);
        Tap("rightArrow");
        Tap("d");
        Assert.Equal("2 Unlock", LevelText);
        Assert.Equal(new[] { -1, 0, 1 }, warns);
        Assert.Null(SelectLevel.Instance.CurrentLevel);
    }

    [Fact]
    public void Enter_InstantiatesLevelWidensCameraAndPlacesBubbles()
    {
        var bubbles = EnterLevel1();
        Assert.True(SelectLevel.Instance.InLevel);
        Assert.Equal("Level1(Clone)", UnityEngine.Object.FindAnyObjectByType<Level>().name);
        Assert.Equal(new[] { true, true, false }, _scene.Root.GetComponentsInChildren<Bubble.Ui.StarUi>(true).Select(s => s.gameObject.activeSelf));
        Assert.Equal(1, Obj("InGame").GetComponent<Graphic>().color.a, 2);
        Assert.Equal(0, Obj("Menu").transform.localScale.x, 2);
        Assert.True(MainCam.Instance.Main.orthographicSize > 5.5f);
        Assert.Equal(new Vector3(-2.4f, 0, 0), bubbles[0].transform.position);
        Assert.All(bubbles, b => Assert.Equal(20, b.PointsNum));
        Assert.All(bubbles, b => Assert.Equal(1, b.SpriteShape.spriteShapeRenderer.color.a, 2));
    }

    [Fact]
    public void Turn_MoveTurnsTheLevelClockwiseWithD()
    {
        EnterLevel1();
        var level = SelectLevel.Instance.CurrentLevel.transform;
        Hold("d", 2); // across 0/360 the fluid's inertia takes the small step, not 358 degrees
        Assert.InRange(Scene.Get<float>(SelectLevel.Instance.CurrentLevel.Fluid, "_rotDiffer"), -2f, 0f);
        Hold("d", 48);
        Assert.Equal(300, level.eulerAngles.z, 0);
        Hold("a", 25);
        Assert.Equal(330, level.eulerAngles.z, 0);
    }

    [Fact]
    public void Spray_HoldingWTurnsSprayer1OnUntilReleased()
    {
        EnterLevel1();
        var fluid = SelectLevel.Instance.CurrentLevel.Fluid;
        Vector2 Force(int i) => Scene.Get<Vector2>(Scene.Get<Array>(fluid, "_interactionForces").GetValue(i), "Force");
        var nozzle = Obj("Sprayer1").GetComponent<FsInteractionForce>();
        Keyboard.current.Press("w");
        Scene.Frames(60);
        Assert.NotEqual(Vector2.zero, Force(1));
        Assert.Equal(Vector2.zero, Force(0));
        Assert.NotEqual(Vector2.zero, Force(2));
        Assert.True(Scene.Get<SpriteRenderer>(nozzle, "spriteRenderer").transform.localPosition.y < -0.25f);
        Keyboard.current.Release("w");
        Scene.Frames(2);
        Assert.Equal(Vector2.zero, Force(1));
    }

    [Fact]
    public void Fluid_ParticlesStartOffTilesAndTilesMergeIntoBoxes()
    {
        EnterLevel1();
        var fluid = SelectLevel.Instance.CurrentLevel.Fluid;
        var tiles = new[] { (-2, -2), (-1, -2), (0, -2), (1, -2), (3, 0), (3, 1), (3, 2) };
        Assert.DoesNotContain(Scene.Get<Vector2[]>(fluid, "_positions"),
            p => tiles.Contains((Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y))));
        var count = Scene.Get<int>(fluid, "_validBoxCollidersNum");
        var boxes = Scene.Get<Array>(fluid, "_boxColliders").Cast<object>().Take(count)
            .Select(b => (pos: Scene.Get<Vector2>(b, "Pos"), extend: Scene.Get<Vector2>(b, "Extend"))).ToList();
        Assert.InRange(count, 2, 4); // 7 tiles, merged
        Assert.All(tiles, t => Assert.Contains(boxes, b =>
            Mathf.Abs(t.Item1 + 0.5f - b.pos.x) < b.extend.x && Mathf.Abs(t.Item2 + 0.5f - b.pos.y) < b.extend.y));
        // 22 more runs than those: more than the first 20 boxes, all become colliders
        Tap("escape");
        Scene.Frames(30);
        var map = Scene.Get<Tilemap>(Scene.Get<System.Collections.Generic.List<Level>>(SelectLevel.Instance, "levels")[0].Fluid, "mapCollider");
        for (var x = -10; x <= 10; x += 2)
        {
            map.SetTile(new Vector3Int(x, 5), new TileBase());
            map.SetTile(new Vector3Int(x, 7), new TileBase());
        }
        Tap("enter");
        Scene.Frames(30);
        Assert.Equal(count + 22, Scene.Get<int>(SelectLevel.Instance.CurrentLevel.Fluid, "_validBoxCollidersNum"));
    }

    [Fact]
    public void SoftBody_ChangeNumResizesAndRemovesPointsOnTheGivenSide()
    {
        var bubble = EnterLevel1()[0];
        Assert.Equal(20, bubble.SpriteShape.spline.GetPointCount());
        Assert.Equal(20, bubble.GetComponent<PolygonCollider2D>().points.Length);
        var distances = Scene.Get<System.Collections.Generic.List<float>>(bubble, "_pointsDis");
        for (var i = 0; i < 20; i++) distances[i] = i;
        bubble.ChangeNum(18, Vector2.down);
        Assert.DoesNotContain(10f, distances);
        Assert.DoesNotContain(11f, distances);
        Assert.Equal(18, distances.Count);
        bubble.ChangeNum(30, Vector2.up);
        Assert.Equal(1.2f, bubble.Radius, 3);
        Assert.Equal(1.7f, bubble.GetComponent<Rigidbody2D>().mass, 3);
        Assert.Equal(0.8f, bubble.GetComponent<CircleCollider2D>().radius, 3);
        PlayerLoop.Frame();
        for (var i = 0; i < 30; i++) distances[i] = i;
        bubble.ChangeNum(25, new Vector2(0.2f, 1)); // toward point 29: the removal wraps past the ring's end
        Assert.Equal(Enumerable.Range(4, 25).Select(i => (float)i), distances);
        Assert.Equal(25, bubble.SpriteShape.spline.GetPointCount());
    }

    [Fact]
    public void Drift_FluidForceReachesBubbleButNotDuringTransition()
    {
        var bubble = EnterLevel1()[0];
        var fluid = SelectLevel.Instance.CurrentLevel.Fluid;
        fluid.transform.parent.rotation = Quaternion.AngleAxis(90, Vector3.forward);
        bubble.transform.position = new Vector3(0.3f, 0.3f, 0); // (0.3, -0.3) in the level
        // what the GPU would have left: particle 0 in cell key 0 near the bubble, moving along the level's x at 5
        Scene.Get<int[]>(fluid, "_startIndices")[0] = 0;
        Scene.Get<Vector2[]>(fluid, "_positions")[0] = new Vector2(0.4f, -0.3f);
        Scene.Get<Vector2[]>(fluid, "_velocities")[0] = new Vector2(5, 0);
        PlayerLoop.Frame();
        var body = bubble.GetComponent<Rigidbody2D>();
        Assert.Equal(30, body.totalForce.y, 1);
        Tap("escape");
        PlayerLoop.Frame();
        Assert.Equal(Vector2.zero, body.totalForce);
    }

    [Fact]
    public void Sponge_ShrinksAbove8PopsAt8OrFewerWithSoundAndParticle()
    {
        var bubbles = EnterLevel1();
        Scene.Hit(bubbles[0].gameObject, Obj("SpongeBlock"), 1);
        Assert.Equal(15, bubbles[0].PointsNum);
        Assert.True(BubbleEffect.Instance.GetComponent<AudioSource>().isPlaying);
        Assert.Single(BubbleEffect.Instance.GetComponentsInChildren<ParticleSystem>());
        Scene.Hit(bubbles[0].gameObject, Obj("SpongeBlock"), 1); // within the cool time
        Assert.Equal(15, bubbles[0].PointsNum);
        bubbles[1].ChangeNum(8, Vector2.up);
        Scene.Hit(bubbles[1].gameObject, Obj("SpongeBlock"), 1);
        Assert.False(bubbles[1].gameObject.activeSelf);
        Assert.True(bubbles[1].Dead);
    }

    [Fact]
    public void Merge_SlowContactUpperTakesBothFastDoesNot()
    {
        var bubbles = EnterLevel1();
        bubbles[1].transform.position = new Vector3(0, 1, 0);
        Scene.Hit(bubbles[0].gameObject, bubbles[1].gameObject, 5);
        Assert.Equal(20, bubbles[0].PointsNum);
        Scene.Frames(6);
        Scene.Hit(bubbles[0].gameObject, bubbles[1].gameObject, 0.5f);
        Assert.Equal(28, bubbles[1].PointsNum);
        Assert.False(bubbles[0].gameObject.activeSelf);
    }

    [Fact]
    public void Split_HardOrIronBallHitSplitsOnlyAbove8()
    {
        var bubbles = EnterLevel1();
        Scene.Hit(bubbles[0].gameObject, Obj("IronBall"), 0.1f);
        Assert.Equal(new[] { 14, 20, 14 }, _scene.Bubbles().Select(b => b.PointsNum));
        Scene.Hit(bubbles[1].gameObject, Obj("Pet"), 1);
        Assert.Equal(20, bubbles[1].PointsNum);
        Scene.Hit(bubbles[1].gameObject, Obj("Pet"), 10);
        Assert.Equal(14, bubbles[1].PointsNum);
        bubbles[0].ChangeNum(8, Vector2.up);
        Scene.Frames(6);
        Scene.Hit(bubbles[0].gameObject, Obj("IronBall"), 10);
        Assert.Equal(8, bubbles[0].PointsNum);
    }

    [Fact]
    public void Pet_CarriedToCentreAndDroppedOnExitOrWhenTooSmall()
    {
        var bubbles = EnterLevel1();
        var pet = Obj("Pet");
        Scene.Trigger("OnTriggerEnter2D", bubbles[0].gameObject, pet);
        Scene.Frames(20);
        Assert.Equal(bubbles[0].transform.position, pet.transform.position);
        Scene.Trigger("OnTriggerExit2D", bubbles[0].gameObject, pet);
        bubbles[0].transform.position = Vector3.zero;
        Scene.Frames(5);
        Assert.NotEqual(Vector3.zero, pet.transform.position);
        Scene.Set(pet.GetComponent<Pet>(), "needRadius", 0.7f);
        Scene.Trigger("OnTriggerEnter2D", bubbles[0].gameObject, pet);
        Scene.Hit(bubbles[0].gameObject, Obj("SpongeBlock"), 1);
        Assert.Null(Scene.Get<Pet>(bubbles[0].GetComponent<BubbleInteract>(), "_bringPet"));
    }

    [Fact]
    public void Stars_LightUiAndLastOnePassesLevelWithSuccess()
    {
        var bubbles = EnterLevel1();
        Level passed = null;
        SelectLevel.Instance.OnPassLevel += level => passed = level;
        Scene.Trigger("OnTriggerEnter2D", Obj("Star0"), bubbles[0].gameObject);
        Scene.Trigger("OnTriggerEnter2D", Obj("Star0"), bubbles[1].gameObject); // played once
        Scene.Frames(20);
        Assert.Equal(1, Obj("StarUi0").GetComponent<Graphic>().color.a, 2);
        Assert.True(Obj("StarUi1").GetComponent<Graphic>().color.a < 0.5f);
        Assert.Equal(0, Obj("Star0").transform.GetChild(0).localScale.x, 2);
        Assert.Null(passed);
        Scene.Trigger("OnTriggerEnter2D", Obj("Star1"), bubbles[0].gameObject);
        Assert.NotNull(passed);
        Scene.Frames(30);
        Assert.False(SelectLevel.Instance.InLevel);
        Assert.Equal("2 Unlock", LevelText);
        Tap("a");
        Assert.Equal("1 Success", LevelText);
    }

    [Fact]
    public void Back_DestroysEntitiesReturnsBubblesAndMenu()
    {
        EnterLevel1();
        Assert.Equal(1, EntityLocate.Instance.transform.childCount);
        var level = SelectLevel.Instance.CurrentLevel.transform;
        Tap("escape");
        Hold("d", 8);
        Assert.Equal(0, level.eulerAngles.z);
        Assert.Equal(0, EntityLocate.Instance.transform.childCount);
        Assert.All(_scene.Bubbles(), b => Assert.True(b.SpriteShape.spriteShapeRenderer.color.a < 0.5f));
        Scene.Frames(30);
        Assert.Empty(_scene.Bubbles());
        Assert.Null(UnityEngine.Object.FindAnyObjectByType<Level>());
        Assert.Equal(1, Obj("Menu").transform.localScale.x, 2);
        Assert.True(MainCam.Instance.Main.orthographicSize < 4.2f);
    }

    [Fact]
    public void Restart_EndsInsideTheSameLevelAtNormalSpeed()
    {
        EnterLevel1();
        SelectLevel.Instance.CurrentLevel.transform.rotation = Quaternion.AngleAxis(40, Vector3.forward);
        Tap("r");
        Scene.Frames(5);
        Assert.Equal(1.3f, Time.timeScale);
        Scene.Frames(60);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SelectLevel.Instance.InLevel);
        Assert.Equal("Level1(Clone)", SelectLevel.Instance.CurrentLevel.name);
        Assert.Equal(0, SelectLevel.Instance.CurrentLevel.transform.eulerAngles.z);
        Assert.Equal(2, _scene.Bubbles().Length);
    }

    [Fact]
    public void Effects_ParticleReturnsToPoolAfterItsDuration()
    {
        BubbleEffect.Instance.PlayParticle(EnterLevel1()[0]);
        var particle = BubbleEffect.Instance.GetComponentsInChildren<ParticleSystem>().Single();
        Assert.True(particle.isPlaying);
        Scene.Frames(51);
        Assert.False(particle.gameObject.activeSelf);
    }

    [Fact]
    public void Pieces_WeedRightsItselfSpongeDestroysBubble()
    {
        var bubbles = EnterLevel1();
        Assert.Equal(EntityLocate.Instance.transform, Obj("IronBall").transform.parent);
        Hold("d", 30);
        Scene.Frames(100);
        var weedTurn = Obj("Weed").transform.eulerAngles.z;
        Assert.True(Mathf.Min(weedTurn, 360 - weedTurn) < 2);
        Scene.Trigger("OnTriggerEnter2D", Obj("Sponge"), bubbles[0].gameObject);
        Scene.Frames(10);
        Assert.True(bubbles[0].transform.localScale.x < 0.5f);
        Scene.Frames(15);
        Assert.False(bubbles[0]);
    }

    [Fact]
    public void Camera_ShakeComesBack()
    {
        MainCam.Instance.Shake(new Vector2(1, 1));
        Scene.Frames(8);
        Assert.True(MainCam.Instance.transform.position.x > 0.5f);
        Scene.Frames(20);
        Assert.Equal(new Vector3(0, 0, -10), MainCam.Instance.transform.position);
    }

    [Fact]
    public void Music_ChangeFadesOutSwitchesAndFadesIn()
    {
        var music = BgmPlayer.Instance.GetComponent<AudioSource>();
        BgmPlayer.Instance.Change(1);
        Scene.Frames(10);
        Assert.True(music.volume < 1);
        Assert.Equal("bgm0", music.clip.name);
        Scene.Frames(25);
        Assert.Equal("bgm1", music.clip.name);
        Assert.Equal(1, music.volume, 3);
    }
}
