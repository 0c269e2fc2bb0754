// The start: `game` puts Bootstrap on a new object; `match` loads the Volleyball.Runtime scene the way
// a scene file would. Both then run the player commands from standard input (shared/LAYOUT.md).
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Volleyball.Game;
using Volleyball.Physics;
using Volleyball.Runtime;

public static class Program
{
    public static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "game":
                LoadGame();
                break;
            case "match":
                LoadMatch();
                break;
            default:
                Console.Error.WriteLine("usage: Play game|match  (player commands on standard input)");
                return 2;
        }
        Player.Run(Console.In);
        return 0;
    }

    /// <summary>The game: Bootstrap on a new object builds everything else.</summary>
    public static Bootstrap LoadGame() => new GameObject("Bootstrap").AddComponent<Bootstrap>();

    // Objects are made inactive, their [SerializeField] fields set, then activated; the physics runner
    // last, so its Awake finds every ball, slime and arm already active.
    public static void LoadMatch()
    {
        var config = ScriptableObject.CreateInstance<PhysicsConfig>();
        config.name = "PhysicsConfig";

        var ball = Inactive("Ball").AddComponent<Ball>();
        Set(ball, "config", config);

        var left = MakeSlime("SlimeLeft", config, PlayerSide.Left, new Vector2(-5f, -8f), "<Keyboard>/a", "<Keyboard>/d", "<Keyboard>/w");
        var right = MakeSlime("SlimeRight", config, PlayerSide.Right, new Vector2(5f, -8f), "<Keyboard>/leftArrow", "<Keyboard>/rightArrow", "<Keyboard>/upArrow");

        var match = Inactive("Match").AddComponent<MatchController>();
        Set(match, "config", config);
        Set(match, "ball", ball);
        Set(match, "slimeLeft", left);
        Set(match, "slimeRight", right);

        var hudGo = Inactive("ScoreHud");
        var text = hudGo.AddComponent<TextMeshPro>();
        var hud = hudGo.AddComponent<ScoreHud>();
        Set(hud, "match", match);
        Set(hud, "scoreText", text);

        var runner = Inactive("SlimePhysicsRunner").AddComponent<SlimePhysicsRunner>();
        Set(runner, "match", match);

        foreach (Component c in new Component[] { ball, left, right, match, hud, runner })
            c.gameObject.SetActive(true);
    }

    // A slime with its Arms (which brings its LineRenderer) on the same object.
    private static Slime MakeSlime(string name, PhysicsConfig config, PlayerSide side, Vector2 start, string negative, string positive, string jump)
    {
        var go = Inactive(name);
        var slime = go.AddComponent<Slime>();
        var move = new InputAction("Move", InputActionType.Value);
        move.AddCompositeBinding("1DAxis").With("Negative", negative).With("Positive", positive);
        Set(slime, "config", config);
        Set(slime, "initialPosition", start);
        Set(slime, "side", side);
        Set(slime, "moveAction", InputActionReference.Create(move));
        Set(slime, "jumpAction", InputActionReference.Create(new InputAction("Jump", InputActionType.Button, jump)));

        var arms = go.AddComponent<Arms>();
        Set(arms, "slime", slime);
        Set(arms, "config", config);
        return slime;
    }

    public static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // Sets a serialized field, as the scene file would.
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
