using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using Xunit;

// The mod's state is static and the plug-in is loaded once, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoundsRoulette.Tests
{
    /// <summary>
    /// Plays the loader's and the game's part: loads the plug-in once per run, lays a new scene for each
    /// test, triggers hooks and runs frames through the engine stand-in.
    /// </summary>
    static class Host
    {
        internal const float Step = 1f / 60f;
        internal static readonly string ConfigPath = Path.Combine("BepInEx", "config", RoulettePlugin.ModId + ".cfg");
        internal static readonly GameObject Loader;
        internal static GameManager Manager;
        internal static MainMenuHandler Menu;
        internal static Player[] Players;

        static Host()
        {
            if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
            Loader = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(Loader);
            Loader.AddComponent<RoulettePlugin>();
            Engine.Frame(Step);
        }

        /// <summary>A new scene, offline, with a camera, the menus and two players; the game plays unless told otherwise.</summary>
        internal static void Scene(bool playing = true)
        {
            PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = PhotonNetwork.OfflineMode = false;
            GameModeManager.CurrentHandler = null;
            Loader.GetComponent<RoulettePlugin>().StopAllCoroutines();
            Trigger("GameEnd");
            RouletteToggle.On = true;
            if (RoulettePlugin.SpinChance.Value != 1f) RoulettePlugin.SpinChance.Value = 1f;
            NetworkingManager.SentToOthers.Clear();
            Engine.Reset();
            new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            Manager = new GameObject("GameManager").AddComponent<GameManager>();
            Manager.isPlaying = playing;
            Menu = new GameObject("MainMenu").AddComponent<MainMenuHandler>();
            Menu.isOpen = !playing;
            new GameObject("CharacterSelection").AddComponent<CharacterSelectionMenu>();
            Players = new[] { Game.SpawnPlayer(0, 0, new Vector3(-4f, 0f, 0f), keyboard: true), Game.SpawnPlayer(1, 1, new Vector3(4f, 0f, 0f)) };
            Run(0.25f);
        }

        internal static void Run(float seconds)
        {
            for (var t = 0f; t < seconds - 1e-4f; t += Step) Engine.Frame(Step);
        }

        internal static void Press(KeyCode key)
        {
            Engine.Press(key);
            Engine.Frame(Step);
            Engine.Release(key);
        }

        internal static UnityEngine.Coroutine Start(string hook) =>
            Loader.GetComponent<RoulettePlugin>().StartCoroutine(GameModeManager.TriggerHook(hook));

        internal static void Trigger(string hook)
        {
            var routine = Start(hook);
            while (!routine.Finished) Engine.Frame(Step);
        }

        internal static int Id(string name) => Modifiers.All.FindIndex(m => m.Name == name);

        /// <summary>Only these modifiers may be rolled; the others are switched off in the config.</summary>
        internal static void EnableOnly(params string[] names)
        {
            for (var i = 0; i < Modifiers.All.Count; i++)
            {
                var on = names.Contains(Modifiers.All[i].Name);
                if (RoulettePlugin.Enabled[i].Value != on) RoulettePlugin.Enabled[i].Value = on;
            }
        }

        internal static List<string> Labels() => Engine.Drawn.Where(d => d.text != null).Select(d => d.text).ToList();

        /// <summary>What a round's wheel showed: its segment labels, the result and how long the result stayed.</summary>
        internal class Spin
        {
            public string[] Wheel;
            public string Result;
            public float Shown;
        }

        /// <summary>Triggers RoundStart and runs frames until it ends; arrive runs after the first frame.</summary>
        internal static Spin Round(Action arrive = null)
        {
            var spin = new Spin();
            var landed = 0f;
            var routine = Start("RoundStart");
            for (var frame = 0; !routine.Finished; frame++)
            {
                Engine.Frame(Step);
                if (frame == 0) arrive?.Invoke();
                var labels = Labels();
                var hub = labels.IndexOf("?");
                if (hub >= 0 && spin.Wheel == null) spin.Wheel = labels.Take(hub).ToArray();
                var title = labels.IndexOf("~ ROULETTE ~");
                if (title >= 0 && title + 1 < labels.Count && spin.Result == null) { spin.Result = labels[title + 1]; landed = Time.unscaledTime; }
            }
            if (spin.Result != null) spin.Shown = Time.unscaledTime - landed;
            return spin;
        }

        /// <summary>A round on a client in a room, with the host's picks arriving during the wait.</summary>
        internal static Spin ClientRound(int seed, params string[] picks)
        {
            PhotonNetwork.InRoom = true;
            PhotonNetwork.IsMasterClient = false;
            return Round(() => NetworkingManager.RPC(typeof(RoulettePlugin), nameof(RoulettePlugin.RPC_Spin), picks.Select(Id).ToArray(), seed));
        }

        /// <summary>Every field of every component of the players and their children, private ones too.</summary>
        internal static Dictionary<string, object> Fields()
        {
            var values = new Dictionary<string, object>();
            foreach (var p in Players)
                foreach (var c in p.GetComponentsInChildren<Component>())
                    for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            values[$"{p.playerID}/{c.gameObject.name}/{c.GetType().Name}.{f.Name}"] = f.GetValue(c);
            return values;
        }

        internal static List<string> Changed(Dictionary<string, object> before) =>
            Fields().Where(kv => !Equals(before[kv.Key], kv.Value)).Select(kv => $"{kv.Key}: {before[kv.Key]} -> {kv.Value}").ToList();

        internal static TextMeshProUGUI Text(string name) => GameObject.Find(name)?.GetComponent<TextMeshProUGUI>();
    }
}
