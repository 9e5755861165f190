using Host;
using Tests.Game;
using UnityEngine;

namespace Tests.Editor {

    /// <summary>
    /// Opens the level editor from the main menu as a player does ("Create Levels"). Its camera
    /// starts 10 units from the origin, looking down at 40°: the screen's centre (960, 540) is the
    /// point (0, 0, 0) of the grid, (1200, 540) is (2.5, 0, 0) on the grid's 0.5 steps.
    /// </summary>
    public abstract class EditorTestBase : GameTestBase {

        protected EditorTestBase() {
            foreach(KeyCode key in new[] { KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Mouse2, KeyCode.LeftAlt, KeyCode.LeftCommand, KeyCode.W }) Input.SetKey(key, false);
            Input.SetMousePosition(Vector3.zero);
        }

        protected static void OpenEditor() {
            Program.Start("Loading");
            Run("wait 0.5", "frames 30", "click CreateLevelsButton", "frames 120");
        }

        /// <summary>A press and release of a mouse button at a point of the screen.</summary>
        protected static void ClickAt(float x, float y, int button = 0) {
            Run("mouse " + x + " " + y, "frames 2", "mousebutton " + button + " down", "frames 1", "mousebutton " + button + " up", "frames 2");
        }

        /// <summary>A solid box of the scene that is no level object, at (-2.5, 0, 0): screen point (720, 540).</summary>
        protected static void AddScenery() {
            new GameObject("Scenery").AddComponent<BoxCollider>().transform.position = new Vector3(-2.5f, 0f, 0f);
        }

        /// <summary>Picks an object in the build mode's item box and places it at a point of the screen.</summary>
        protected static void Place(string item, float x, float y) {
            Run("click " + item);
            ClickAt(x, y);
        }
    }
}
