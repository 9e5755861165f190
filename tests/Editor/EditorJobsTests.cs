/*
 * Drives the level editor end to end through the Host program's text commands. Each test opens the
 * editor from the main menu, feeds pointer moves, buttons, keys, typed fields and frame counts
 * through Run, then checks the text Program.Show prints. Screen points are chosen against the
 * starting camera described in EditorTestBase, so (960, 540) lands on the origin and (1200, 540)
 * on (2.5, 0, 0). Files are written under the test's own Folder, which GameTestBase makes HOME and
 * deletes when the test ends.
 */
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Tests.Editor {

    /// <summary>
    /// The level editor's jobs, each from "Create Levels" in the main menu with typed mouse, keys
    /// and clicks, read back from what the screen shows and the files written.
    /// </summary>
    public class EditorJobsTests : EditorTestBase {

        /// <summary>
        /// GameTestBase points HOME at Folder, so "My Levels", "My Exports" and "Custom Levels" all
        /// sit in this temporary tree.
        /// </summary>
        private string Levels { get { return Path.Combine(Folder, "Documents", "My Games", "Quible Sphere"); } }

        [Fact]
        public void Start_ModesFromToolbarAndHotkeys_GridSizeClampedAndKeptBetweenRuns() {
            OpenEditor();
            string start = Program.Show();
            Assert.Contains("Scene: LevelEditor", start);
            Assert.Contains("Editor: mode BuildMode; move snap 0.5", start);
            Assert.Contains("input GridSizeField: \"0.5\"", start);

            Run("click EditTab");
            Assert.Contains("mode EditMode", Program.Show());
            Run("key Alpha3");
            Assert.Contains("mode BridgeMode", Program.Show());
            Run("key Alpha1");
            Assert.Contains("mode BuildMode", Program.Show());

            // The field sets the move snap. 15 shows as 10, so larger values are capped there, and
            // 0 turns snapping off. 2 is left as the value for the reopening below.
            Run("type GridSizeField 15");
            Assert.Contains("move snap 10", Program.Show());
            Run("type GridSizeField 0");
            Assert.Contains("move snap off", Program.Show());
            Run("type GridSizeField 2");

            // Quitting and starting again keeps the same Folder and HOME, so reading 2 in the
            // reopened editor shows the grid size is stored and read back between runs.
            EngineLoop.Quit();
            OpenEditor();
            Assert.Contains("input GridSizeField: \"2\"", Program.Show());
            Assert.Contains("move snap 2", Program.Show());
        }

        [Fact]
        public void Build_PreviewFollowsAndTurns_ClickPlaces_MiddleClickRemoves() {
            OpenEditor();
            string items = Program.Show();
            Assert.Contains("text ItemName: Spawnpoint Block", items);
            Assert.DoesNotContain("text ItemName: Blank Block", items);

            // The chosen item becomes the cursor preview and follows the pointer to the grid point
            // under (1200, 540). E then turns it a quarter turn about y.
            Run("click Spawnpoint Block", "mouse 1200 540", "frames 3");
            Assert.Contains("Preview: Cursor (Spawnpoint Block) at (2.5, 0, 0) turned (0, 0, 0)", Program.Show());
            Run("key E", "frames 2");
            Assert.Contains("Preview: Cursor (Spawnpoint Block) at (2.5, 0, 0) turned (0, 90, 0)", Program.Show());

            ClickAt(1200, 540);
            Assert.Contains("Object 1 spawnpoint at (2.5, 0, 0) turned (0, 90, 0)", Program.Show());
            // Button 2 is the middle button. The check on LevelManager's list shows the object is
            // gone from the level's data, not only from the screen.
            ClickAt(1200, 540, 2);
            Assert.DoesNotContain("Object 1", Program.Show());
            Assert.Empty(Evtenix.QuibleSphere.LevelManager.Instance.Objects);
        }

        [Fact]
        public void Edit_SelectDragInspectDuplicateFocusDelete() {
            OpenEditor();
            Place("Jump Block", 960, 540);
            // Alpha2 is edit mode, where clicking the block selects it. The selection shows as the
            // outline, the Jumps Amount inspector and a move handle at its position.
            Run("key Alpha2");
            ClickAt(960, 540);
            string selected = Program.Show();
            Assert.Contains("Object 1 jump at (0, 0, 0) turned (0, 0, 0) scale (1, 1, 1) outlined 0; Jumps Amount 1", selected);
            Assert.Contains("text Label: Jumps Amount", selected);
            Assert.Contains("Handle 1 at (0, 0, 0)", selected);

            // The x handle is picked at 0.75 units and dragged 1.3 units on: 1.5 on the 0.5 grid.
            Run("mouse 1030 540", "frames 1", "mousebutton 0 down", "frames 1", "mouse 1152 540", "frames 2", "mousebutton 0 up", "frames 2");
            Assert.Contains("Object 1 jump at (1.5, 0, 0)", Program.Show());
            Assert.Contains("input XField: \"1.5\"", Program.Show());

            // Typing works the other way: XField moves the object to x 3, and FloatField sets its
            // Jumps Amount variable.
            Run("type XField 3", "type FloatField 4");
            Assert.Contains("Object 1 jump at (3, 0, 0) turned (0, 0, 0) scale (1, 1, 1) outlined 0; Jumps Amount 4", Program.Show());

            // Command+D copies the selection into Object 2 with every value. Delete below removes
            // Object 2, not Object 1, so the copy is what is selected after duplicating.
            Run("hold LeftCommand", "key D", "release LeftCommand");
            Assert.Contains("Object 2 jump at (3, 0, 0) turned (0, 0, 0) scale (1, 1, 1) outlined 0; Jumps Amount 4", Program.Show());
            Run("key F", "frames 30");
            Assert.Contains("pivot (3, 0, 0)", Program.Show());
            Run("key Delete", "frames 2");
            Assert.DoesNotContain("Object 2", Program.Show());
            Assert.Contains("Object 1 jump at (3, 0, 0)", Program.Show());
        }

        [Fact]
        public void Edit_ClickOnSceneryThatIsNoObject_DropsTheSelection() {
            OpenEditor();
            Place("Jump Block", 960, 540);
            AddScenery();
            Run("key Alpha2");
            ClickAt(960, 540);
            Assert.Contains("Handle 1 at (0, 0, 0)", Program.Show());
            ClickAt(720, 540);
            string dropped = Program.Show();
            // The object is now printed without "outlined" and no handle remains. Hitting a
            // collider that belongs to no level object clears the selection.
            Assert.Contains("Object 1 jump at (0, 0, 0) turned (0, 0, 0) scale (1, 1, 1); Jumps Amount 1", dropped);
            Assert.DoesNotContain("Handle 1", dropped);
        }

        [Fact]
        public void Bridge_TwoClicksOnTwoObjects_SpanABridgeAboveThem() {
            OpenEditor();
            Place("Ground Block", 960, 540);
            Place("Ground Block", 1200, 540);
            Run("key Alpha3");
            ClickAt(960, 540);
            // The first click in bridge mode marks the start object with outline colour 2.
            Assert.Contains("Object 1 block at (0, 0, 0) turned (0, 0, 0) scale (1, 1, 1) outlined 2", Program.Show());
            ClickAt(1200, 540);
            // With blocks at x 0 and 2.5, the bridge sits halfway at x 1.25. It is stretched along
            // z to their distance of 2.5 and turned 90° about y so that z runs along world x. Both
            // end points are 3 above the blocks.
            Assert.Contains("bridge at (1.25, 2.99, 0) turned (0, 90, 0) scale (1, 1, 2.5); Point 1 (0, 3, 0); Point 2 (2.5, 3, 0)", Program.Show());
        }

        [Fact]
        public void Bridge_FromSceneryThatIsNoObject_SpansToTheObject() {
            OpenEditor();
            Place("Ground Block", 1200, 540);
            AddScenery();
            Run("key Alpha3");
            // The pointer rests on the block, then clicks the scenery as soon as it gets there.
            Run("mouse 1200 540", "frames 2", "mouse 720 540", "frames 1", "mousebutton 0 down", "frames 1", "mousebutton 0 up", "frames 2");
            ClickAt(1200, 540);
            // The scenery at (-2.5, 0, 0) counts as an end although it is no level object.
            Assert.Contains("Point 1 (-2.5, 3, 0); Point 2 (2.5, 3, 0)", Program.Show());
        }

        [Fact]
        public void Camera_FliesLooksOrbitsAndDollies() {
            OpenEditor();
            // Flying: 15 units a second forward for half a second, then the pointer turns it 50°.
            Run("mouse 960 540", "frames 2", "mousebutton 1 down", "frames 1", "hold W", "frames 30", "release W", "mouse 1060 540", "frames 1", "mousebutton 1 up", "frames 2");
            Assert.Contains("camera (0, 1.61, -1.92) looking (40, 50, 0), pivot (5.87, -4.82, 3.01)", Program.Show());
            // Orbiting the pivot: 70° more, 10 units from it.
            Run("hold LeftAlt", "mousebutton 0 down", "frames 1", "mouse 1160 540", "frames 1", "mousebutton 0 up", "release LeftAlt", "frames 2");
            Assert.Contains("camera (-0.77, 1.61, 6.84) looking (40, 120, 0), pivot (5.87, -4.82, 3.01)", Program.Show());
            // Dollying: a drag of 100 pixels up comes 0.93 units nearer.
            Run("hold LeftAlt", "mousebutton 1 down", "frames 1", "mouse 1160 640", "frames 1", "mousebutton 1 up", "release LeftAlt", "frames 2");
            Assert.Contains("camera (-0.15, 1.01, 6.48) looking (40, 120, 0)", Program.Show());
        }

        [Fact]
        public void NewSaveLoad_KeepObjectsVariablesAndProperties_ShortcutsSaveAndOpen_HelpShows() {
            OpenEditor();
            Place("Jump Block", 960, 540);
            Run("key Alpha2");
            ClickAt(960, 540);
            // FloatField sets the block's variable. The properties panel holds the level's time,
            // gravity and starting jumps.
            Run("type FloatField 3", "click PropertiesButton", "type LevelTimeField 90", "type GravityField -5", "type StartJumpsField 2", "click CloseButton");
            Run("click SaveLevelButton", "type NameField My Level", "click SaveButton");
            string file = Path.Combine(Levels, "My Levels", "My Level.json");
            string saved = File.ReadAllText(file);
            // The saved JSON uses short keys. Time and gravity are written as floats, starting
            // jumps as an integer, and each variable as a name and value pair.
            Assert.Contains("\"lt\":90.0,\"g\":-5.0,\"sj\":2", saved);
            Assert.Contains("\"id\":\"jump\"", saved);
            Assert.Contains("{\"n\":\"Jumps Amount\",\"v\":3.0}", saved);

            Run("click NewLevelButton", "click YesButton", "frames 2");
            Assert.DoesNotContain("Object ", Program.Show());
            Run("hold LeftCommand", "key O", "release LeftCommand", "click My Level", "frames 2", "click PropertiesButton");
            string loaded = Program.Show();
            Assert.Contains("jump at (0, 0, 0) turned (0, 0, 0) scale (1, 1, 1); Jumps Amount 3", loaded);
            Assert.Contains("input LevelTimeField: \"90\"", loaded);
            Assert.Contains("input GravityField: \"-5\"", loaded);
            Assert.Contains("input StartJumpsField: \"2\"", loaded);

            Run("click CloseButton", "key Alpha1");
            Place("Ground Block", 1200, 540);
            // Command+S writes to the loaded level's file without asking for a name: the added
            // block turns up in My Level.json.
            Run("hold LeftCommand", "key S", "release LeftCommand");
            Assert.Contains("\"id\":\"block\"", File.ReadAllText(file));

            Run("click HelpButton");
            Assert.Contains("text HelpText: 1 2 3: build, edit, bridge mode", Program.Show());
        }

        [Fact]
        public void TestPlay_StartsFromTheSpawnPointWithTheHud_StopsBackIntoTheEditor() {
            OpenEditor();
            Run("click PlayLevelButton", "frames 2");
            string refused = Program.Show();
            // Test play is refused while the level has no spawn block. YesButton then closes the
            // message.
            Assert.Contains("text MessageText: There's no spawn block in the level. You must have one in order to play!", refused);
            Assert.DoesNotContain("playing", refused);
            Run("click YesButton");

            Place("Spawnpoint Block", 960, 540);
            // On its way to Play the pointer passes over the editor's UI, which takes the preview
            // (a spawn block too) away; the host's click does not rest on the way.
            Run("click Spawnpoint Block", "frames 1", "click PlayLevelButton", "frames 60");
            string playing = Program.Show();
            // After 60 frames the editor reports playing, the HUD timer shows, the player is 3.5
            // above the spawn at the origin, and the save button is hidden.
            Assert.Contains("Editor: mode BuildMode, playing", playing);
            Assert.Contains("text TimerFull:", playing);
            Assert.Contains("Player: (0.00, 3.50, 0.00)", playing);
            Assert.DoesNotContain("button SaveLevelButton", playing);

            Run("key Escape", "frames 2");
            string stopped = Program.Show();
            Assert.Contains("Editor: mode BuildMode; move snap", stopped);
            Assert.DoesNotContain("Player:", stopped);
            Assert.DoesNotContain("text TimerFull:", stopped);
            Assert.Contains("button SaveLevelButton", stopped);
        }

        [Fact]
        public void Export_AfterAFinishedValidation_WritesTheLevelThatPlaysFromCustomLevels() {
            OpenEditor();
            Place("Spawnpoint Block", 960, 540);
            // The finish sits on top of the spawn pillar, round the ball.
            Place("Finish Block", 960, 800);
            // Publishing starts with a validation play of 120 frames that must reach the finish.
            // Escape ends that play, and the panel then reports the level as finished.
            Run("click PublishLevelButton", "click ValidateButton", "frames 120", "key Escape", "frames 2");
            Assert.Contains("text ValidationText: Level finished: Yes", Program.Show());
            Run("type NameField Stack Test", "type DescriptionField A finish on the spawn", "type AuthorField Tester", "click PublishButton");
            string export = Path.Combine(Levels, "My Exports", "Stack Test.qsl");
            Assert.True(File.Exists(export));

            // The export is copied into Custom Levels, and the main menu's list must show its
            // description and open it in the Game scene.
            File.Copy(export, Path.Combine(Levels, "Custom Levels", "Stack Test.qsl"));
            Run("click MainMenuButton", "click YesButton", "frames 60", "click PlayButton", "frames 60");
            Run("click CustomLevelsButton", "frames 60");
            Assert.Contains("text ItemDescription: A finish on the spawn", Program.Show());
            Run("click Stack Test", "frames 300");
            string played = Program.Show();
            Assert.Contains("Scene: Game", played);
            Assert.Contains("Player: (0.00, ", played);
        }

        [Fact]
        public void MainMenu_LeavesTheEditor() {
            OpenEditor();
            Run("click MainMenuButton");
            Assert.Contains("text TitleText: Main menu", Program.Show());
            Run("click YesButton", "frames 60");
            Assert.Contains("Scene: MainMenu", Program.Show());
        }
    }
}
