// The start: plays the loader's and the game's part through the host-side calls of stubs/, so that the
// mod runs as in a game. Usage: dotnet run --project example -- [f7] [ROUNDS]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RoundsRoulette;
using TMPro;
using UnboundLib.GameModes;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Length of one simulated frame; every Run and Trigger moves the engine's clocks forward in
    /// steps of exactly this much.
    /// </summary>
    const float Step = 1f / 60f;
    static GameManager game;

    static void Main(string[] args)
    {
        // Invariant culture for the whole process, so that the floats printed below, such as the
        // camera roll, look the same whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The first argument that parses to a positive integer is the round count; "f7" and other
        // words parse to 0 and are passed over, so "f7 3" gives 3 and no number at all gives 1.
        var rounds = args.Select(a => int.TryParse(a, out var n) ? n : 0).FirstOrDefault(n => n > 0);
        if (rounds == 0) rounds = 1;

        // The game's scene: a camera, the menus and two players; player 1 walks right on the keyboard.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        var menu = new GameObject("MainMenu").AddComponent<MainMenuHandler>();
        menu.isOpen = true;
        new GameObject("CharacterSelection").AddComponent<CharacterSelectionMenu>();
        game = new GameObject("GameManager").AddComponent<GameManager>();
        var players = new[] { Game.SpawnPlayer(0, 0, new Vector3(-4f, -1f, 0f)), Game.SpawnPlayer(1, 1, new Vector3(4f, 2f, 0f), keyboard: true) };
        Engine.Press(KeyCode.D);

        // The loader.
        new GameObject("BepInEx_Manager").AddComponent<RoulettePlugin>();
        Console.WriteLine($"Loaded {RoulettePlugin.ModName} {RoulettePlugin.Version}; config file BepInEx/config/{RoulettePlugin.ModId}.cfg");
        // A second of frames (60 of them), so the plug-in's Start and first updates have run
        // before the lobby is looked at.
        Run(1f);

        // The lobby.
        PrintIndicator();
        if (args.Contains("f7", StringComparer.OrdinalIgnoreCase))
        {
            Console.WriteLine("F7 pressed");
            Engine.Press(KeyCode.F7);
            Run(Step);
            Engine.Release(KeyCode.F7);
            PrintIndicator();
        }

        // The game.
        menu.isOpen = false;
        game.isPlaying = true;
        GameModeManager.CurrentHandler = new GameModeHandler();
        Trigger("GameStart");
        for (var round = 1; round <= rounds; round++)
        {
            Console.WriteLine($"--- Round {round}");
            // The game revives the players with full health at each round's start.
            foreach (var p in players) { p.data.health = p.data.maxHealth; p.data.dead = false; }
            // Taken after the revive and before RoundStart, so both listings below compare against
            // the players as they begin this round.
            var before = players.Select(Snapshot).ToList();
            var wheelShown = false;
            var resultShown = false;
            // This callback runs after each frame of the hook, when Engine.Drawn holds only what
            // that frame's OnGUI pass drew.
            Trigger("RoundStart", () =>
            {
                var labels = Engine.Drawn.Where(d => d.text != null).Select(d => d.text).ToList();
                // The "?" label is taken as the end of the wheel's labels; a frame without it has
                // no wheel, and nothing is printed for that frame.
                var hub = labels.IndexOf("?");
                if (hub < 0) return;
                if (!wheelShown) Console.WriteLine("Wheel: " + string.Join(" | ", labels.Take(hub)));
                wheelShown = true;
                // The labels after the "~ ROULETTE ~" title are taken as the result; while nothing
                // follows the title yet, the next frame is tried.
                var result = labels.Skip(labels.IndexOf("~ ROULETTE ~") + 1).ToList();
                if (result.Count == 0 || resultShown) return;
                Console.WriteLine("Result: " + string.Join(" / ", result));
                resultShown = true;
            });
            if (!wheelShown) Console.WriteLine("No wheel this round");
            Run(3f);
            // Drawn is a list of structs, so with no match FirstOrDefault gives a default entry
            // whose text is null, which prints as "(none)".
            var corner = Engine.Drawn.FirstOrDefault(d => d.text != null && d.text.StartsWith("ROULETTE: ")).text;
            Console.WriteLine("Corner: " + (corner ?? "(none)"));
            Console.WriteLine("Camera roll: " + Camera.main.transform.rotation.eulerAngles.z);
            Console.WriteLine("Changed during the round:");
            PrintChanges(players, before);
            Trigger("RoundEnd");
            // One frame after the hook, so whatever it left is applied and drawn; the second
            // listing still compares with the snapshot from before RoundStart.
            Run(Step);
            Console.WriteLine("After RoundEnd:");
            PrintChanges(players, before);
        }
        Trigger("GameEnd");
        Console.WriteLine("Game over");
    }

    static void Run(float seconds)
    {
        // The 1e-4 margin keeps float rounding in t from adding a frame: Run(1f) is 60 frames,
        // Run(0.25f) is 15 and Run(Step) is one.
        for (var t = 0f; t < seconds - 1e-4f; t += Step) Engine.Frame(Step);
    }

    /// <summary>Runs a game-mode hook to its end, a frame at a time.</summary>
    static void Trigger(string hook, Action eachFrame = null)
    {
        // StartCoroutine steps the hook once right away, so a hook that never yields is already
        // finished and costs no frame.
        var routine = game.StartCoroutine(GameModeManager.TriggerHook(hook));
        while (!routine.Finished)
        {
            Engine.Frame(Step);
            eachFrame?.Invoke();
        }
    }

    static void PrintIndicator()
    {
        // GameObject.Find sees only active objects, so an indicator that is inactive or gone
        // prints as "(hidden)".
        Run(0.25f);
        foreach (var name in new[] { "Title", "Hint" })
            Console.WriteLine($"Indicator {name}: {GameObject.Find(name)?.GetComponent<TextMeshProUGUI>().text ?? "(hidden)"}");
    }

    /// <summary>Every field of every component of a player and its children, private ones too.</summary>
    static Dictionary<string, object> Snapshot(Player player)
    {
        var values = new Dictionary<string, object>();
        // Each component's type chain is walked up to, but not including, Component with
        // DeclaredOnly, so every field is read once at the class that declares it; two components
        // of one type on the same object share keys, and the later one wins.
        foreach (var c in player.GetComponentsInChildren<Component>())
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    values[(c.gameObject == player.gameObject ? "" : c.gameObject.name + "/") + $"{c.GetType().Name}.{f.Name}"] = f.GetValue(c);
        return values;
    }

    static void PrintChanges(Player[] players, List<Dictionary<string, object>> before)
    {
        var any = false;
        for (var i = 0; i < players.Length; i++)
            foreach (var (key, value) in Snapshot(players[i]))
                if (!Equals(before[i][key], value))
                {
                    Console.WriteLine($"  {players[i].gameObject.name} {key}: {before[i][key]} -> {value}");
                    any = true;
                }
        if (!any) Console.WriteLine("  nothing differs from before the round");
    }
}
