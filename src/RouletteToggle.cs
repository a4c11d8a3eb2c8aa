/*
 * Shows and switches the host-controlled roulette on/off flag in the pre-game menus. Update checks
 * five times a second whether a lobby or menu screen is showing, and there lets the host or an
 * offline player flip On with F7, saving it to config and pushing it to other clients through
 * RPC_SyncOn. A screen-space canvas with a title and a hint is built lazily, borrows its font from
 * other TextMeshPro text and is hidden outside the menus.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace RoundsRoulette
{
    internal class RouletteToggle : MonoBehaviour
    {
        /// <summary>
        /// Read by RoulettePlugin.OnRoundStart; on clients it follows the host through RPC_SyncOn.
        /// </summary>
        internal static bool On = true;

        private const KeyCode Hotkey = KeyCode.F7;
        private static readonly Color Gold = new Color(1f, 0.82f, 0.25f);

        private static Type rwfRoomHandler;

        private GameObject canvasObject;
        private TextMeshProUGUI title;
        private TextMeshProUGUI hint;
        private bool fontApplied;
        private bool visible;
        private float nextCheck;

        /// <summary>
        /// Offline or outside a room anyone may change it; inside a room only the master client.
        /// </summary>
        internal static bool CanChange => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

        private void Start()
        {
            // Looked up by name, so it is null when that type is absent and InPreGameMenu then
            // skips that check.
            rwfRoomHandler = AccessTools.TypeByName("RWF.PrivateRoomHandler");
            On = RoulettePlugin.RouletteOn.Value;
        }

        internal static void Push()
        {
            // Only the master client inside a room sends; elsewhere this does nothing.
            if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
                NetworkingManager.RPC_Others(typeof(RouletteToggle), nameof(RPC_SyncOn), On);
        }

        [UnboundRPC]
        public static void RPC_SyncOn(bool on) => On = on;

        private void Update()
        {
            if (Time.unscaledTime >= nextCheck)
            {
                // Menu detection uses object searches and reflection, so it runs at most every 0.2
                // seconds; the cached result gates the hotkey and the canvas in between.
                nextCheck = Time.unscaledTime + 0.2f;
                visible = InPreGameMenu();
            }
            if (visible && Input.GetKeyDown(Hotkey) && CanChange)
            {
                On = !On;
                // Saved to config, so Start restores the choice next session.
                RoulettePlugin.RouletteOn.Value = On;
                Push();
            }
            if (!visible)
            {
                if (canvasObject != null && canvasObject.activeSelf) canvasObject.SetActive(false);
                return;
            }
            EnsureCanvas();
            if (!canvasObject.activeSelf) canvasObject.SetActive(true);
            title.text = "ROULETTE: " + (On ? "ON" : "OFF");
            title.color = On ? Gold : Color.white;
            hint.text = CanChange ? "PRESS F7 TO TOGGLE" : "THE HOST PRESSES F7 TO TOGGLE";
        }

        private static bool InPreGameMenu()
        {
            if (GameManager.instance != null && GameManager.instance.isPlaying) return false;
            if (rwfRoomHandler != null)
            {
                // Reads the static instance field and the IsOpen property by reflection.
                var instance = Traverse.Create(rwfRoomHandler).Field("instance").GetValue();
                if (instance != null && Traverse.Create(instance).Property("IsOpen").GetValue<bool>()) return true;
            }
            if (GameObject.Find("GamemodeMenu") != null) return true;
            var mainMenu = MainMenuHandler.instance != null && MainMenuHandler.instance.isOpen;
            var charSelect = UnityEngine.Object.FindObjectOfType<CharacterSelectionMenu>();
            // Otherwise both the main menu must be open and a character selection menu active.
            return mainMenu && charSelect != null && charSelect.isActiveAndEnabled;
        }

        private void EnsureCanvas()
        {
            if (canvasObject == null)
            {
                canvasObject = new GameObject("RouletteIndicator");
                // Kept across scene loads, so OnDestroy has to destroy it explicitly.
                UnityEngine.Object.DontDestroyOnLoad(canvasObject);
                var canvas = canvasObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 4000;
                var scaler = canvasObject.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                // Full height matching scales the text with screen height against a 1080
                // reference.
                scaler.matchWidthOrHeight = 1f;
                title = Text("Title", 32, -110);
                hint = Text("Hint", 18, -150);
            }
            if (!fontApplied)
            {
                // Copies the font from the first other TextMeshPro text that has one; until one
                // exists, this search repeats every visible frame.
                foreach (var tmp in FindObjectsOfType<TextMeshProUGUI>())
                {
                    if (tmp == title || tmp == hint || tmp.font == null) continue;
                    title.font = hint.font = tmp.font;
                    title.fontSharedMaterial = hint.fontSharedMaterial = tmp.fontSharedMaterial;
                    fontApplied = true;
                    break;
                }
            }
        }

        private TextMeshProUGUI Text(string name, float size, float y)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(canvasObject.transform, false);
            var rt = (RectTransform)go.transform;
            // Anchored at the top-right corner, 30 units in from the right edge and y units down.
            rt.anchorMax = rt.anchorMin = rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(-30, y);
            rt.sizeDelta = new Vector2(700, size * 1.4f);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            if (TMP_Settings.defaultFontAsset != null) tmp.font = TMP_Settings.defaultFontAsset;
            tmp.fontSize = size;
            tmp.alignment = TextAlignmentOptions.Right;
            tmp.enableWordWrapping = false;
            // Not a raycast target, so it does not block clicks on menu buttons beneath it.
            tmp.raycastTarget = false;
            return tmp;
        }

        private void OnDestroy()
        {
            if (canvasObject != null) UnityEngine.Object.Destroy(canvasObject);
        }
    }
}
