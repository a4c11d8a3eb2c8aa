/*
 * Builds the static catalog of roulette modifiers. The static constructor calls Register once per
 * entry; Register wraps the name, the description and up to four optional hooks in a Modifier and
 * appends it to All in declaration order. The Apply hooks in this file take a player and pass stat
 * fields and factors to the Effects helpers. Tick hooks take a player and work from
 * Effects.TimeSinceRoundStart. Start hooks set Effects flags or append draw callbacks to
 * Effects.Overlays, and the single end hook re-enables sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HarmonyLib;
using UnboundLib.GameModes;

namespace RoundsRoulette
{
    /// <summary>
    /// Has no instance state. All is the only shared data, and the static constructor fills it
    /// completely before any member can be read.
    /// </summary>
    internal static class Modifiers
    {
        public const string DoubleWheelName = "Double Wheel";
        /// <summary>
        /// Only Register adds to this list, and only from the static constructor. Readonly stops
        /// the field from being reassigned, but the list itself stays mutable.
        /// </summary>
        public static readonly List<Modifier> All;

        /// <summary>
        /// Every hook parameter defaults to null, so an entry names only the hooks it uses and the
        /// rest stay null in the Modifier. Duplicate names are not checked.
        /// </summary>
        static void Register(string name, string desc, Action<Player> apply = null, Action<Player> tick = null, Action start = null, Action end = null)
        {
            All.Add(new Modifier { Name = name, Desc = desc, Apply = apply, Tick = tick, OnStart = start, OnEnd = end });
        }

        /// <summary>
        /// Reads the round count of the player's team from the current game-mode handler. Any
        /// exception in that chain, such as a missing handler, yields 0, and the Underdog and
        /// Leader entries treat that 0 as a real score.
        /// </summary>
        static int Rounds(Player p)
        {
            try { return GameModeManager.CurrentHandler.GetTeamScore(p.teamID).rounds; }
            catch { return 0; }
        }

        static Modifiers()
        {
            // Must come before the first Register call, because Register appends to this list.
            All = new List<Modifier>();

            // ===== Gravity and movement of the world =====
            Register("Water World", "The map is flooded: swim with jump, everything is slow and floaty",
                p =>
                {
                    Effects.Mul(Effects.Grav(p), "gravityForce", 0.25f);
                    Effects.Mul(Effects.GetStats(p), "movementSpeed", 0.65f);
                    Effects.Mul(Effects.GetGun(p), "projectielSimulatonSpeed", 0.45f);
                    Effects.Mul(Effects.GetGun(p), "gravity", 0.2f);
                },
                p =>
                {
                    // Keeps at least one jump available whenever the Effects.Mine check holds, so
                    // pressing jump repeatedly works as swimming.
                    if (Effects.Mine(p)) p.data.currentJumps = Mathf.Max(p.data.currentJumps, 1);
                    // Damps velocity by the factor 1 - 1.5 * deltaTime on each call. At 60 fps
                    // that is 0.975, so speed bleeds off gradually instead of stopping at once.
                    if (Effects.Mine(p)) Effects.SetVel(p, Effects.GetVel(p) * (1f - 1.5f * Time.deltaTime));
                },
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, 1f, new Color(0.1f, 0.4f, 1f, 0.22f))));
            Register("Reverse Gravity", "Everyone falls UP", p =>
            {
                // Negates what Effects.Orig returns for the field instead of reading the live
                // field value.
                Effects.Set(Effects.Grav(p), "gravityForce", -Effects.Orig(Effects.Grav(p), "gravityForce"));
                Effects.Set(Effects.GetGun(p), "gravity", -Effects.Orig(Effects.GetGun(p), "gravity"));
            });
            Register("Low Gravity", "Floaty jumps for everyone", p =>
            {
                Effects.Mul(Effects.Grav(p), "gravityForce", 0.35f);
                Effects.Mul(Effects.GetGun(p), "gravity", 0.35f);
            });
            Register("Heavy Gravity", "Gravity is crushing", p =>
            {
                Effects.Mul(Effects.Grav(p), "gravityForce", 2.2f);
                Effects.Mul(Effects.GetStats(p), "jump", 1.3f);
                Effects.Mul(Effects.GetGun(p), "gravity", 2.5f);
            });
            // The sign comes from (int)(t / 5) % 2. At t = 3 the quotient is 0, giving factor 1;
            // at t = 7 it is 1, giving -1; at t = 12 it is 2, giving 1 again.
            Register("Gravity Flip-Flop", "Gravity reverses every 5 seconds", null, p =>
                Effects.Set(Effects.Grav(p), "gravityForce", Effects.Orig(Effects.Grav(p), "gravityForce") * ((int)(Effects.TimeSinceRoundStart / 5f) % 2 == 0 ? 1f : -1f)));
            // Apply cuts gravity to a tenth, while Tick pushes by 45 along +x on every call.
            Register("Sideways Gravity", "Gravity pulls everyone to the right",
                p => Effects.Mul(Effects.Grav(p), "gravityForce", 0.1f),
                p => Effects.Push(p, new Vector2(45f, 0f)));
            Register("Moon Jump", "Huge jumps, slow fall", p =>
            {
                Effects.Mul(Effects.GetStats(p), "jump", 1.8f);
                Effects.Mul(Effects.Grav(p), "gravityForce", 0.5f);
            });
            Register("Zero-G Space", "No gravity at all. Drift.",
                p =>
                {
                    // Both gravity fields are overwritten with 0. The Tick keeps one jump
                    // available under the same Mine check as Water World.
                    Effects.Set(Effects.Grav(p), "gravityForce", 0f);
                    Effects.Set(Effects.GetGun(p), "gravity", 0f);
                },
                p =>
                {
                    if (Effects.Mine(p)) p.data.currentJumps = Mathf.Max(p.data.currentJumps, 1);
                },
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, 1f, new Color(0.05f, 0f, 0.15f, 0.25f))));
            Register("Trampoline Floor", "Touching the ground launches you", null, p =>
            {
                // Replaces vertical velocity with 38 and keeps x, on every call where the player
                // is grounded and the Mine check holds.
                if (p.data.isGrounded && Effects.Mine(p)) Effects.SetVel(p, new Vector2(Effects.GetVel(p).x, 38f));
            });
            // Floor(t / 8) stays constant within each 8-second window, so the push is fixed until
            // the next window starts. A Noise result of 0.75 gives (0.75 - 0.5) * 140 = 35 to the
            // right; results below 0.5 push left.
            Register("Wind", "A strong wind that changes direction every 8s", null, p =>
                Effects.Push(p, new Vector2((Effects.Noise(Mathf.Floor(Effects.TimeSinceRoundStart / 8f), 0.5f) - 0.5f) * 140f, 0f)));
            Register("Black Hole", "The center of the map pulls everyone in", null,
                p =>
                {
                    Vector2 center = Effects.World(0.5f, 0.5f);
                    // The pull has a fixed strength of 35 at any distance. Unity's normalized
                    // returns the zero vector for a player exactly at the centre, so no push is
                    // applied there.
                    Effects.Push(p, (center - (Vector2)p.transform.position).normalized * 35f);
                },
                () => Effects.Overlays.Add(() => Effects.Rect(0.485f, 0.47f, 0.03f, 0.06f, new Color(0f, 0f, 0f, 0.9f))));
            Register("Tornado", "A tornado wanders the map and flings players", null,
                p =>
                {
                    // The tornado's x is 0.15 + 0.7 * noise in viewport terms, the same expression
                    // the overlay draws from, so the grey band lines up with the region that
                    // flings players.
                    Vector2 offset = Effects.World(0.15f + 0.7f * Effects.Noise(Effects.TimeSinceRoundStart * 0.15f, 1f), 0.4f) - (Vector2)p.transform.position;
                    // Only players within 8 world units are affected. They get an upward 120 plus
                    // 40 toward the tornado's point.
                    if (offset.magnitude < 8f)
                        Effects.Push(p, new Vector2(-offset.y, 0f).normalized * 0f + Vector2.up * 120f + offset.normalized * 40f);
                },
                () => Effects.Overlays.Add(() => Effects.Rect(0.15f + 0.7f * Effects.Noise(Effects.TimeSinceRoundStart * 0.15f, 1f) - 0.03f, 0.15f, 0.06f, 0.5f, new Color(0.7f, 0.7f, 0.7f, 0.35f))));

            // ===== Hazards =====
            Register("Lava Rising", "Lava slowly fills the map from the bottom", null,
                p =>
                {
                    // The lava level rises by 1/70 of the viewport height per second and caps at
                    // 0.55. At 35 s it is 0.5, and from 38.5 s on it stays at 0.55. The overlay
                    // repeats this formula so the drawn lava matches the damage line.
                    float level = Mathf.Min(0.55f, Effects.TimeSinceRoundStart / 70f);
                    if (Effects.Viewport(p.transform.position).y < level) Effects.Hurt(p, 12f, 0.25f);
                },
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, Mathf.Min(0.55f, Effects.TimeSinceRoundStart / 70f), new Color(1f, 0.35f, 0f, 0.45f))));
            Register("Shrinking Arena", "The edges of the map close in", null,
                p =>
                {
                    // Each side closes in by 1/60 per second, up to 0.4. At 12 s the safe band
                    // runs from 0.2 to 0.8, and from 24 s on only 0.4 to 0.6 remains.
                    float edge = Mathf.Min(0.4f, Effects.TimeSinceRoundStart / 60f);
                    float x = Effects.Viewport(p.transform.position).x;
                    if (x < edge || x > 1f - edge) Effects.Hurt(p, 10f, 0.25f);
                },
                () => Effects.Overlays.Add(() =>
                {
                    // Uses the same edge formula as Tick and draws one rectangle per side.
                    float edge = Mathf.Min(0.4f, Effects.TimeSinceRoundStart / 60f);
                    Color color = new Color(1f, 0f, 0.2f, 0.35f);
                    Effects.Rect(0f, 0f, edge, 1f, color);
                    Effects.Rect(1f - edge, 0f, edge, 1f, color);
                }));
            Register("Laser Sweep", "A laser sweeps back and forth across the map", null,
                p =>
                {
                    // PingPong moves the line from 0 to 1 and back, and at speed 0.15 one pass
                    // takes about 6.7 s. Players within 0.015 of the line, a band 0.03 wide, are
                    // hurt, while the overlay draws a narrower 0.008 line.
                    float sweep = Mathf.PingPong(Effects.TimeSinceRoundStart * 0.15f, 1f);
                    if (Mathf.Abs(Effects.Viewport(p.transform.position).x - sweep) < 0.015f) Effects.Hurt(p, 25f, 0.4f);
                },
                () => Effects.Overlays.Add(() => Effects.Rect(Mathf.PingPong(Effects.TimeSinceRoundStart * 0.15f, 1f) - 0.004f, 0f, 0.008f, 1f, new Color(1f, 0f, 0f, 0.8f))));
            Register("Rising Ceiling Spikes", "A spike ceiling slowly lowers", null,
                p =>
                {
                    // The ceiling starts at 1 and drops by 1/70 per second until it reaches 0.55,
                    // which happens at 31.5 s.
                    float ceiling = 1f - Mathf.Min(0.45f, Effects.TimeSinceRoundStart / 70f);
                    if (Effects.Viewport(p.transform.position).y > ceiling) Effects.Hurt(p, 15f, 0.25f);
                },
                () => Effects.Overlays.Add(() =>
                {
                    float depth = Mathf.Min(0.45f, Effects.TimeSinceRoundStart / 70f);
                    Effects.Rect(0f, 1f - depth, 1f, depth, new Color(0.4f, 0.4f, 0.4f, 0.5f));
                }));
            Register("Safe Zone", "Only a moving circle is safe; outside it you burn", null,
                p =>
                {
                    // x is 0.2 plus 0.6 times one noise value, and y is 0.3 plus 0.4 times
                    // another; the second arguments 3 and 7 separate the two axes. The overlay
                    // rebuilds the same point on every draw.
                    Vector2 safe = new Vector2(0.2f + 0.6f * Effects.Noise(Effects.TimeSinceRoundStart * 0.08f, 3f), 0.3f + 0.4f * Effects.Noise(Effects.TimeSinceRoundStart * 0.08f, 7f));
                    // The first 5 seconds are a grace period. After that, any player more than
                    // 0.25 viewport units from the centre takes damage.
                    if (Effects.TimeSinceRoundStart > 5f && Vector2.Distance(Effects.Viewport(p.transform.position), safe) > 0.25f) Effects.Hurt(p, 6f, 0.3f);
                },
                () => Effects.Overlays.Add(() =>
                {
                    Vector2 safe = new Vector2(0.2f + 0.6f * Effects.Noise(Effects.TimeSinceRoundStart * 0.08f, 3f), 0.3f + 0.4f * Effects.Noise(Effects.TimeSinceRoundStart * 0.08f, 7f));
                    Effects.Rect(safe.x - 0.2f, safe.y - 0.25f, 0.4f, 0.5f, new Color(0.2f, 1f, 0.3f, 0.15f));
                }));
            Register("Earthquake", "The ground keeps shaking players around", null, p =>
            {
                // Each call has a 2% chance to add a random kick of up to 25 units, and only when
                // the Mine check holds.
                if (Effects.Mine(p) && UnityEngine.Random.value < 0.02f) Effects.SetVel(p, Effects.GetVel(p) + UnityEngine.Random.insideUnitCircle * 25f);
            });
            Register("Bouncy Players", "Players bounce off everything",
                p => Effects.Mul(Effects.Jump(p), "upForce", 1.3f),
                p =>
                {
                    // Only grounded players moving faster than 3 horizontally get the lift. The
                    // expression 20 * deltaTime * 60 * 0.1 comes to 2 units at 60 fps.
                    if (p.data.isGrounded && Effects.Mine(p) && Mathf.Abs(Effects.GetVel(p).x) > 3f)
                        Effects.SetVel(p, Effects.GetVel(p) + Vector2.up * 20f * Time.deltaTime * 60f * 0.1f);
                });

            // ===== Screen =====
            Register("Upside Down", "The camera is flipped", null, null, () => Effects.CamFlip = true);
            Register("Spinning Map", "The camera slowly rotates", null, null, () => Effects.CamSpin = 12f);
            // The overlay alpha is either 0.85 or 0. The screen is dark while sin(1.3 t) exceeds
            // 0.3, which is about 40% of each 4.8-second cycle.
            Register("Blackout", "The lights flicker off", null, null,
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, 1f, new Color(0f, 0f, 0f, Mathf.Sin(Effects.TimeSinceRoundStart * 1.3f) > 0.3f ? 0.85f : 0f))));
            // The hue t * 0.5 % 1 wraps every 2 seconds. Multiplying by (1, 1, 1, 0.18) keeps the
            // colour and sets alpha to 0.18, because HSVToRGB returns alpha 1.
            Register("Disco", "Party lights!", null, null,
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, 1f, Color.HSVToRGB(Effects.TimeSinceRoundStart * 0.5f % 1f, 1f, 1f) * new Color(1f, 1f, 1f, 0.18f))));

            // ===== Bullets =====
            Register("Giant Bullets", "Bullets are huge", p =>
            {
                Effects.Mul(Effects.GetGun(p), "projectileSize", 4f);
                Effects.Mul(Effects.GetGun(p), "size", 3f);
            });
            Register("Tiny Bullets", "Bullets are tiny", p =>
            {
                Effects.Mul(Effects.GetGun(p), "projectileSize", 0.3f);
                Effects.Mul(Effects.GetGun(p), "size", 0.3f);
            });
            Register("Super Bouncy Bullets", "Bullets bounce 10 times", p => Effects.Add(Effects.GetGun(p), "reflects", 10f));
            Register("Random Bounces", "Bullets bounce in random directions", p =>
            {
                Effects.Add(Effects.GetGun(p), "reflects", 4f);
                Effects.Add(Effects.GetGun(p), "randomBounces", 4f);
            });
            Register("Wavy Bullets", "Bullets wiggle through the air", p => Effects.Set(Effects.GetGun(p), "waveMovement", true));
            Register("Slow-Mo Bullets", "Bullets crawl", p => Effects.Mul(Effects.GetGun(p), "projectielSimulatonSpeed", 0.3f));
            Register("Hyper Bullets", "Bullets are lightning fast", p =>
            {
                Effects.Mul(Effects.GetGun(p), "projectielSimulatonSpeed", 2.5f);
                Effects.Mul(Effects.GetGun(p), "projectileSpeed", 2f);
            });
            Register("Artillery", "Bullets arc heavily", p =>
            {
                Effects.Mul(Effects.GetGun(p), "gravity", 4f);
                Effects.Mul(Effects.GetGun(p), "projectileSpeed", 1.4f);
            });
            // Gravity becomes -max(0.5, |orig|). An original of 2 gives -2, -1 gives -1, and 0
            // gives -0.5, so the value always ends up at most -0.5.
            Register("Anti-Gravity Bullets", "Bullets fall upward", p =>
                Effects.Set(Effects.GetGun(p), "gravity", -Mathf.Max(0.5f, Mathf.Abs(Effects.Orig(Effects.GetGun(p), "gravity")))));
            Register("Ghost Bullets", "Bullets go through walls", p => Effects.Set(Effects.GetGun(p), "ignoreWalls", true));
            Register("Unblockable", "Bullets can't be blocked", p => Effects.Set(Effects.GetGun(p), "unblockable", true));
            Register("Shotgun Party", "Everyone fires 6 spread bullets", p =>
            {
                Effects.Add(Effects.GetGun(p), "numberOfProjectiles", 5f);
                Effects.Add(Effects.GetGun(p), "spread", 0.25f);
                Effects.Mul(Effects.GetGun(p), "damage", 0.4f);
            });
            Register("Burst Fire", "Every shot is a 4-round burst", p =>
            {
                Effects.Add(Effects.GetGun(p), "bursts", 3f);
                Effects.Set(Effects.GetGun(p), "timeBetweenBullets", 0.07f);
                Effects.Mul(Effects.GetGun(p), "damage", 0.5f);
            });
            Register("Knockback Only", "Bullets barely hurt but push really hard", p =>
            {
                Effects.Mul(Effects.GetGun(p), "damage", 0.15f);
                Effects.Mul(Effects.GetGun(p), "knockback", 6f);
            });
            Register("Freeze Rays", "Hits slow targets massively", p => Effects.Add(Effects.GetGun(p), "slow", 0.8f));
            Register("Recoil Rocket", "Shooting launches you backward", p => Effects.Mul(Effects.GetGun(p), "bodyRecoil", 8f));
            Register("Sniper Mode", "Fast, deadly bullets but slow fire rate", p =>
            {
                Effects.Mul(Effects.GetGun(p), "damage", 2.5f);
                Effects.Mul(Effects.GetGun(p), "projectileSpeed", 2f);
                Effects.Mul(Effects.GetGun(p), "attackSpeed", 3f);
            });
            Register("Machine Guns", "Very fast fire rate, weak bullets", p =>
            {
                Effects.Mul(Effects.GetGun(p), "attackSpeed", 0.2f);
                Effects.Mul(Effects.GetGun(p), "damage", 0.3f);
                Effects.Mul(Effects.Ammo(p), "maxAmmo", 4f);
            });
            Register("Drag Bullets", "Bullets slow down and stop mid-air", p =>
            {
                Effects.Add(Effects.GetGun(p), "drag", 3f);
                Effects.Set(Effects.GetGun(p), "dragMinSpeed", 0.1f);
            });
            Register("Ricochet Damage", "Bullets get stronger each bounce", p =>
            {
                Effects.Add(Effects.GetGun(p), "reflects", 5f);
                Effects.Add(Effects.GetGun(p), "dmgMOnBounce", 0.5f);
            });
            Register("Speedy Bounce", "Bullets speed up each bounce", p =>
            {
                Effects.Add(Effects.GetGun(p), "reflects", 5f);
                Effects.Add(Effects.GetGun(p), "speedMOnBounce", 0.5f);
            });
            Register("Huge Spread", "Accuracy? Never heard of it", p =>
            {
                Effects.Add(Effects.GetGun(p), "spread", 0.6f);
                Effects.Add(Effects.GetGun(p), "numberOfProjectiles", 2f);
            });
            Register("Percent Damage", "Bullets deal % of max health", p => Effects.Add(Effects.GetGun(p), "percentageDamage", 0.25f));
            Register("Long Range Snipes", "Bullets get stronger the farther they travel", p => Effects.Mul(Effects.GetGun(p), "damageAfterDistanceMultiplier", 3f));
            Register("Short Range", "Bullets vanish quickly", p => Effects.Set(Effects.GetGun(p), "destroyBulletAfter", 0.25f));

            // ===== Players =====
            Register("One Shot", "Everyone has 1 HP", p =>
            {
                // Health is also set to 1 directly, so the current value cannot stay above the new
                // maximum.
                Effects.Set(p.data, "maxHealth", 1f);
                p.data.health = 1f;
            });
            Register("Juggernauts", "Everyone has 10x HP", p => Effects.MaxHealth(p, 10f));
            Register("Double Speed", "Everyone moves twice as fast", p => Effects.Mul(Effects.GetStats(p), "movementSpeed", 2f));
            Register("Slow Motion", "Everyone moves at half speed", p =>
            {
                Effects.Mul(Effects.GetStats(p), "movementSpeed", 0.5f);
                Effects.Mul(Effects.GetStats(p), "jump", 0.8f);
            });
            Register("Shrink Ray", "Players are tiny", p => Effects.Mul(Effects.GetStats(p), "sizeMultiplier", 0.5f));
            Register("Giants", "Players are huge", p => Effects.Mul(Effects.GetStats(p), "sizeMultiplier", 2f));
            Register("Size Chaos", "Player size keeps changing", null, p =>
            {
                // The factor is 0.4 + 1.6 * noise, for example 1.2 when noise is 0.5. Passing
                // playerID * 10 as the second argument gives each player a separate noise track,
                // and Resize runs after the stat is written.
                Effects.Set(Effects.GetStats(p), "sizeMultiplier", Effects.Orig(Effects.GetStats(p), "sizeMultiplier") * (0.4f + 1.6f * Effects.Noise(Effects.TimeSinceRoundStart * 0.4f, p.playerID * 10f)));
                Effects.Resize(p);
            });
            Register("Infinite Ammo", "No reloading", null, p =>
            {
                GunAmmo ammo = Effects.Ammo(p);
                // currentAmmo is written through Harmony's Traverse and refilled to maxAmmo on
                // every call. A null ammo component is skipped.
                if (ammo != null) Traverse.Create(ammo).Field("currentAmmo").SetValue(ammo.maxAmmo);
            });
            Register("One Bullet", "1 bullet per reload", p =>
            {
                Effects.Set(Effects.Ammo(p), "maxAmmo", 1);
                Effects.Mul(Effects.GetGun(p), "damage", 2f);
            });
            Register("Infinite Jumps", "Jump as many times as you like", null, p =>
            {
                if (Effects.Mine(p)) p.data.currentJumps = Mathf.Max(p.data.currentJumps, 1);
            });
            Register("Grounded", "Nobody can jump", null, null, () => Effects.NoJump = true);
            Register("Vampires", "Everyone heals from damage dealt", p => Effects.Add(Effects.GetStats(p), "lifeSteal", 0.75f));
            Register("Regeneration", "Everyone heals quickly", p => Effects.Add(Effects.GetHealthHandler(p), "regeneration", 15f));
            Register("Poison Air", "Everyone slowly loses health", null,
                p => Effects.Hurt(p, 4f, 1f),
                () => Effects.Overlays.Add(() => Effects.Rect(0f, 0f, 1f, 1f, new Color(0.3f, 0.8f, 0.1f, 0.12f))));
            Register("Glass Cannon", "3x damage, 1/3 HP", p =>
            {
                Effects.Mul(Effects.GetGun(p), "damage", 3f);
                Effects.MaxHealth(p, 0.34f);
            });
            Register("Tank Mode", "1/3 damage, 3x HP", p =>
            {
                Effects.Mul(Effects.GetGun(p), "damage", 0.34f);
                Effects.MaxHealth(p, 3f);
            });
            Register("Adrenaline", "You get faster the longer you survive", null, p =>
                Effects.Set(Effects.GetStats(p), "movementSpeed", Effects.Orig(Effects.GetStats(p), "movementSpeed") * (1f + Effects.TimeSinceRoundStart / 15f)));
            Register("Fading", "Players flicker invisible", null,
                p =>
                {
                    // A sprite is visible while sin(3t + playerID) > -0.2. The id shifts each
                    // player's phase, so players do not all vanish at the same moment.
                    foreach (SpriteRenderer renderer in p.GetComponentsInChildren<SpriteRenderer>())
                        renderer.enabled = Mathf.Sin(Effects.TimeSinceRoundStart * 3f + p.playerID) > -0.2f;
                },
                null,
                () =>
                {
                    // The end hook turns sprites back on for every player, so nobody stays
                    // invisible once the modifier ends.
                    foreach (Player player in PlayerManager.instance.players)
                        foreach (SpriteRenderer renderer in player.GetComponentsInChildren<SpriteRenderer>())
                            renderer.enabled = true;
                });
            Register("Damage Over Time", "All damage is dealt slowly over 3 seconds", p => Effects.Add(Effects.GetStats(p), "secondsToTakeDamageOver", 3f));
            Register("Super Jump", "Jumps go WAY higher", p => Effects.Mul(Effects.GetStats(p), "jump", 1.8f));
            Register("Triple Jump", "Everyone gets 2 extra jumps", p => Effects.Add(Effects.GetStats(p), "numberOfJumps", 2f));
            Register("Featherweight", "Players are light and easy to knock around", p => Effects.Mul(Effects.GetGun(p), "knockback", 3f));

            // ===== Controls =====
            Register("Mirror Mode", "Left and right are swapped", null, null, () => Effects.Mirror = true);
            Register("Swapped Buttons", "Jump shoots and shoot jumps", null, null, () => Effects.SwapJumpShoot = true);
            Register("Trigger Happy", "Everyone shoots nonstop", null, null, () => Effects.AutoFire = true);
            Register("Drunk Mode", "Wobbly aim and movement", null, null, () => Effects.Drunk = true);
            Register("No Brakes", "You can't stop moving", null, null, () => Effects.AutoRun = true);
            Register("Random Teleport", "Everyone teleports every 8 seconds", null, p =>
            {
                // Repeat(t, 8) drops below deltaTime only on the first frame past each multiple of
                // 8 s, for example t = 8.01 with deltaTime 0.016. The teleport therefore fires
                // once per period rather than on every frame.
                if (Effects.Mine(p) && Mathf.Repeat(Effects.TimeSinceRoundStart, 8f) < Time.deltaTime) Effects.Teleport(p, Effects.RandomSpot());
            });
            Register("Blink Dash", "Jumping teleports you a short distance forward", null, p =>
            {
                // Only jumps pressed in mid-air trigger a blink. The target is 5 units along the
                // input direction; a zero direction normalizes to zero, so the position stays the
                // same.
                if (Effects.Mine(p) && p.data.input.jumpWasPressed && !p.data.isGrounded)
                    Effects.Teleport(p, (Vector2)p.transform.position + (Vector2)p.data.input.direction.normalized * 5f);
            });
            Register("Hyper Mode", "Everything is faster: movement, bullets, reloads", p =>
            {
                Effects.Mul(Effects.GetStats(p), "movementSpeed", 1.5f);
                Effects.Mul(Effects.GetGun(p), "projectielSimulatonSpeed", 1.5f);
                Effects.Mul(Effects.GetGun(p), "attackSpeed", 0.6f);
                Effects.Mul(Effects.Ammo(p), "reloadTimeMultiplier", 0.5f);
            });

            // ===== Blocking =====
            Register("Sudden Death", "1 HP and no blocking. First hit wins.",
                p =>
                {
                    // Combines the One Shot health writes with the No Blocking flag.
                    Effects.Set(p.data, "maxHealth", 1f);
                    p.data.health = 1f;
                },
                null,
                () => Effects.NoBlock = true);
            Register("No Blocking", "Blocking is disabled", null, null, () => Effects.NoBlock = true);
            Register("Block Spam", "Block cooldown is almost zero", p => Effects.Mul(Effects.GetBlock(p), "cdMultiplier", 0.1f));
            Register("Slow Blocks", "Blocks take ages to recharge", p => Effects.Mul(Effects.GetBlock(p), "cdMultiplier", 3f));
            Register("Healing Blocks", "Blocking heals you", p => Effects.Add(Effects.GetBlock(p), "healing", 30f));
            Register("Rocket Block", "Blocking launches you upward", p => Effects.Add(Effects.GetBlock(p), "forceToAddUp", 50f));
            Register("Double Block", "Every block counts twice", p => Effects.Add(Effects.GetBlock(p), "additionalBlocks", 1f));

            // ===== Balance =====
            Register("Underdog Buff", "Players with the fewest rounds get 2x damage and speed", p =>
            {
                // The minimum is taken over all players, so every tied player gets the buff. At
                // the start, when every count is 0, everyone is buffed.
                int fewest = PlayerManager.instance.players.Min(x => Rounds(x));
                if (Rounds(p) == fewest)
                {
                    Effects.Mul(Effects.GetGun(p), "damage", 2f);
                    Effects.Mul(Effects.GetStats(p), "movementSpeed", 1.4f);
                }
            });
            Register("Leader Debuff", "Whoever is winning is slower and smaller", p =>
            {
                int most = PlayerManager.instance.players.Max(x => Rounds(x));
                // The check most > 0 keeps the debuff off while nobody has won a round. Without
                // it, every player would tie at 0 and all would be debuffed.
                if (Rounds(p) == most && most > 0)
                {
                    Effects.Mul(Effects.GetStats(p), "movementSpeed", 0.7f);
                    Effects.Mul(Effects.GetGun(p), "damage", 0.7f);
                    Effects.MaxHealth(p, 0.7f);
                }
            });
            Register("Random Buffs", "Everyone gets a random stat boost", p =>
            {
                // Seeding with Seed + playerID makes the pick deterministic. Every Apply for the
                // same player under the same seed chooses the same case from 0 to 3.
                switch (new System.Random(RoulettePlugin.Seed + p.playerID).Next(4))
                {
                    case 0: Effects.Mul(Effects.GetGun(p), "damage", 2f); break;
                    case 1: Effects.MaxHealth(p, 2f); break;
                    case 2: Effects.Mul(Effects.GetStats(p), "movementSpeed", 1.7f); break;
                    default: Effects.Mul(Effects.GetGun(p), "attackSpeed", 0.4f); break;
                }
            });
            Register("Random Nerfs", "Everyone gets a random stat penalty", p =>
            {
                // Seed * 3 + playerID seeds a different generator than Random Buffs, so the nerf
                // index is drawn separately from the buff index.
                switch (new System.Random(RoulettePlugin.Seed * 3 + p.playerID).Next(4))
                {
                    case 0: Effects.Mul(Effects.GetGun(p), "damage", 0.5f); break;
                    case 1: Effects.MaxHealth(p, 0.5f); break;
                    case 2: Effects.Mul(Effects.GetStats(p), "movementSpeed", 0.6f); break;
                    default: Effects.Mul(Effects.GetGun(p), "attackSpeed", 2f); break;
                }
            });

            // ===== Wheel-only results =====
            Register(DoubleWheelName, "Spin twice and stack two modifiers");
            Register("Lucky!", "No modifier this round");
        }
    }
}
