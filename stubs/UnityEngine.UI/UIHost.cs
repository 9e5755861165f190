// Stand-in for the player's hand on the engine's UI (the engine is not in the repository): the host
// turns its typed commands into these calls, which go through the EventSystem as the engine's
// input module would, and prints Describe as what the screen shows.
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {

    public static class UIHost {

        /// <summary>
        /// Clicks the active object of that name that has a Selectable or a click handler: the
        /// pointer enters it, the press selects it, the click reaches its handlers. False if there is
        /// no such object, no EventSystem, or a CanvasGroup above it lets raycasts through.
        /// </summary>
        public static bool Click(string gameObjectName) {
            EventSystem es = EventSystem.current;
            GameObject target = Find(gameObjectName, go => go.GetComponent<Selectable>() != null || go.GetComponent<IPointerClickHandler>() != null);
            if(es == null || target == null || !BlocksRaycasts(target)) return false;
            es.Click(target);
            return true;
        }

        /// <summary>
        /// Moves the pointer off the UI (OnPointerExit), as when the mouse moves onto the scene.
        /// </summary>
        public static void PointerLeave() {
            EventSystem es = EventSystem.current;
            if(es != null) es.MovePointer(null, new PointerEventData(es));
        }

        /// <summary>
        /// Types text into the active input field of that name: it is selected and focused, its text
        /// replaced as typed, character by character (onValueChanged), then Return ends the edit
        /// (onSubmit, onEndEdit). False if there is none that takes text.
        /// </summary>
        public static bool Type(string gameObjectName, string text) {
            GameObject target = Find(gameObjectName, go => go.GetComponent<Selectable>() != null);
            if(target == null) return false;
            foreach(Selectable s in target.GetComponents<Selectable>()) {
                if(s.HostType(text ?? string.Empty)) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the option at index in the active dropdown of that name (onValueChanged if it
        /// changes). False if there is none with that option.
        /// </summary>
        public static bool Pick(string gameObjectName, int index) {
            GameObject target = Find(gameObjectName, go => go.GetComponent<Selectable>() != null);
            if(target == null) return false;
            foreach(Selectable s in target.GetComponents<Selectable>()) {
                if(s.HostPick(index)) return true;
            }
            return false;
        }

        /// <summary>
        /// What the screen shows, one line each, in hierarchy order: every visible text, every
        /// active, interactable control with its state, then the selected object.
        /// </summary>
        public static string Describe() {
            var sb = new StringBuilder();
            foreach(GameObject go in Hierarchy()) {
                if(Alpha(go) <= 0f) continue;
                foreach(Component c in go.GetComponents<Component>()) {
                    var graphic = c as Graphic;
                    var selectable = c as Selectable;
                    if(graphic != null && graphic.isActiveAndEnabled && graphic.color.a > 0f) {
                        string text = graphic.HostText();
                        if(!string.IsNullOrEmpty(text)) sb.Append("text ").Append(go.name).Append(": ").Append(text.Replace("\n", "\\n")).Append('\n');
                    } else if(selectable != null && selectable.IsActive() && selectable.IsInteractable()) {
                        string state = selectable.HostState();
                        if(state != null) sb.Append(state).Append('\n');
                    }
                }
            }
            EventSystem es = EventSystem.current;
            GameObject selected = es != null ? es.currentSelectedGameObject : null;
            sb.Append("selected: ").Append(selected != null ? selected.name : "none").Append('\n');
            return sb.ToString();
        }

        /// <summary>
        /// Active objects, each root and then its children depth first.
        /// </summary>
        private static List<GameObject> Hierarchy() {
            var list = new List<GameObject>();
            foreach(GameObject go in Object.FindObjectsOfType<GameObject>()) {
                if(go.transform.parent == null) Collect(go.transform, list);
            }
            return list;
        }

        private static void Collect(Transform t, List<GameObject> list) {
            if(!t.gameObject.activeSelf) return;
            list.Add(t.gameObject);
            for(int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list);
        }

        /// <summary>
        /// The first active object of that name that matches, preferring one the player can use
        /// (visible and interactable).
        /// </summary>
        /// <summary>
        /// The object of that name, or else the one whose label (a text below it) reads that, as a
        /// player finds a button by what it says.
        /// </summary>
        private static GameObject Find(string name, System.Predicate<GameObject> match) {
            return Find(name, match, false) ?? Find(name, match, true);
        }

        private static bool HasLabel(GameObject go, string label) {
            foreach(Graphic g in go.GetComponentsInChildren<Graphic>()) {
                if(g.HostText() == label) return true;
            }
            return false;
        }

        private static GameObject Find(string name, System.Predicate<GameObject> match, bool byLabel) {
            GameObject first = null;
            foreach(GameObject go in Hierarchy()) {
                if(!(byLabel ? HasLabel(go, name) : go.name == name) || !match(go)) continue;
                Selectable s = go.GetComponent<Selectable>();
                if((s == null || s.IsInteractable()) && Alpha(go) > 0f && BlocksRaycasts(go)) return go;
                if(first == null) first = go;
            }
            return first;
        }

        /// <summary>
        /// The product of the enabled CanvasGroups' alphas above the object.
        /// </summary>
        private static float Alpha(GameObject go) {
            float alpha = 1f;
            for(Transform t = go.transform; t != null; t = t.parent) {
                foreach(CanvasGroup group in t.GetComponents<CanvasGroup>()) {
                    if(!group.enabled) continue;
                    alpha *= group.alpha;
                }
            }
            return alpha;
        }

        private static bool BlocksRaycasts(GameObject go) {
            for(Transform t = go.transform; t != null; t = t.parent) {
                foreach(CanvasGroup group in t.GetComponents<CanvasGroup>()) {
                    if(!group.enabled) continue;
                    if(!group.blocksRaycasts) return false;
                }
            }
            return true;
        }
    }
}
