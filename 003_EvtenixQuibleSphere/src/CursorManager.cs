/*
 * Keeps the cursor's lock state and visibility in step with the active input device and with what
 * the game last asked for. Game code calls ShowCursor(toggle), which records whether the cursor
 * should be locked. Device-change events reapply the cursor state without overwriting that record.
 * When the UnlockCursor setting is on, it overrides everything and keeps the cursor free and
 * visible.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class CursorManager : MonoBehaviour
    {
        private static CursorManager instance;

        /// <summary>
        /// Holds the game's last request. Only the public ShowCursor writes it; device-change calls
        /// pass dontUpdate, so switching devices never loses it.
        /// </summary>
        private static bool m_ShouldBeLocked;
        public static bool ShouldBeLocked { get { CreateInstanceIfNeeded(); return m_ShouldBeLocked; } }

        private void OnEnable()
        {
            GameInputManager.OnDeviceChange += OnDeviceChanged;
        }

        private void OnDisable()
        {
            GameInputManager.OnDeviceChange -= OnDeviceChanged;
        }

        private void OnDeviceChanged(InputDevice device)
        {
            switch (device)
            {
                case InputDevice.Keyboard:
                    // For example, after ShowCursor(false) during play, ShouldBeLocked is true, so
                    // switching back to keyboard leaves the cursor hidden and locked.
                    if(!ShouldBeLocked)
                    {
                        ShowCursor(true, true);
                    }
                    
                    break;
                case InputDevice.Controller:
                    ShowCursor(false, true);
                    break;
            }
        }

        public static void ShowCursor(bool toggle)
        {
            ShowCursor(toggle, false);
        }

        private static void ShowCursor(bool toggle, bool dontUpdate)
        {
            CreateInstanceIfNeeded();

            // This returns before m_ShouldBeLocked is written, so requests made while the setting
            // is on are not recorded.
            if(SettingsManager.CurrentSettings.UnlockCursor)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                return;
            }

            if(!dontUpdate)
            {
                m_ShouldBeLocked = !toggle;
            }

            // While a controller is in use and the cursor is already locked, requests to show it
            // are ignored.
            if(toggle && Cursor.lockState == CursorLockMode.Locked && GameInputManager.CurrentDevice == InputDevice.Controller)
            { 
                return;
            }

            Cursor.lockState = toggle ? CursorLockMode.None : CursorLockMode.Locked;

            if(GameInputManager.CurrentDevice == InputDevice.Keyboard)
            {
                Cursor.visible = toggle;
            }
        }

        private static void CreateInstanceIfNeeded()
        {
            if(instance != null)
            {
                return;
            }

            // Reuses a component already in the scene before creating one. DontDestroyOnLoad keeps
            // it and its device subscription alive across scene loads.
            instance = FindObjectOfType<CursorManager>();

            if(instance == null)
            {
                instance = new GameObject("Cursor Manager").AddComponent<CursorManager>();
            }

            DontDestroyOnLoad(instance.gameObject);
        }
    }
}
