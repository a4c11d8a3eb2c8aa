/*
 * Harmony postfix on GeneralInput.Update that rewrites each frame's input after the game has
 * filled it in, driven by the static flags in Effects. The order of steps matters: mirroring runs
 * before auto-run, so the remembered direction is the mirrored one. The button swap runs before
 * AutoFire and NoJump, so those two act on the already swapped flags.
 */
using HarmonyLib;
using UnityEngine;

namespace RoundsRoulette
{
    /// <summary>
    /// Input modifiers are applied on top of the game's own input state.
    /// </summary>
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    static class InputPatch
    {
        static void Postfix(GeneralInput __instance)
        {
            var gi = __instance;

            if (Effects.Mirror) gi.direction.x = -gi.direction.x;

            if (Effects.AutoRun)
            {
                // Inputs beyond the 0.1 dead zone store only their sign for this GeneralInput, so
                // -0.6 stores -1. Once the stick is released, that stored value replaces the idle
                // input and the player keeps running at full speed. Nothing is stored before the
                // first input, so the player stays still until then.
                if (Mathf.Abs(gi.direction.x) > 0.1f) lastX[gi] = Mathf.Sign(gi.direction.x);
                else if (lastX.TryGetValue(gi, out float lx)) gi.direction.x = lx;
            }

            if (Effects.SwapJumpShoot)
            {
                // The jump flags are kept in locals first so that both pairs can be exchanged.
                bool wp = gi.jumpWasPressed, ip = gi.jumpIsPressed;
                gi.jumpWasPressed = gi.shootWasPressed; gi.jumpIsPressed = gi.shootIsPressed;
                gi.shootWasPressed = wp; gi.shootIsPressed = ip;
            }

            if (Effects.AutoFire) { gi.shootIsPressed = true; gi.shootWasPressed = true; }
            if (Effects.NoJump) { gi.jumpWasPressed = false; gi.jumpIsPressed = false; }
            if (Effects.NoBlock) { gi.shieldWasPressed = false; }

            if (Effects.Drunk)
            {
                // swimming aim + controls
                float d = Mathf.Sin(Time.time * 2.3f) * 35f;
                gi.aimDirection = Quaternion.Euler(0, 0, d) * gi.aimDirection;
                gi.direction.x += Mathf.Sin(Time.time * 1.7f) * 0.5f;
            }
        }

        static readonly System.Collections.Generic.Dictionary<GeneralInput, float> lastX =
            new System.Collections.Generic.Dictionary<GeneralInput, float>();
    }
}
