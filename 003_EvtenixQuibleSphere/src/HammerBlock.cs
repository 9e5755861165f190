/*
 * Spins a hammer rigidbody around the Y axis while toggled, using a speed and a start offset held
 * in ObjectVariables. While toggled, FixedGameUpdate turns it by speed times delta time through
 * MoveRotation. While untoggled, it rests at the offset angle. On enable, on stop and whenever
 * speed, offset or the start flag is edited, the rotation is set to where a hammer spinning since
 * level load would be, so edits show the running pose.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class HammerBlock : Toggleable, IGameEntity, IFixedUpdate
    {
        [SerializeField]
        private Rigidbody m_Hammer;

        private Quaternion m_DeltaRotation;
        private float m_RotateSpeed = 60f;
        private float m_Offset;

        private const string START_TOGGLED_VAR = "Start Enabled";
        private const string ROTATE_SPEED_VAR = "Rotate Speed";
        private const string OFFSET_VAR = "Start Offset";

        protected override void OnEnabled()
        {
            UpdateManager.AddFixedUpdate(this);
            Variables.OnToggleChanged += OnToggleChanged;
            Variables.OnFloatChanged += OnFloatChanged;

            // Example: 10 s after level load, at 60 degrees per second with offset 30, a toggled
            // hammer is placed at yaw 630, which is the same as 270.
            m_Hammer.rotation = Toggled ? Quaternion.Euler(new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f)) : Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
        }

        protected override void OnDisabled()
        {
            UpdateManager.RemoveFixedUpdate(this);
            Variables.OnToggleChanged -= OnToggleChanged;
            Variables.OnFloatChanged -= OnFloatChanged;
        }

        private void OnToggleChanged(string fieldName, bool value)
        {
            if (fieldName.Equals(START_TOGGLED_VAR))
            {
                // Editing the start flag also sets the current toggle state, so the change shows
                // immediately.
                StartToggled = value;
                Toggled = value;
                m_Hammer.rotation = Toggled ? Quaternion.Euler(new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f)) : Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
            }
        }

        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(ROTATE_SPEED_VAR))
            {
                m_RotateSpeed = value;
                m_Hammer.rotation = Toggled ? Quaternion.Euler(new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f)) : Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
            }
            else if (fieldName.Equals(OFFSET_VAR))
            {
                m_Offset = value;
                m_Hammer.rotation = Toggled ? Quaternion.Euler(new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f)) : Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
            }
        }

        protected override void OnInitialize()
        {
            m_RotateSpeed = Variables.GetFloat(ROTATE_SPEED_VAR);
            // Initialize always starts the hammer at the offset angle, whatever the toggle state.
            m_Hammer.rotation = Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
        }

        protected override void OnStop()
        {
            m_Hammer.rotation = Toggled ? Quaternion.Euler(new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f)) : Quaternion.Euler(new Vector3(0f, m_Offset, 0f));
        }

        protected override void OnReset()
        {
            // Only an untoggled hammer is tweened back to its offset, over 0.5 s. A spinning
            // hammer keeps spinning.
            if (!Toggled)
            {
                m_Hammer.DORotate(new Vector3(0f, m_Offset, 0f), 0.5f).SetEase(Ease.InOutSine);
            }
        }

        public void FixedGameUpdate()
        {
            if (Toggled)
            {
                // The step is multiplied onto the current rotation, so the speed is in degrees per
                // second. Inside a fixed step, Unity's Time.deltaTime returns the fixed timestep.
                m_DeltaRotation = Quaternion.Euler(new Vector3(0f, m_RotateSpeed, 0f) * Time.deltaTime);
                m_Hammer.MoveRotation(m_Hammer.rotation * m_DeltaRotation);
            }
        }
    }
}
