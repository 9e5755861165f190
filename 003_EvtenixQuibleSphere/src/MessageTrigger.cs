/*
 * Shows a level message when the player first enters this block's trigger. The text comes from the
 * object's "Message" variable and follows its edits. Before sending, the {cam_key}, {restart_key}
 * and {jump_key} placeholders become glyphs for the current input device. Entering marks this
 * trigger as the current one and clears that flag on every other trigger, so when the device
 * changes only the latest message is sent again with new glyphs.
 */
using System;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class MessageTrigger : MonoBehaviour, IGameEntity
    {
        public delegate void MessageEvent(string message);
        public static event MessageEvent OnMessageChanged;
        public static event MessageEvent OnTriggerMessage;
        
        private string m_Message = "";
        private bool m_Triggered;

        private const string MESSAGE_VAR_NAME = "Message";

        private ObjectVariables m_Variables;
        public bool CurrentActive { get; set; }

        private ObjectVariables Variables
        {
            get
            {
                if (!m_Variables)
                {
                    m_Variables = GetComponent<ObjectVariables>();
                }

                return m_Variables;
            }
        }

        private BoxCollider m_TriggerCollider;

        private BoxCollider TriggerCollider
        {
            get
            {
                if (!m_TriggerCollider)
                {
                    m_TriggerCollider = GetComponent<BoxCollider>();
                }

                return m_TriggerCollider;
            }
        }

        /// <summary>
        /// The collider stays solid until Initialize makes it a trigger, and Stop makes it solid
        /// again.
        /// </summary>
        private void Awake()
        {
            TriggerCollider.isTrigger = false;
        }

        private void Start()
        {
            m_Message = Variables.GetString(MESSAGE_VAR_NAME);
        }

        private void OnEnable()
        {
            GameInputManager.OnDeviceChange += OnDeviceChanged;
            Variables.OnStringChanged += OnStringValueChanged;
        }

        private void OnDisable()
        {
            GameInputManager.OnDeviceChange -= OnDeviceChanged;
            Variables.OnStringChanged -= OnStringValueChanged;
        }

        private void OnTriggerEnter(Collider other)
        {
            // m_Triggered makes this fire once per Initialize/Stop cycle. OnMessageChanged also
            // fires later when the device changes, while OnTriggerMessage fires only here, on
            // entry.
            if (other.CompareTag("Player") && !m_Triggered)
            {
                m_Triggered = true;
                CurrentActive = true;
                string message = FormatMessage(m_Message);
                OnMessageChanged?.Invoke(message);
                OnTriggerMessage?.Invoke(message);

                MessageTrigger[] triggers = FindObjectsOfType<MessageTrigger>();
                for (int i = 0; i < triggers.Length; i++)
                {
                    if (triggers[i] != this)
                    {
                        triggers[i].CurrentActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the cached text current while the variable is edited; the new text is used on the
        /// next entry or device change.
        /// </summary>
        private void OnStringValueChanged(string fieldName, string value)
        {
            if (fieldName.Equals(MESSAGE_VAR_NAME))
            {
                m_Message = value;
            }
        }

        public void Initialize()
        {
            m_Triggered = false;
            m_Message = Variables.GetString(MESSAGE_VAR_NAME);
            TriggerCollider.isTrigger = true;
        }

        public void Stop()
        {
            m_Triggered = false;
            TriggerCollider.isTrigger = false;
        }

        /// <summary>
        /// Formats the same message again so the shown key glyphs match the newly active device.
        /// </summary>
        private void OnDeviceChanged(InputDevice device)
        {
            if (CurrentActive)
            {
                OnMessageChanged?.Invoke(FormatMessage(m_Message));
            }
        }
        
        /// <summary>
        /// Replaces every occurrence of each placeholder; text with no placeholders comes back
        /// unchanged.
        /// </summary>
        private string FormatMessage(string message)
        {
            return message
                   .Replace("{cam_key}", GameInputManager.GetCurrentDesignGlyph("Rotate Camera"))
                   .Replace("{restart_key}", GameInputManager.GetCurrentDesignGlyph("Restart"))
                   .Replace("{jump_key}", GameInputManager.GetCurrentDesignGlyph("Jump"));
        }
    }
}
