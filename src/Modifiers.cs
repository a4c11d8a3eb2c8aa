/*
 * Holds the state that roulette effects change and the helpers they use to change it. Effects
 * keeps static input and camera flags, which InputPatch reads every frame. It also keeps a
 * registry of mutated fields: Set stores a field's value the first time it is changed, and Mul and
 * Add compute from the current value and then go through Set. RestoreAll writes those stored
 * values back and resets the flags, damage timers and overlays. The velocity, teleport and damage
 * helpers only act on players owned locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RoundsRoulette
{
    /// <summary>
    /// Apply and Tick are per-player hooks, while OnStart and OnEnd take no argument.
    /// </summary>
    class Modifier
    {
        public string Name;
        public string Desc;
        public Action<Player> Apply;
        public Action<Player> Tick;
        public Action OnStart;
        public Action OnEnd;
    }

    static class Effects
    {
        internal static bool Mirror;
        internal static bool SwapJumpShoot;
        internal static bool AutoFire;
        internal static bool NoJump;
        internal static bool NoBlock;
        internal static bool Drunk;
        internal static bool AutoRun;
        internal static bool CamFlip;
        internal static bool CamTouched;
        internal static float CamSpin;

        /// <summary>Saved original values so the modifier can be reverted between rounds.</summary>
        struct Saved { public object Target; public FieldInfo Field; public object Value; }
        /// <summary>
        /// Holds one entry per mutated field, with the value from before the first change.
        /// savedKeys keeps later changes from overwriting that entry.
        /// </summary>
        static readonly List<Saved> saved = new List<Saved>();
        static readonly HashSet<string> savedKeys = new HashSet<string>();

        /// <summary>
        /// Gives by-reference read and write access to PlayerVelocity's non-public velocity field
        /// without reflecting on every call.
        /// </summary>
        static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> velRef =
            AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");

        // ------------------------------------------------------------------ access

        internal static Gun GetGun(Player p) => p.data.weaponHandler.gun;
        internal static GunAmmo Ammo(Player p) => p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
        internal static CharacterStatModifiers GetStats(Player p) => p.data.stats;
        internal static Block GetBlock(Player p) => p.data.block;
        internal static Gravity Grav(Player p) => p.GetComponent<Gravity>();
        internal static PlayerMovement Move(Player p) => p.GetComponent<PlayerMovement>();
        internal static PlayerJump Jump(Player p) => p.GetComponent<PlayerJump>();
        internal static HealthHandler GetHealthHandler(Player p) => p.data.healthHandler;

        /// <summary>
        /// True offline, when there is no view, or when this client owns the player. This keeps
        /// changes to physics and health on one machine.
        /// </summary>
        internal static bool Mine(Player p) => p.data.view == null || p.data.view.IsMine;

        /// <summary>CharacterStatModifiers.ConfigureMassAndSize is private; grab it once.</summary>
        static readonly MethodInfo massRefresh = AccessTools.Method(typeof(CharacterStatModifiers), "ConfigureMassAndSize");

        internal static void Resize(Player p)
        {
            try { massRefresh.Invoke(p.data.stats, null); } catch { }
        }

        // ------------------------------------------------------------------ timing / mutation registry

        internal static float TimeSinceRoundStart => Time.time - RoulettePlugin.RoundStartTime;

        internal static void Set(object target, string field, object value)
        {
            if (target == null) return;
            var fi = AccessTools.Field(target.GetType(), field);
            if (fi == null) { Debug.LogWarning($"[Roulette] no field {field}"); return; }
            // Only the first Set on a target and field saves the original. For example, Mul by 2
            // twice on 100 saves 100 and writes 200, then writes 400, and RestoreAll brings back
            // 100.
            string key = target.GetHashCode() + "|" + target.GetType().Name + "|" + field;
            if (savedKeys.Add(key)) saved.Add(new Saved { Target = target, Field = fi, Value = fi.GetValue(target) });
            // Converts the value to the field's own type, such as a float into an int field.
            fi.SetValue(target, Convert.ChangeType(value, fi.FieldType));
        }

        internal static void Mul(object target, string field, float factor)
        {
            if (target == null) return;
            var fi = AccessTools.Field(target.GetType(), field);
            if (fi == null) return;
            float v = Convert.ToSingle(fi.GetValue(target)) * factor;
            // Int results are rounded and never drop below 1. For example, 3 × 0.2 = 0.6 becomes
            // 1, and 2 × 0.1 = 0.2 rounds to 0 and is raised to 1.
            if (fi.FieldType == typeof(int)) Set(target, field, Mathf.Max(1, Mathf.RoundToInt(v)));
            else Set(target, field, v);
        }

        internal static void Add(object target, string field, float amount)
        {
            if (target == null) return;
            var fi = AccessTools.Field(target.GetType(), field);
            if (fi == null) return;
            float v = Convert.ToSingle(fi.GetValue(target)) + amount;
            // Unlike Mul, no floor is applied here, so int fields can reach zero or go negative.
            if (fi.FieldType == typeof(int)) Set(target, field, Mathf.RoundToInt(v));
            else Set(target, field, v);
        }

        /// <summary>Current value of a field as it was before any of our modifications this round.</summary>
        internal static float Orig(object target, string field)
        {
            // Matches the same object reference and field name. Fields that have not been changed
            // fall back to their live value.
            foreach (var s in saved)
                if (s.Target == target && s.Field.Name == field) return Convert.ToSingle(s.Value);
            return Convert.ToSingle(AccessTools.Field(target.GetType(), field).GetValue(target));
        }

        internal static void MaxHealth(Player p, float factor)
        {
            Mul(p.data, "maxHealth", factor);
            // Refills health to the new maximum rather than keeping the old ratio.
            p.data.health = p.data.maxHealth;
        }

        // ------------------------------------------------------------------ revert

        internal static void RestoreAll()
        {
            // Walks the saved entries from newest to oldest. Any exception from a single write is
            // swallowed, so the remaining entries are still restored.
            for (int i = saved.Count - 1; i >= 0; i--)
            {
                try
                {
                    // Unity's overloaded == reports destroyed objects as null, so entries whose
                    // target is gone are skipped.
                    if (saved[i].Target is UnityEngine.Object uo && uo == null) continue;
                    saved[i].Field.SetValue(saved[i].Target, saved[i].Value);
                }
                catch { }
            }
            // Clearing both collections lets the next round record fresh originals.
            saved.Clear();
            savedKeys.Clear();
            dmgTimer.Clear();
            Overlays.Clear();
            // input / camera flags are static so they must not outlive the round
            CamFlip = AutoRun = Drunk = NoBlock = NoJump = AutoFire = SwapJumpShoot = Mirror = false;
            CamSpin = 0f;
        }

        /// <summary>Re-applies mass and size and clamps health to max for every player.</summary>
        internal static void Refresh()
        {
            if (PlayerManager.instance == null) return;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null) continue;
                Resize(p);
                // Health is only clamped down, never raised, after the maximum has been restored.
                if (p.data.health > p.data.maxHealth) p.data.health = p.data.maxHealth;
            }
        }

        // ------------------------------------------------------------------ per-frame helpers

        internal static void Push(Player p, Vector2 velocityChangePerSecond)
        {
            if (!Mine(p)) return;
            var pv = p.GetComponent<PlayerVelocity>();
            if (pv == null) return;
            // Scaling by deltaTime makes the argument a per-second rate. For example, (0, 20) at
            // 50 fps adds 0.4 per frame.
            velRef(pv) += velocityChangePerSecond * Time.deltaTime;
        }

        internal static void SetVel(Player p, Vector2 v)
        {
            if (!Mine(p)) return;
            var pv = p.GetComponent<PlayerVelocity>();
            if (pv != null) velRef(pv) = v;
        }

        internal static Vector2 GetVel(Player p)
        {
            var pv = p.GetComponent<PlayerVelocity>();
            return pv != null ? velRef(pv) : Vector2.zero;
        }

        internal static void Teleport(Player p, Vector2 pos)
        {
            if (!Mine(p)) return;
            p.transform.position = new Vector3(pos.x, pos.y, p.transform.position.z);
            // Clears momentum so the player does not carry its old speed away from the new spot.
            SetVel(p, Vector2.zero);
        }

        /// <summary>Periodic self-damage, for drains.</summary>
        internal static void Hurt(Player p, float amount, float interval = 0.5f)
        {
            if (!Mine(p)) return;
            // A player with no timer entry counts as last hit at time 0. With the 0.5 default,
            // calling this every frame deals damage twice a second.
            if (!dmgTimer.TryGetValue(p, out float last)) last = 0f;
            if (Time.time - last < interval) return;
            dmgTimer[p] = Time.time;
            GetHealthHandler(p).CallTakeDamage(Vector2.up * amount, p.transform.position, null, null, true);
        }

        /// <summary>World point at viewport coordinates (0..1).</summary>
        internal static Vector2 World(float vx, float vy)
        {
            var c = Camera.main;
            if (c == null) return Vector2.zero;
            // The z of 10 is the depth in front of the camera where the viewport point is
            // projected.
            return c.ViewportToWorldPoint(new Vector3(vx, vy, 10f));
        }

        /// <summary>Viewport coordinates (0..1) of a world point.</summary>
        internal static Vector2 Viewport(Vector3 world)
        {
            var c = Camera.main;
            if (c == null) return Vector2.zero;
            return c.WorldToViewportPoint(world);
        }

        /// <summary>Random point kept inside the middle of the screen.</summary>
        internal static Vector2 RandomSpot() => World(UnityEngine.Random.Range(0.15f, 0.85f), UnityEngine.Random.Range(0.3f, 0.85f));

        /// <summary>Coloured rectangle in viewport space, stays fixed across camera moves.</summary>
        internal static void Rect(float vx, float vy, float vw, float vh, Color c)
        {
            GUI.color = c;
            // Viewport y grows upward while GUI y grows downward, so the top edge is 1 - vy - vh.
            // For example, vy 0.1 and vh 0.2 put the top at 0.7 of the screen height.
            GUI.DrawTexture(new Rect(vx * Screen.width, (1f - vy - vh) * Screen.height,
                                     vw * Screen.width, vh * Screen.height), Texture2D.whiteTexture);
            // Resets the tint so later GUI drawing is not coloured.
            GUI.color = Color.white;
        }

        static readonly Dictionary<Player, float> dmgTimer = new Dictionary<Player, float>();

        /// <summary>HUD draw callbacks; the list is cleared by RestoreAll.</summary>
        internal static readonly List<Action> Overlays = new List<Action>();

        /// <summary>
        /// Offsetting x by the seed gives each seed its own region of Perlin noise.
        /// </summary>
        internal static float Noise(float a, float b) => Mathf.PerlinNoise(RoulettePlugin.Seed % 1000 + a, b);
    }
}
