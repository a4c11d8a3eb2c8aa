/*
 * Draws the roulette wheel and runs per-frame modifier work. RoulettePlugin.OnRoundStart awaits
 * SpinAnimation, which uses the shared seed to fill twelve segment labels and pick a landing
 * angle, then eases the wheel there while OnGUI draws it through DrawWheel. The wheel and hub
 * textures are painted pixel by pixel once. Update calls each active modifier's Tick for each
 * living player, LateUpdate rolls the main camera from the flip and spin values in Effects, and
 * OnGUI also draws the Effects overlays and a corner list of the active modifiers.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace RoundsRoulette
{
    internal class RouletteRunner : MonoBehaviour
    {
        internal static RouletteRunner Instance;

        private string spinText;
        private string spinDesc;
        private bool wheelVisible;
        private bool wheelLanded;
        private float wheelAngle;
        private GUIStyle big;
        private GUIStyle small;
        private GUIStyle corner;
        private GUIStyle segStyle;
        private GUIStyle hubStyle;
        private Texture2D wheelTex;
        private Texture2D hubTex;
        private string[] segLabels;
        private const int Segments = 12;
        private const float SegAngle = 360f / Segments;
        private static readonly Color[] SegColors =
        {
            new Color(0.12f, 0.70f, 0.27f), new Color(0.10f, 0.10f, 0.12f),
            new Color(0.86f, 0.16f, 0.20f), new Color(0.10f, 0.10f, 0.12f),
            new Color(0.16f, 0.55f, 1.00f), new Color(0.10f, 0.10f, 0.12f),
            new Color(1.00f, 0.59f, 0.08f), new Color(0.10f, 0.10f, 0.12f),
            new Color(0.59f, 0.24f, 0.90f), new Color(0.10f, 0.10f, 0.12f),
            new Color(0.86f, 0.16f, 0.20f), new Color(0.10f, 0.10f, 0.12f),
        };

        private void Awake()
        {
            Instance = this;
        }

        internal IEnumerator SpinAnimation(int[] ids)
        {
            var all = Modifiers.All;
            var rng = new System.Random(RoulettePlugin.Seed);
            EnsureTextures();
            segLabels = new string[Segments];
            segLabels[0] = all[ids[0]].Name;
            // Segment 0 shows the rolled modifier; the others get the remaining names in seeded
            // shuffled order, repeated through the modulo when fewer than eleven exist, so the
            // same seed gives every client identical labels.
            var others = Enumerable.Range(0, all.Count).Where(i => i != ids[0]).OrderBy(_ => rng.Next()).ToList();
            for (var s = 1; s < Segments; s++) segLabels[s] = all[others[(s - 1) % others.Count]].Name;
            // Six full turns plus an offset in [-10.5, 10.5) degrees, i.e. (NextDouble - 0.5) × 30
            // × 0.7, so segment 0 stops back under the top pointer and inside its 30-degree span.
            var target = 6 * 360f + (float)(rng.NextDouble() - 0.5) * SegAngle * 0.7f;
            wheelVisible = true;
            wheelLanded = false;
            spinText = null;
            for (var t = 0f; t < 4f; t += Time.unscaledDeltaTime)
            {
                var p = t / 4f;
                // Cubic ease-out over 4 seconds of unscaled time: at p = 0.5 the wheel has covered
                // 1 - 0.5³ = 87.5% of the target, then slows toward the end.
                wheelAngle = target * (1f - Mathf.Pow(1f - p, 3f));
                yield return null;
            }
            wheelAngle = target;
            wheelLanded = true;
            // With several ids the double-wheel entry is left out of the result text, so only the
            // modifiers it added show; a lone id is shown whatever it is.
            spinText = string.Join(" + ", ids.Where(i => ids.Length == 1 || all[i].Name != Modifiers.DoubleWheelName).Select(i => all[i].Name).ToArray());
            spinDesc = string.Join("   |   ", ids.Where(i => ids.Length == 1 || all[i].Name != Modifiers.DoubleWheelName).Select(i => all[i].Desc).ToArray());
            // The result stays longer when more than one modifier was rolled; the real-time wait
            // ignores time scale.
            yield return new WaitForSecondsRealtime(ids.Length > 1 ? 3.5f : 2.5f);
            wheelVisible = false;
            spinText = null;
        }

        private void EnsureTextures()
        {
            // Built on the first spin only and reused afterwards.
            if (wheelTex != null) return;
            const int radius = 256; const int hubRadius = 64;
            const float outer = radius - 2f;
            const float inner = outer * 0.94f;
            wheelTex = new Texture2D(512, 512, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            hubTex = new Texture2D(128, 128, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            var gold = new Color(0.90f, 0.70f, 0.16f);
            var darkGold = new Color(0.47f, 0.27f, 0.04f);
            var px = new Color[512 * 512];
            for (var x = 0; x < 512; x++)
            for (var y = 0; y < 512; y++)
            {
                // SetPixels fills rows from the bottom, so x is the row and y the column; dx
                // points right and -dy points up from the centre.
                var dx = y - radius; var dy = radius - x;
                var r = Mathf.Sqrt(dx * dx + dy * dy);
                Color c;
                if (r > outer) c = Color.clear;
                else if (r > inner) c = (r > outer - 3f || r < inner + 3f) ? darkGold : gold;
                else
                {
                    // Clockwise angle from the top, shifted half a segment so segment 0 is centred
                    // on the top, where the pointer sits.
                    var ang = Mathf.Repeat(Mathf.Atan2(dx, -dy) * Mathf.Rad2Deg + SegAngle / 2f, 360f);
                    // A gold divider at each segment's start spans 144/r degrees, about 2.5 pixels
                    // of arc at any radius (1.44 degrees at r = 100); other pixels take the
                    // segment colour from SegColors.
                    c = ang % SegAngle < 144f / Mathf.Max(r, 1f) ? gold : SegColors[(int)(ang / SegAngle) % Segments];
                }
                // The outermost 1.5 pixels get an alpha that falls to 0 at the rim, softening the
                // edge.
                if (r > outer - 1.5f && r <= outer) c.a = outer - r;
                px[x * 512 + y] = c;
            }
            wheelTex.SetPixels(px);
            wheelTex.Apply();
            var hp = new Color[128 * 128];
            for (var x = 0; x < 128; x++)
            for (var y = 0; y < 128; y++)
            {
                var r = Mathf.Sqrt((y - hubRadius) * (y - hubRadius) + (x - hubRadius) * (x - hubRadius));
                // Transparent outside the hub, a gold ring 17 pixels wide, dark centre.
                hp[x * 128 + y] = r > hubRadius - 1f ? Color.clear : r > hubRadius - 18f ? gold : new Color(0.10f, 0.10f, 0.12f);
            }
            hubTex.SetPixels(hp);
            hubTex.Apply();
        }

        private void DrawWheel()
        {
            // size is the on-screen wheel radius, 30% of screen height.
            var size = Screen.height * 0.3f;
            var center = new Vector2(Screen.width / 2f, Screen.height * 0.45f);
            if (segStyle == null)
            {
                segStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip };
                segStyle.normal.textColor = Color.white;
                hubStyle = new GUIStyle(segStyle);
                hubStyle.normal.textColor = new Color(1f, 0.86f, 0.30f);
            }
            segStyle.fontSize = Mathf.RoundToInt(size * 0.075f);
            hubStyle.fontSize = Mathf.RoundToInt(size * 0.20f);
            GUI.color = new Color(0f, 0f, 0f, 0.55f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;
            var matrix = GUI.matrix;
            // RotateAroundPivot changes GUI.matrix, which is saved before each rotated draw and
            // restored after, so later draws are unrotated.
            GUIUtility.RotateAroundPivot(wheelAngle, center);
            GUI.DrawTexture(new Rect(center.x - size, center.y - size, size * 2, size * 2), wheelTex);
            GUI.matrix = matrix;
            var r0 = size * 0.20f; var r1 = size * 0.90f;
            for (var s = 0; s < Segments; s++)
            {
                // Labels are laid out pointing right from the centre; minus 90 turns them to point
                // up, so segment s sits s × 30 degrees clockwise from the top, matching the
                // texture, and turns with wheelAngle.
                GUIUtility.RotateAroundPivot(s * SegAngle + wheelAngle - 90f, center);
                var lit = wheelLanded && s == 0;
                segStyle.normal.textColor = lit ? new Color(1f, 0.9f, 0.3f) : Color.white;
                GUI.Label(new Rect(center.x + r0, center.y - size * 0.08f, r1 - r0, size * 0.16f), segLabels[s], segStyle);
                GUI.matrix = matrix;
            }
            var hub = size * 0.22f;
            GUI.DrawTexture(new Rect(center.x - hub, center.y - hub, hub * 2, hub * 2), hubTex);
            GUI.Label(new Rect(center.x - hub, center.y - hub, hub * 2, hub * 2), "?", hubStyle);
            var tw = size * 0.16f; var th = size * 0.18f;
            // The pointer is twelve white strips narrowing downward, starting above the rim so its
            // tip overlaps the wheel top by about 45% of its height.
            var ty = center.y - size - th * 0.55f;
            for (var y = 0; y < 12; y++)
            {
                var f = y / 12f;
                var w = tw * (1f - f);
                GUI.DrawTexture(new Rect(center.x - w / 2f, ty + th * f, w, th / 12f + 1f), Texture2D.whiteTexture);
            }
            // small is created in OnGUI before DrawWheel is reached.
            GUI.Label(new Rect(0, center.y - size - th - 60, Screen.width, 50), "~ ROULETTE ~", small);
            if (spinText != null)
            {
                GUI.Label(new Rect(0, center.y + size + 10, Screen.width, 70), spinText, big);
                GUI.Label(new Rect(0, center.y + size + 75, Screen.width, 40), spinDesc, small);
            }
        }

        private void Update()
        {
            if (RoulettePlugin.Active.Count == 0 || PlayerManager.instance == null) return;
            foreach (var p in PlayerManager.instance.players)
            {
                // Dead players get no Tick.
                if (p == null || p.data.dead) continue;
                foreach (var m in RoulettePlugin.Active) m.Tick?.Invoke(p);
            }
        }

        private void LateUpdate()
        {
            var cam = Camera.main;
            if (cam == null) return;
            var roll = Effects.CamFlip ? 180f : 0f;
            roll += Effects.CamSpin * (Time.time - RoulettePlugin.RoundStartTime);
            // CamTouched allows one more write after roll returns to zero, levelling the camera;
            // after that the rotation is left alone. With CamSpin 20 and flip on, three seconds
            // after round start the roll is 180 + 20 × 3 = 240 degrees; the full rotation is
            // replaced, clearing any x or y tilt.
            if (roll != 0f || Effects.CamTouched)
            {
                cam.transform.rotation = Quaternion.Euler(0f, 0f, roll);
                Effects.CamTouched = roll != 0f;
            }
        }

        private void OnGUI()
        {
            if (big == null)
            {
                big = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 54, fontStyle = FontStyle.Bold };
                big.normal.textColor = new Color(1f, 0.85f, 0.2f);
                small = new GUIStyle(big) { fontSize = 26, fontStyle = FontStyle.Normal };
                small.normal.textColor = Color.white;
                corner = new GUIStyle(small) { alignment = TextAnchor.UpperLeft, fontSize = 20 };
            }
            // Overlays are drawn first each frame, so the wheel and its dimming cover them.
            foreach (var draw in Effects.Overlays) draw();
            // While the wheel shows, the corner list is skipped.
            if (wheelVisible) { DrawWheel(); return; }
            if (RoulettePlugin.Active.Count > 0)
                GUI.Label(new Rect(15, 10, Screen.width, 30), "ROULETTE: " + string.Join(" + ", RoulettePlugin.Active.Select(m => m.Name).ToArray()), corner);
        }
    }
}
