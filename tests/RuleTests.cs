/*
 * Checks the smaller rules the jobs rely on: how Effects scales and restores int fields, that each
 * modifier works from the pre-round value, when a plain round is sent, that the wheel depends only
 * on its seed, and that balance modifiers read the game mode's scores.
 */
using System.Linq;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using static RoundsRoulette.Tests.Host;

namespace RoundsRoulette.Tests
{
    /// <summary>The rules that the jobs rest on, where a fault could hide.</summary>
    public class RuleTests
    {
        [Fact]
        public void Effects_MulRoundsIntFieldsAndFloorsThemAtOne_AddDoesNot()
        {
            // No modifier takes an int field below 1, so the rule is reached directly.
            Scene();
            var gun = Players[0].data.weaponHandler.gun;
            var ammo = gun.GetComponent<GunAmmo>();
            // Mul rounds 3 × 1.3 = 3.9 to 4; 4 × 0.1 = 0.4 would round to 0 but is floored at 1,
            // while Add may go below 1, leaving -2.
            Effects.Mul(ammo, "maxAmmo", 1.3f);
            Assert.Equal(4, ammo.maxAmmo);
            Effects.Add(gun, "reflects", 4f);
            Effects.Mul(gun, "reflects", 0.1f);
            Assert.Equal(1, gun.reflects);
            Effects.Add(gun, "bursts", -2f);
            Assert.Equal(-2, gun.bursts);
            Trigger("RoundEnd");
            // Round end restores the pre-round values, not the floored ones.
            Assert.Equal((3, 0, 0), (ammo.maxAmmo, gun.reflects, gun.bursts));
        }

        [Fact]
        public void Orig_GivesThePreRoundValueAfterSeveralChanges()
        {
            Scene();
            var before = Players[0].GetComponent<Gravity>().gravityForce;
            // Reverse Gravity negates the pre-round value rather than what Low and Heavy Gravity
            // left, so the last change wins.
            ClientRound(1, "Low Gravity", "Heavy Gravity", "Reverse Gravity");
            Assert.Equal(-before, Players[0].GetComponent<Gravity>().gravityForce);
            Assert.Equal(-1f, Players[0].data.weaponHandler.gun.gravity);
        }

        [Fact]
        public void EmptyPick_IsSentWhenOffChanceMissedOrNothingEnabled()
        {
            Scene();
            var all = Modifiers.All.Select(m => m.Name).ToArray();
            void ExpectPlainRound()
            {
                // An empty pick ends the wait at once; without one the round would wait 4 s.
                Assert.True(Start("RoundStart").Finished);
                Assert.Empty(RoulettePlugin.Active);
            }
            EnableOnly(all);
            // Three separate ways to get a plain round: a zero chance, roulette switched off, or
            // nothing enabled.
            RoulettePlugin.SpinChance.Value = 0f;
            ExpectPlainRound();
            RoulettePlugin.SpinChance.Value = 1f;
            RouletteToggle.On = false;
            ExpectPlainRound();
            RouletteToggle.On = true;
            EnableOnly();
            ExpectPlainRound();
        }

        [Fact]
        public void Wheel_SameSeedSameLabels()
        {
            Scene();
            var first = ClientRound(77, "Wind").Wheel;
            Trigger("RoundEnd");
            // The same seed rebuilds the same wheel labels, so host and clients agree; a different
            // seed gives a different wheel.
            Assert.Equal(first, ClientRound(77, "Wind").Wheel);
            Trigger("RoundEnd");
            Assert.NotEqual(first, ClientRound(78, "Wind").Wheel);
        }

        [Fact]
        public void Balance_UnderdogAndLeaderFollowTheGameModesRounds()
        {
            Scene();
            var scores = new GameModeHandler();
            GameModeManager.CurrentHandler = scores;
            var before = Fields();
            // With no scores recorded, no team is leading, so Leader Debuff changes nothing.
            ClientRound(1, "Leader Debuff");
            Assert.Empty(Changed(before));
            Trigger("RoundEnd");

            // Once team 0 has the lead, Underdog Buff doubles player 1's damage and Leader Debuff
            // cuts player 0's speed and max health to 70%.
            scores.Scores[0] = new TeamScore(0, 2);
            ClientRound(1, "Underdog Buff");
            Assert.Equal((1f, 2f), (Players[0].data.weaponHandler.gun.damage, Players[1].data.weaponHandler.gun.damage));
            Trigger("RoundEnd");
            ClientRound(1, "Leader Debuff");
            Assert.Equal((0.7f, 1f), (Players[0].data.stats.movementSpeed, Players[1].data.stats.movementSpeed));
            Assert.Equal((70f, 100f), (Players[0].data.maxHealth, Players[1].data.maxHealth));
        }
    }
}
