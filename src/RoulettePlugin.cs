/*
 * Rolls random round modifiers on the host and applies them on every client. Awake binds the
 * on/off switch, the spin chance and one enabled flag per modifier index, and Start hooks
 * game-mode events. At round start the host, or an offline or roomless game, draws modifier
 * indices and broadcasts them with a seed through RPC_Spin, which only stores them in Pending and
 * Seed. Every client then waits for Pending, plays the wheel and moves the entries into Active.
 * Round end, game start and game end all run Clear, which ends the active modifiers, drops them
 * and restores effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace RoundsRoulette
{
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class RoulettePlugin : BaseUnityPlugin
    {
        public const string ModId = "com.roundsroulette.rounds";
        public const string ModName = "Rounds Roulette";
        public const string Version = "0.1.2";

        internal static RoulettePlugin Instance;
        internal static ConfigEntry<float> SpinChance;
        internal static ConfigEntry<bool> RouletteOn;
        /// <summary>
        /// Keyed by position in Modifiers.All, so the pool and the RPC ids are indices into that
        /// list and need every client to hold it in the same order.
        /// </summary>
        internal static readonly Dictionary<int, ConfigEntry<bool>> Enabled = new Dictionary<int, ConfigEntry<bool>>();

        internal static readonly List<Modifier> Active = new List<Modifier>();
        internal static int[] Pending;
        internal static float RoundStartTime;
        internal static int Seed;

        private void Awake()
        {
            Instance = this;
            RouletteOn = Config.Bind(ModName, "Enabled", true, "Roulette on or off (F7 in the lobby).");
            SpinChance = Config.Bind(ModName, "SpinChance", 1f, "Chance (0-1) that the wheel spins at the start of a round.");
            for (var i = 0; i < Modifiers.All.Count; i++)
            {
                // Strips the name to letters and digits, and the zero-padded index prefix keeps
                // keys unique and sorted, e.g. index 7 named "Low Gravity!" becomes
                // "007_LowGravity".
                var key = new string(Modifiers.All[i].Name.Where(char.IsLetterOrDigit).ToArray());
                Enabled[i] = Config.Bind("Modifiers", i.ToString("000") + "_" + key, true, Modifiers.All[i].Desc);
            }
            new Harmony(ModId).PatchAll();
        }

        private void Start()
        {
            Unbound.RegisterCredits(ModName, new[] { "Rounds Roulette contributors" }, new string[0], new string[0]);
            Unbound.RegisterMenu(ModName, () => { }, BuildMenu, null, true);
            GameModeManager.AddHook("RoundStart", OnRoundStart);
            GameModeManager.AddHook("RoundEnd", OnRoundEnd);
            GameModeManager.AddHook("GameEnd", OnRoundEnd);
            GameModeManager.AddHook("GameStart", OnRoundEnd);
            gameObject.AddComponent<RouletteRunner>();
            gameObject.AddComponent<RouletteToggle>();
            // Push is the handshake callback, so the host resends its on/off state; on non-hosts
            // Push does nothing.
            Unbound.RegisterHandshake(ModId, RouletteToggle.Push);
        }

        private static void BuildMenu(GameObject menu)
        {
            MenuHandler.CreateText("ROUNDS ROULETTE", menu, out _, 60);
            MenuHandler.CreateText("The host's settings decide which modifiers can be rolled.", menu, out _, 24);
            MenuHandler.CreateSlider("Spin chance", menu, 30, 0f, 1f, SpinChance.Value, v => SpinChance.Value = v, out _);
            for (var i = 0; i < Modifiers.All.Count; i++)
            {
                var idx = i;
                MenuHandler.CreateToggle(Enabled[idx].Value, Modifiers.All[idx].Name + " - " + Modifiers.All[idx].Desc, menu, on => Enabled[idx].Value = on, 20);
            }
        }

        private static IEnumerator OnRoundStart(IGameModeHandler gm)
        {
            Clear();
            if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom)
            {
                var rng = new System.Random();
                var ids = new List<int>();
                // With SpinChance 1 every round spins, because NextDouble is below 1; with 0 none
                // does. When nothing spins, ids stays empty but is still sent, so clients leave
                // the wait loop at once instead of after 4 seconds.
                if (RouletteToggle.On && rng.NextDouble() < SpinChance.Value)
                {
                    var pool = Enumerable.Range(0, Modifiers.All.Count).Where(i => Enabled[i].Value).ToList();
                    if (pool.Count > 0)
                    {
                        var primary = pool[rng.Next(pool.Count)];
                        ids.Add(primary);
                        // Rolling the double-wheel entry adds up to two more distinct enabled
                        // modifiers, never the double wheel again; e.g. pool {0,2,5,8} with 2 as
                        // the double wheel gives [2, x, y] with x and y from {0,5,8}.
                        if (Modifiers.All[primary].Name == Modifiers.DoubleWheelName)
                        {
                            var others = pool.Where(i => Modifiers.All[i].Name != Modifiers.DoubleWheelName).ToList();
                            for (var i = 0; i < 2 && others.Count > 0; i++)
                            {
                                var pick = others[rng.Next(others.Count)];
                                others.Remove(pick);
                                ids.Add(pick);
                            }
                        }
                    }
                }
                // The seed lets every client build the same wheel labels and landing angle in
                // SpinAnimation; the host's own Pending is set only when this call reaches
                // RPC_Spin.
                NetworkingManager.RPC(typeof(RoulettePlugin), nameof(RPC_Spin), ids.ToArray(), rng.Next(1, 100000));
            }
            var waited = 0f;
            // Waits up to 4 seconds of unscaled time. If no result arrives, the round runs without
            // modifiers, and a result that arrives later is dropped when the round ends.
            while (Pending == null && waited < 4f)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }
            if (Pending == null || Pending.Length == 0) { Pending = null; yield break; }
            yield return RouletteRunner.Instance.SpinAnimation(Pending);
            // Taken after the animation, so camera spin in RouletteRunner.LateUpdate counts from
            // when modifiers take effect.
            RoundStartTime = Time.time;
            foreach (var id in Pending) Active.Add(Modifiers.All[id]);
            // OnStart runs once per modifier, then Apply runs for each player in the list at this
            // moment; players added later get no Apply.
            foreach (var m in Active) m.OnStart?.Invoke();
            foreach (var p in PlayerManager.instance.players)
                foreach (var m in Active) m.Apply?.Invoke(p);
            Effects.Refresh();
            Pending = null;
        }

        [UnboundRPC]
        public static void RPC_Spin(int[] ids, int seed)
        {
            Pending = ids;
            Seed = seed;
        }

        private static IEnumerator OnRoundEnd(IGameModeHandler gm)
        {
            Clear();
            Pending = null;
            yield break;
        }

        internal static void Clear()
        {
            // OnEnd runs before the list is cleared; with nothing active, Clear only restores and
            // refreshes effects.
            foreach (var m in Active) m.OnEnd?.Invoke();
            Active.Clear();
            Effects.RestoreAll();
            Effects.Refresh();
        }
    }
}
