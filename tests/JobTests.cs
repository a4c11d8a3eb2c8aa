/*
 * Drives the plug-in end to end through the shared Host scene: each test builds a fresh scene,
 * picks which modifiers are enabled, fires game-mode hooks or steps frames, then checks the config
 * file, UI, network calls and game fields the mod touched. Host rounds spin locally, client rounds
 * take a seeded pick from the host, and every round must be closed with the RoundEnd hook before
 * the next starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RoundsRoulette.Tests.Host;

namespace RoundsRoulette.Tests
{
    /// <summary>One test for each job of the mod, through the plug-in as the loader and the game drive it.</summary>
    public class JobTests
    {
        [Fact]
        public void Load_BindsTheConfigAndRegistersEverything()
        {
            Scene();
            var config = File.ReadAllText(ConfigPath);
            // Config keys for modifiers are a three-digit index plus the name without spaces, so
            // "Low Gravity" at index 2 becomes 002_LowGravity; the count check proves no modifier
            // is skipped or written twice.
            Assert.Matches(@"(?m)^Enabled = ", config);
            Assert.Matches(@"(?m)^SpinChance = ", config);
            Assert.Matches(@"(?m)^000_WaterWorld = ", config);
            Assert.Matches(@"(?m)^004_GravityFlipFlop = ", config);
            Assert.Equal(Modifiers.All.Count, Regex.Matches(config, @"(?m)^\d{3}_[A-Za-z0-9]+ = ").Count);
            // Exactly one handler per hook shows that loading registers each hook once, not once
            // per modifier.
            foreach (var hook in new[] { "GameStart", "RoundStart", "RoundEnd", "GameEnd" })
                Assert.Single(GameModeManager.Hooks[hook]);
            Assert.True(Unbound.Handshakes.ContainsKey(RoulettePlugin.ModId));
            Assert.True(Unbound.Menus.ContainsKey(RoulettePlugin.ModName));
            Assert.True(Unbound.Credits.ContainsKey(RoulettePlugin.ModName));
            Assert.NotNull(Loader.GetComponent<RouletteRunner>());
            Assert.NotNull(Loader.GetComponent<RouletteToggle>());
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(GeneralInput), "Update"));
            Assert.Equal(RoulettePlugin.ModId, Assert.Single(patches.Postfixes).owner);
        }

        [Fact]
        public void OptionsMenu_SliderAndTogglesSaveTheConfig()
        {
            Scene();
            // Every modifier starts enabled so the Low Gravity toggle can be seen switching from
            // on to off.
            EnableOnly(Modifiers.All.Select(m => m.Name).ToArray());
            var menu = Unbound.OpenMenu(RoulettePlugin.ModName);
            var texts = menu.transform.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
            Assert.Equal("ROUNDS ROULETTE", texts[0]);
            Assert.Contains("host", texts[1]);
            var slider = Assert.Single(menu.transform.GetComponentsInChildren<Slider>());
            Assert.Equal("Spin chance", slider.GetComponent<TMPro.TextMeshProUGUI>().text);
            var toggles = menu.transform.GetComponentsInChildren<Toggle>();
            Assert.Equal(Modifiers.All.Count, toggles.Length);
            // Toggles are laid out in modifier order, so Id gives both the toggle index and the
            // Enabled entry.
            var low = toggles[Id("Low Gravity")];
            Assert.Equal("Low Gravity - Floaty jumps for everyone", low.GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.True(low.isOn);

            // Changing the widgets must write through to the config file at once, with no separate
            // save step.
            slider.value = 0.25f;
            low.isOn = false;
            Assert.Equal(0.25f, RoulettePlugin.SpinChance.Value);
            Assert.False(RoulettePlugin.Enabled[Id("Low Gravity")].Value);
            var config = File.ReadAllText(ConfigPath);
            Assert.Contains("SpinChance = 0.25", config);
            Assert.Contains("002_LowGravity = false", config);
        }

        [Fact]
        public void Lobby_IndicatorAndF7()
        {
            Scene(playing: false);
            Assert.Equal("ROULETTE: ON", Text("Title").text);
            Assert.Equal(new Color(1f, 0.82f, 0.25f), Text("Title").color);
            Assert.Equal("PRESS F7 TO TOGGLE", Text("Hint").text);
            Press(KeyCode.F7);
            Assert.Equal("ROULETTE: OFF", Text("Title").text);
            Assert.False(RoulettePlugin.RouletteOn.Value);
            // F7 both flips the live state and persists it under the Enabled key.
            Assert.Contains("Enabled = false", File.ReadAllText(ConfigPath));
            Press(KeyCode.F7);
            Assert.True(RouletteToggle.On);

            // With the menu closed the indicator still shows; only a running game hides it, and F7
            // is ignored while playing.
            Menu.isOpen = false;
            var gamemodeMenu = new GameObject("GamemodeMenu");
            Run(0.25f);
            Assert.NotNull(Text("Title"));
            Manager.isPlaying = true;
            Run(0.25f);
            Assert.Null(Text("Title"));
            Press(KeyCode.F7);
            Assert.True(RouletteToggle.On);

            Manager.isPlaying = false;
            // A non-host in a room sees a different hint and cannot toggle; only the host's
            // RPC_SyncOn changes its state.
            PhotonNetwork.InRoom = true;
            Run(0.25f);
            Assert.Equal("THE HOST PRESSES F7 TO TOGGLE", Text("Hint").text);
            Press(KeyCode.F7);
            Assert.True(RouletteToggle.On);
            NetworkingManager.RPC(typeof(RouletteToggle), nameof(RouletteToggle.RPC_SyncOn), false);
            Run(Step);
            Assert.Equal("ROULETTE: OFF", Text("Title").text);

            // As host, F7 turns roulette back on and sends the new value to the others exactly
            // once.
            PhotonNetwork.IsMasterClient = true;
            Press(KeyCode.F7);
            var sent = Assert.Single(NetworkingManager.SentToOthers);
            Assert.Equal((typeof(RouletteToggle), "RPC_SyncOn", true), (sent.type, sent.method, (bool)sent.data[0]));
            // Running the handshakes resends the current state, so players who join later agree
            // with the host.
            Unbound.RunHandshakes();
            Assert.Equal(2, NetworkingManager.SentToOthers.Count);
            Assert.True((bool)NetworkingManager.SentToOthers[1].data[0]);
        }

        [Fact]
        public void HostRound_SpinsAndAppliesThePick()
        {
            Scene();
            EnableOnly("Low Gravity");
            var gravity = Players.Select(p => p.GetComponent<Gravity>().gravityForce).ToArray();
            var spin = Round();
            // The wheel holds 12 labels with the pick first; with only Low Gravity enabled, every
            // spin lands on it and shows for about 2.5 s.
            Assert.Equal(12, spin.Wheel.Length);
            Assert.Equal("Low Gravity", spin.Wheel[0]);
            Assert.Equal("Low Gravity", spin.Result);
            Assert.InRange(spin.Shown, 2.4f, 2.6f);
            Assert.Equal("Low Gravity", Assert.Single(RoulettePlugin.Active).Name);
            for (var i = 0; i < Players.Length; i++)
            {
                // Low Gravity scales each player's own gravity force and sets the bullet gravity
                // to 0.35.
                Assert.Equal(gravity[i] * 0.35f, Players[i].GetComponent<Gravity>().gravityForce, 4);
                Assert.Equal(0.35f, Players[i].data.weaponHandler.gun.gravity, 4);
            }

            EnableOnly("Double Wheel", "Low Gravity", "Giants");
            // Spins repeat, up to 40 rounds, until the wheel lands on Double Wheel, since the pick
            // among three is random.
            for (var tries = 0; tries < 40 && spin.Wheel[0] != "Double Wheel"; tries++)
            {
                Trigger("RoundEnd");
                spin = Round();
            }
            Assert.Equal("Double Wheel", spin.Wheel[0]);
            // Double Wheel stays active but is left out of the result text, which joins the two
            // extra picks with " + ", and the result shows about one second longer.
            Assert.Equal(new[] { "Double Wheel", "Giants", "Low Gravity" }, RoulettePlugin.Active.Select(m => m.Name).OrderBy(n => n));
            Assert.DoesNotContain("Double Wheel", spin.Result);
            Assert.Contains(" + ", spin.Result);
            Assert.InRange(spin.Shown, 3.4f, 3.6f);
        }

        [Fact]
        public void ClientRound_TakesTheHostsPicksOrRunsPlain()
        {
            Scene();
            EnableOnly();
            // The seed and names stand for the host's message, so the client applies exactly what
            // it was sent.
            var spin = ClientRound(1234, "Low Gravity");
            Assert.Equal("Low Gravity", spin.Wheel[0]);
            Assert.Equal("Low Gravity", Assert.Single(RoulettePlugin.Active).Name);
            Assert.Equal(0.35f, Players[0].data.weaponHandler.gun.gravity, 4);

            Trigger("RoundEnd");
            var start = Time.unscaledTime;
            spin = Round();
            // With no message from the host, the client waits about 4 s, then plays a plain round
            // with no wheel.
            Assert.InRange(Time.unscaledTime - start, 3.99f, 4.1f);
            Assert.Null(spin.Wheel);
            Assert.Empty(RoulettePlugin.Active);

            // The host's picks arrive after the wait: they are dropped, not applied next round.
            NetworkingManager.RPC(typeof(RoulettePlugin), nameof(RoulettePlugin.RPC_Spin), new[] { Id("Low Gravity") }, 1);
            Trigger("RoundEnd");
            Assert.Null(Round().Wheel);
            Assert.Empty(RoulettePlugin.Active);
        }

        [Fact]
        public void Ticks_HazardHurtsOncePerIntervalAndSkipsTheDead()
        {
            Scene();
            // Only player 0 is placed low in the arena; player 1 must stay at full health.
            Players[0].transform.position = new Vector3(-4f, -6f, 0f);
            ClientRound(1, "Lava Rising");
            Run(1f);
            var lost = 100f - Players[0].data.health;
            // Damage comes in whole ticks of 12, and one second allows three to five of them.
            Assert.Equal(0f, lost % 12f);
            Assert.InRange(lost / 12f, 3f, 5f);
            Assert.Equal(100f, Players[1].data.health);

            // A dead player takes no further ticks.
            Players[0].data.dead = true;
            var health = Players[0].data.health;
            Run(1f);
            Assert.Equal(health, Players[0].data.health);
        }

        [Fact]
        public void Hud_OverlaysAndCornerLabelEachFrame_WheelCoversThem()
        {
            Scene();
            EnableOnly("Water World");
            var routine = Start("RoundStart");
            Run(1f);
            // While the spin routine runs, the 512-wide wheel texture is drawn and the corner
            // label is held back.
            Assert.Contains(Engine.Drawn, d => d.texture != null && d.texture.width == 512);
            Assert.DoesNotContain(Labels(), l => l.StartsWith("ROULETTE: "));
            while (!routine.Finished) Engine.Frame(Step);
            // Overlay and label must be drawn again on every frame after the spin, not just once.
            for (var frame = 0; frame < 5; frame++)
            {
                Engine.Frame(Step);
                Assert.Contains(Engine.Drawn, d => d.texture == Texture2D.whiteTexture && d.color.Equals(new Color(0.1f, 0.4f, 1f, 0.22f)) && d.rect.width == Screen.width);
                Assert.Contains("ROULETTE: Water World", Labels());
            }
        }

        [Fact]
        public void Camera_UpsideDownThenUprightOnceAndLeftAlone()
        {
            Scene();
            ClientRound(1, "Upside Down");
            Run(Step);
            Assert.Equal(180f, Camera.main.transform.rotation.eulerAngles.z, 3);
            Trigger("RoundEnd");
            Run(Step);
            // Round end puts the camera upright a single time; after that a rotation set
            // elsewhere, here 5 degrees, is kept.
            Assert.Equal(0f, Camera.main.transform.rotation.eulerAngles.z, 3);
            Camera.main.transform.rotation = Quaternion.Euler(0f, 0f, 5f);
            Run(Step);
            Assert.Equal(5f, Camera.main.transform.rotation.eulerAngles.z, 3);
        }

        [Fact]
        public void Controls_ChangeInputInTheirOrder()
        {
            Scene();
            EnableOnly("Mirror Mode");
            Engine.Press(KeyCode.D);
            Round();
            Run(Step);
            // Mirror Mode reverses horizontal input, so holding D gives -1.
            Assert.Equal(-1f, Players[0].data.input.direction.x);
            Engine.Release(KeyCode.D);
            Trigger("RoundEnd");

            // Swapped Buttons runs before Grounded: the shoot button becomes a jump, which
            // Grounded then blocks, while Space becomes a shot.
            ClientRound(1, "Swapped Buttons", "Grounded");
            Engine.Press(KeyCode.Mouse0);
            Run(Step);
            Assert.False(Players[0].data.input.shootIsPressed);
            Assert.False(Players[0].data.input.jumpIsPressed);
            Engine.Release(KeyCode.Mouse0);
            Engine.Press(KeyCode.Space);
            Run(Step);
            Assert.True(Players[0].data.input.shootWasPressed);
            Engine.Release(KeyCode.Space);
        }

        [Fact]
        public void RoundEnd_RestoresEveryFieldAndClearsTheRound()
        {
            Scene();
            // Fields snapshots the tracked values; Changed lists those that now differ from the
            // snapshot.
            var before = Fields();
            ClientRound(1, "Water World", "Giants", "Juggernauts", "Mirror Mode", "Upside Down", "Fading");
            Engine.Press(KeyCode.D);
            Run(1f);
            Assert.NotEmpty(Changed(before));
            Assert.NotEmpty(Effects.Overlays);
            Engine.Release(KeyCode.D);
            Trigger("RoundEnd");
            Run(Step);
            Assert.Empty(Changed(before));
            Assert.Empty(RoulettePlugin.Active);
            Assert.Empty(Effects.Overlays);
            Assert.False(Effects.Mirror || Effects.CamFlip);
        }

        [Fact]
        public void Modifiers_ReachTheirFieldsAndAreRestored()
        {
            Scene();
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                // Leader Debuff is left out because it changes nothing unless a team is leading.
                foreach (var m in Modifiers.All.Where(m => m.Apply != null && m.Name != "Leader Debuff"))
                {
                    EnableOnly(m.Name);
                    var before = Fields();
                    Round();
                    Assert.True(Changed(before).Count > 0, m.Name + " changed nothing");
                    Trigger("RoundEnd");
                    // Health is the game's to refill when it revives the players for the next round.
                    foreach (var p in Players) p.data.health = p.data.maxHealth;
                    Assert.True(Changed(before).Count == 0, m.Name + " left " + string.Join(", ", Changed(before)));
                }
            }
            finally { Console.SetOut(console); }
            // The mod logs this line when a field name does not resolve, so its absence shows
            // every reflected field was found.
            Assert.DoesNotContain("[Roulette] no field", log.ToString());
        }
    }
}
