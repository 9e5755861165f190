/*
 * Builds the plain-text state report for a running level, the level editor and the engine, reading
 * live scene objects on each call and keeping no state of its own. Describe joins the editor text
 * from DescribeEditor with the player line, and DescribeEngine covers music, cursor, pickups and
 * cannon balls. F and V format every number through the invariant culture. Private game fields are
 * read by name through Wiring.Get, which throws MissingFieldException when no such field is found.
 */
using System.Globalization;
using System.Text;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Host.Game {

    /// <summary>
    /// What the screen shows of a running level: the player's position, the timer, points and
    /// jumps; and of the level editor: its mode, camera, the objects placed (with their outline,
    /// variables and the handles on them) and the preview of the object to place.
    /// </summary>
    internal static class Status {

        /// <summary>
        /// Returns null only when there is neither an editor nor a player. Without a player the
        /// editor text stands alone, and without a GameController only the position line is
        /// returned.
        /// </summary>
        public static string Describe() {
            string editor = DescribeEditor();
            GameController game = GameController.Instance;
            PlayerStats player = PlayerStats.Instance;
            if(player == null) return editor;
            UnityEngine.Vector3 p = player.transform.position;
            string position = string.Format(CultureInfo.InvariantCulture, "Player: ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z);
            if(game == null) return position;
            // The dead flag follows the position directly, giving for example "Player: (1.00,
            // 2.00, 0.00) dead; timer 12.50; points left 3; jumps 1; deaths 0".
            return (editor != null ? editor + "\n" : "") + position + string.Format(CultureInfo.InvariantCulture, "{0}; timer {1:0.00}; points left {2}; jumps {3}; deaths {4}",
                player.Dead ? " dead" : "", (float)game.LevelTimer, (int)game.CurrentPoints, player.JumpsAmount, (int)game.Deaths);
        }

        /// <summary>
        /// The music and its ticking, the cursor, how many pickups show their colour-blind material
        /// and how many cannon balls fly.
        /// </summary>
        public static string DescribeEngine() {
            var text = new StringBuilder();
            MusicEntity music = MusicEntity.Instance;
            // With no MusicEntity the music line is left out, so the report starts with the
            // cursor.
            if(music != null) {
                text.Append("Music: ").Append(music.MusicAudio.isPlaying ? "playing" : "stopped").Append(" at volume ").Append(F(music.MusicAudio.volume))
                    .Append("; ticking volume ").Append(F(music.TickingAudio.volume)).Append('\n');
            }
            text.Append("Cursor: ").Append(Cursor.visible ? "shown" : "hidden").Append(", ").Append(Cursor.lockState);
            int colorBlind = 0;
            foreach(ColorBlindSwitcher switcher in Object.FindObjectsOfType<ColorBlindSwitcher>()) {
                // A pickup counts when its target block's shared material has a name that begins,
                // compared ordinally, with the colour-blind material's name; a null material is
                // not counted.
                Material shown = ((Renderer)Wiring.Get(switcher, "m_TargetBlock")).sharedMaterial;
                if(shown != null && shown.name.StartsWith(Prefabs.ColorBlindMaterial.name, System.StringComparison.Ordinal)) colorBlind++;
            }
            int balls = System.Linq.Enumerable.Count(Object.FindObjectsOfType<CannonBall>(), ball => ball.gameObject.activeInHierarchy);
            return text.Append("; colour-blind pickups ").Append(colorBlind).Append("; cannon balls flying ").Append(balls).ToString();
        }

        private static string DescribeEditor() {
            var editor = Object.FindObjectOfType<Evtenix.QuibleSphere.LevelEditor.LevelEditor>();
            if(editor == null) return null;
            var text = new StringBuilder();
            // The selected mode is reported by its runtime type name, or as none when unset.
            var mode = (LevelEditorMode)Wiring.Get(editor, "m_SelectedMode");
            var snap = editor.SnapSettings;
            text.Append("Editor: mode ").Append(mode != null ? mode.GetType().Name : "none").Append(editor.PlayingLevel ? ", playing" : "")
                .Append("; move snap ").Append(snap.EnableMoveSnap ? F(snap.MoveSnapX) : "off");
            LevelEditorCamera camera = LevelEditorCamera.Instance;
            if(camera != null) text.Append("; camera ").Append(V(camera.transform.position)).Append(" looking ").Append(V(camera.transform.eulerAngles))
                .Append(", pivot ").Append(V(camera.Pivot));
            // Previews are found by name, so every active object whose name starts with "Cursor ("
            // is listed.
            foreach(GameObject go in Object.FindObjectsOfType<GameObject>()) {
                if(go.activeInHierarchy && go.name.StartsWith("Cursor (", System.StringComparison.Ordinal)) {
                    text.Append("\nPreview: ").Append(go.name).Append(" at ").Append(V(go.transform.position)).Append(" turned ").Append(V(go.transform.eulerAngles));
                }
            }
            // Inactive objects are skipped. Each active one gets a single line with its ids, its
            // transform, its outline colour when an enabled outline sits in its children, and its
            // variables.
            foreach(LevelEditorObject obj in Object.FindObjectsOfType<LevelEditorObject>()) {
                if(!obj.gameObject.activeInHierarchy) continue;
                Transform t = obj.transform;
                text.Append("\nObject ").Append(obj.InstanceID).Append(' ').Append(obj.ID).Append(" at ").Append(V(t.position))
                    .Append(" turned ").Append(V(t.eulerAngles)).Append(" scale ").Append(V(t.localScale));
                var outline = obj.GetComponentInChildren<cakeslice.Outline>();
                if(outline != null && outline.enabled) text.Append(" outlined ").Append(outline.color);
                var vars = obj.GetComponent<ObjectVariables>();
                if(vars != null) text.Append(Variables(vars));
            }
            foreach(LevelEditorHandles handles in new[] { editor.Handle1, editor.Handle2 }) {
                if(handles != null && handles.gameObject.activeInHierarchy) text.Append("\n").Append(handles.name).Append(" at ").Append(V(handles.transform.position));
            }
            return text.ToString();
        }

        /// <summary>
        /// Lists fields as "; name value" in a fixed order by kind, with strings quoted; returns an
        /// empty string when there are no fields.
        /// </summary>
        private static string Variables(ObjectVariables vars) {
            var text = new StringBuilder();
            foreach(var f in vars.FloatFields) text.Append("; ").Append(f.Name).Append(' ').Append(F(f.Value));
            foreach(var f in vars.Vector3Fields) text.Append("; ").Append(f.Name).Append(' ').Append(V(f.Value));
            foreach(var f in vars.ColorFields) text.Append("; ").Append(f.Name).Append(' ').Append(f.Value);
            foreach(var f in vars.ObjectFields) text.Append("; ").Append(f.Name).Append(' ').Append(f.Value);
            foreach(var f in vars.ToggleFields) text.Append("; ").Append(f.Name).Append(' ').Append(f.Value);
            foreach(var f in vars.StringFields) text.Append("; ").Append(f.Name).Append(" \"").Append(f.Value).Append('"');
            return text.ToString();
        }

        /// <summary>
        /// Rounds to two places and drops trailing zeros, so 1.5 gives "1.5" and 2 gives "2".
        /// Adding 0f turns the negative zero that rounding -0.004 yields into zero, so it prints
        /// "0" and not "-0".
        /// </summary>
        private static string F(float value) {
            return ((float)System.Math.Round(value, 2) + 0f).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string V(UnityEngine.Vector3 v) {
            return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
        }
    }
}
