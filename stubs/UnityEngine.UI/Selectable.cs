// Stand-in for the engine's UnityEngine.UI.Selectable, Navigation and ColorBlock (the engine is not
// in the repository): what can be selected through the EventSystem, whether it is interactable
// (its own flag and the CanvasGroups above it), and where the arrow keys move the selection from it.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {

    /// <summary>
    /// Selection and arrow-key navigation without state transitions: unlike the engine's
    /// Selectable, nothing is tinted for highlight, press or disable, since ColorBlock holds only
    /// the normal color and no code here applies it.
    /// </summary>
    [Serializable]
    public struct Navigation {
        public enum Mode {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        internal static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
    }

    [Serializable]
    public struct ColorBlock {
        [SerializeField] private Color m_NormalColor;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }

        internal static ColorBlock defaultColorBlock { get { return new ColorBlock { m_NormalColor = Color.white }; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler, IMoveHandler {

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

        /// <summary>
        /// Made not interactable while selected, it is deselected.
        /// </summary>
        public bool interactable {
            get { return m_Interactable; }
            set {
                if(m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if(!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Its own flag, and no enabled CanvasGroup above it that is not interactable.
        /// </summary>
        protected internal virtual bool IsInteractable() {
            if(!m_Interactable) return false;
            // The walk always goes up to the root, whereas the engine stops above a CanvasGroup
            // set to ignore parent groups, a flag this stub's CanvasGroup does not have.
            for(Transform t = transform; t != null; t = t.parent) {
                foreach(CanvasGroup group in t.GetComponents<CanvasGroup>()) {
                    if(!group.enabled) continue;
                    if(!group.interactable) return false;
                }
            }
            return true;
        }

        protected virtual void OnEnable() {
            if(!s_Selectables.Contains(this)) s_Selectables.Add(this);
        }

        protected virtual void OnDisable() {
            s_Selectables.Remove(this);
        }

        public virtual void Select() {
            EventSystem es = EventSystem.current;
            if(es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData) {
            if(eventData.button != PointerEventData.InputButton.Left) return;
            EventSystem es = EventSystem.current;
            if(IsInteractable() && navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData) {
            switch(eventData.moveDir) {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable target) {
            if(target != null && target.IsActive()) eventData.selectedObject = target.gameObject;
        }

        internal virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal); }

        internal virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal); }

        internal virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical); }

        internal virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical); }

        /// <summary>
        /// Explicit: the set target. Automatic (or the mode's own axis): the nearest interactable
        /// selectable in that direction by position, preferring those straight ahead.
        /// </summary>
        private Selectable Find(Selectable explicitTarget, Vector3 direction, Navigation.Mode axisMode) {
            Navigation.Mode mode = m_Navigation.mode;
            if(mode == Navigation.Mode.Explicit) return explicitTarget;
            if(mode != Navigation.Mode.Automatic && mode != axisMode) return null;
            // Unlike the engine, which measures from the edge of its own rect toward the centre of
            // each candidate's rect, offsets here run between transform positions, so objects with
            // off-centre pivots can be picked differently.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach(Selectable candidate in s_Selectables) {
                if(candidate == this || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None) continue;
                Vector3 offset = candidate.transform.position - from;
                float dot = Vector3.Dot(direction, offset);
                if(dot <= 0f) continue;
                float score = dot / offset.sqrMagnitude;
                if(score > bestScore) {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        #region Host

        /// <summary>
        /// Its kind and state for UIHost.Describe, or null to leave it out.
        /// </summary>
        protected internal virtual string HostState() { return null; }

        /// <summary>
        /// Text typed into it by UIHost.Type; false if it takes no text.
        /// </summary>
        protected internal virtual bool HostType(string text) { return false; }

        /// <summary>
        /// An option picked by UIHost.Pick; false if it has no such option.
        /// </summary>
        protected internal virtual bool HostPick(int index) { return false; }

        #endregion
    }
}
