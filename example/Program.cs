// The start: builds the scene, then plays it one command a line from standard input.
using System;
using System.Linq;
using Bubble;
using Bubble.Audio;
using Bubble.Level;
using Bubble.Level.Components;
using Fluid;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using White.Core.Input;

// The constructor ends by playing one frame, so the game has already started before the first
// command is read.
var scene = new Scene();
string line;
// ReadLine gives null at the end of input, which ends the run; each line is one command of
// space-separated words.
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines whose first word begins with '#' are skipped, so a command script can
    // carry its own remarks.
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    // A missing word throws IndexOutOfRangeException, a bad number FormatException, and an unknown
    // object name FormatException through Object; any of these prints a notice and the next line
    // is still read, while any other exception ends the program.
    try
    {
        Run(words);
    }
    catch (Exception e) when (e is IndexOutOfRangeException or ArgumentOutOfRangeException or FormatException or NullReferenceException)
    {
        Console.WriteLine($"cannot do '{line}': check its words and names");
    }
}

void Run(string[] w)
{
    switch (w[0])
    {
        case "press": Keyboard.current.Press(w[1]); break;
        case "release": Keyboard.current.Release(w[1]); break;
        // Press, play one frame, then release, so the key is held across exactly one played frame.
        case "tap":
            Keyboard.current.Press(w[1]);
            PlayerLoop.Frame();
            Keyboard.current.Release(w[1]);
            break;
        // Plays n frames; zero or a negative count plays none.
        case "wait": Scene.Frames(int.Parse(w[1])); break;
        // hit a b speed: both named objects get OnCollisionEnter2D, each with the other's
        // collider, as Scene.Hit builds them.
        case "hit": Scene.Hit(Object(w[1]), Object(w[2]), float.Parse(w[3])); break;
        case "enter": Scene.Trigger("OnTriggerEnter2D", Object(w[1]), Object(w[2])); break;
        case "exit": Scene.Trigger("OnTriggerExit2D", Object(w[1]), Object(w[2])); break;
        case "music": BgmPlayer.Instance.Change(int.Parse(w[1])); break;
        case "show": Show(); break;
        default: Console.WriteLine($"unknown command: {w[0]} (press, release, tap, wait, hit, enter, exit, music, show)"); break;
    }
}

// An unknown name, or a bubble index past the last active bubble, throws FormatException instead
// of giving null, so the command loop's handler reports it.
GameObject Object(string name) => scene.Find(name) ?? throw new FormatException();

// Prints a snapshot of the game's state, several parts read from private fields by reflection
// through Scene.Get; a named UI object that is missing throws NullReferenceException, which the
// command loop catches.
void Show()
{
    var select = SelectLevel.Instance;
    var menu = scene.Find("Menu");
    Console.WriteLine($"menu: '{scene.Find("LevelText").GetComponent<Text>().text}' scale {menu.transform.localScale.x:0.00}");
    var level = select.CurrentLevel;
    // A missing or destroyed level converts to false, so only a live current level prints its name
    // and angle.
    Console.WriteLine(select.InLevel && level
        ? $"in level: {level.name} turned {level.transform.eulerAngles.z:0.0}"
        : $"in level: no{(select.EnterLeveling ? " (transition)" : "")}");
    var bubbles = scene.Bubbles();
    for (var i = 0; i < bubbles.Length; i++)
    {
        var pet = Scene.Get<Pet>(bubbles[i].GetComponent<BubbleInteract>(), "_bringPet");
        var alpha = bubbles[i].SpriteShape.spriteShapeRenderer.color.a;
        Console.WriteLine($"bubble{i}: points {bubbles[i].PointsNum} radius {bubbles[i].Radius:0.00} at {(Vector2)bubbles[i].transform.position} " +
                          $"alpha {alpha:0.00} carrying {(pet ? pet.name : "nothing")}");
    }
    foreach (var pet in scene.Root.GetComponentsInChildren<Pet>()) Console.WriteLine($"pet: {pet.name} at {(Vector2)pet.transform.position}");
    var stars = scene.Root.GetComponentsInChildren<Bubble.Ui.StarUi>();
    // A star counts as lit only above alpha 0.99, so one still fading in from StarUi's dim 0.2 is
    // not counted yet.
    Console.WriteLine($"in-game ui alpha {scene.Find("InGame").GetComponent<Graphic>().color.a:0.00}; " +
                      $"stars lit {stars.Count(s => s.GetComponent<Graphic>().color.a > 0.99f)} of {stars.Length}");
    foreach (var sprayer in scene.Root.GetComponentsInChildren<FsInteractionForce>())
        Console.WriteLine($"sprayer {Scene.Get<int>(sprayer, "index")}: {(Scene.Get<bool>(sprayer, "_lastFrameOn") ? "on" : "off")}");
    var entities = EntityLocate.Instance.transform;
    Console.WriteLine("entities: " + string.Join(", ", Enumerable.Range(0, entities.childCount).Select(i => entities.GetChild(i).name)));
    Console.WriteLine($"camera: size {MainCam.Instance.Main.orthographicSize:0.00} at {(Vector2)MainCam.Instance.transform.position}");
    var music = BgmPlayer.Instance.GetComponent<AudioSource>();
    Console.WriteLine($"music: {music.clip?.name} volume {music.volume:0.00}; cursor {Cursor.lockState}; time scale {Time.timeScale:0.0}");
}
