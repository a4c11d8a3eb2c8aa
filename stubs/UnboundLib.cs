// Stand-in for UnboundLib, the modding library that the mod depends on: registrations (credits, options
// menus, handshakes), menu widgets, game-mode hooks with team scores, and RPCs. There is no network, so
// an RPC reaches this machine alone and what goes to the other players is only recorded. The host-side
// calls open a menu, run the handshakes and trigger hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnboundLib
{
    public static class Unbound
    {
        public static readonly Dictionary<string, string[]> Credits = new Dictionary<string, string[]>();
        public static readonly Dictionary<string, (Action open, Action<GameObject> build)> Menus = new Dictionary<string, (Action, Action<GameObject>)>();
        public static readonly Dictionary<string, Action> Handshakes = new Dictionary<string, Action>();

        public static void RegisterCredits(string modName, string[] credits, string[] linkTexts, string[] linkURLs) => Credits[modName] = credits;

        public static void RegisterMenu(string name, Action onMenuOpen, Action<GameObject> menuBuilder, GameObject parentForMenu = null, bool showInPauseMenu = false) =>
            Menus[name] = (onMenuOpen, menuBuilder);

        public static void RegisterHandshake(string modId, Action callback) => Handshakes[modId] = callback;

        /// <summary>Host side: the player opens a mod's menu, which is built on a new object.</summary>
        public static GameObject OpenMenu(string name)
        {
            var menu = new GameObject(name + " Menu");
            Menus[name].build(menu);
            Menus[name].open?.Invoke();
            return menu;
        }

        /// <summary>Host side: a player joins, and every registered handshake runs.</summary>
        public static void RunHandshakes()
        {
            foreach (var handshake in Handshakes.Values.ToList()) handshake();
        }
    }
}

namespace UnboundLib.GameModes
{
    public struct TeamScore
    {
        public int points, rounds;
        public TeamScore(int points, int rounds) { this.points = points; this.rounds = rounds; }
    }

    public interface IGameModeHandler
    {
        TeamScore GetTeamScore(int teamID);
    }

    /// <summary>A plain game mode that holds the scores that the host sets.</summary>
    public class GameModeHandler : IGameModeHandler
    {
        public readonly Dictionary<int, TeamScore> Scores = new Dictionary<int, TeamScore>();
        public TeamScore GetTeamScore(int teamID) => Scores.TryGetValue(teamID, out var score) ? score : default;
    }

    public static class GameModeManager
    {
        public static IGameModeHandler CurrentHandler;
        public static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> Hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!Hooks.TryGetValue(key, out var list)) Hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>The game mode's side: runs the hooks of that key in turn, each to its end.</summary>
        public static IEnumerator TriggerHook(string key)
        {
            if (!Hooks.TryGetValue(key, out var list)) yield break;
            foreach (var hook in list.ToList()) yield return hook(CurrentHandler);
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }

    public static class NetworkingManager
    {
        /// <summary>What RPC_Others sent to the other players: type, method and arguments.</summary>
        public static readonly List<(Type type, string method, object[] data)> SentToOthers = new List<(Type, string, object[])>();

        /// <summary>Reaches every player, the sender too: here the [UnboundRPC] method runs on this machine.</summary>
        public static void RPC(Type targetType, string methodName, params object[] data) => Find(targetType, methodName).Invoke(null, data);

        /// <summary>Reaches only the other players, of which this machine has none.</summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data)
        {
            Find(targetType, methodName);
            SentToOthers.Add((targetType, methodName, data));
        }

        static MethodInfo Find(Type type, string name) =>
            type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.Name == name && m.IsDefined(typeof(UnboundRPC)));
    }
}

namespace UnboundLib.Utils.UI
{
    /// <summary>Each widget is a child object of the menu with its label; a slider or toggle calls back when its value is set.</summary>
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize = 60)
        {
            var go = new GameObject(text);
            go.transform.SetParent(parent.transform);
            uiText = go.AddComponent<TextMeshProUGUI>();
            uiText.text = text;
            uiText.fontSize = fontSize;
            return go;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue,
            Action<float> onValueChangedAction, out Slider slider)
        {
            var go = CreateText(text, parent, out _, fontSize);
            slider = go.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.value = defaultValue;
            slider.changed = onValueChangedAction;
            return go;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, Action<bool> onValueChangedAction = null, int fontSize = 60)
        {
            var go = CreateText(text, parent, out _, fontSize);
            var toggle = go.AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.changed = onValueChangedAction;
            return go;
        }
    }
}
