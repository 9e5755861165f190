using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host {

    /// <summary>
    /// The program's start: does the engine's part and no more. It registers the game's scenes,
    /// opens the first one, runs the frame loop, and carries out typed commands, one per line,
    /// from standard input or from the file given as an argument.
    /// </summary>
    public static class Program {

        /// <summary>
        /// Fixed step of every frame; real-time pacing sleeps its whole milliseconds, which is 16.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Created by the identify command and kept so that Show can print the tool's text.
        /// </summary>
        private static GameObject _identifier;

        /// <summary>
        /// Any value after --platform other than osx selects Linux. Any other argument is taken as
        /// the script path, with the last one winning; without one, commands come from standard
        /// input.
        /// </summary>
        public static int Main(string[] args) {
            string script = null, firstScene = Game.Scenes.Loading;
            for(int i = 0; i < args.Length; i++) {
                if(args[i] == "--platform" && i + 1 < args.Length) {
                    string platform = args[++i].ToLowerInvariant();
                    Application.platform = platform == "osx" ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
                } else if(args[i] == "--scene" && i + 1 < args.Length) {
                    firstScene = args[++i];
                } else {
                    script = args[i];
                }
            }

            Start(firstScene);

            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            // Blank lines and lines starting with # are skipped, so Execute never gets an empty
            // line.
            while(!Application.quitRequested && (line = input.ReadLine()) != null) {
                line = line.Trim();
                if(line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if(line == "quit") break;
                // Format, index and argument errors are echoed as "? line (message)" and the
                // script goes on. These cover missing words, bad numbers, unknown key names and
                // pad usage errors.
                try {
                    string reply = Execute(line);
                    if(reply != null) Console.WriteLine(reply);
                } catch(Exception e) when(e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
                    Console.WriteLine("? " + line + " (" + e.Message + ")");
                }
            }
            EngineLoop.Quit();
            return 0;
        }

        /// <summary>
        /// Points the plug-ins at the device stand-ins, registers the scenes and opens the first
        /// one at the end of the first frame.
        /// </summary>
        public static void Start(string firstScene) {
            // The game keeps its levels in the user's documents folder, which .NET names only
            // when it exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            LinuxJoystickStandIn.Install();
            OsxGamepadStandIn.Install();
            Game.Scenes.Register();
            SceneManager.LoadScene(firstScene);
            RunFrames(1, false);
        }

        /// <summary>
        /// Carries out one command; returns what it prints, or null.
        /// </summary>
        public static string Execute(string line) {
            // Splits on any whitespace with empty entries removed; a missing argument word throws
            // IndexOutOfRangeException, which Main reports.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch(words[0]) {
                case "frames":
                    RunFrames(int.Parse(words[1]), false);
                    return null;
                case "wait":
                    // Seconds become frames rounded up, so any positive wait shorter than a frame
                    // still runs one; these frames are paced in real time.
                    RunFrames((int)Math.Ceiling(ParseFloat(words[1]) / FrameTime), true);
                    return null;
                // A tap holds the key down for one frame and up for the next, so the game sees
                // both the press and the release.
                case "key":
                    Input.SetKey(ParseKey(words[1]), true);
                    RunFrames(1, false);
                    Input.SetKey(ParseKey(words[1]), false);
                    RunFrames(1, false);
                    return null;
                case "hold":
                    Input.SetKey(ParseKey(words[1]), true);
                    return null;
                case "release":
                    Input.SetKey(ParseKey(words[1]), false);
                    return null;
                case "mouse":
                    Input.SetMousePosition(new Vector3(ParseFloat(words[1]), ParseFloat(words[2]), 0f));
                    UIHost.PointerLeave();
                    return null;
                case "mousebutton":
                    // Adds N to Mouse0, so 0 is Mouse0 and 1 is Mouse1. Any word other than down
                    // releases the button.
                    Input.SetKey(KeyCode.Mouse0 + int.Parse(words[1]), words[2] == "down");
                    return null;
                case "click":
                    // The name is the rest of the line, spaces included; a frame runs only when
                    // the button was found.
                    string name = line.Substring(words[0].Length).Trim();
                    return UIHost.Click(name) ? Frame() : "? no button " + name;
                case "type":
                    return UIHost.Type(words[1], line.Substring(line.IndexOf(words[1], StringComparison.Ordinal) + words[1].Length).Trim()) ? Frame() : "? no input field " + words[1];
                case "pick":
                    // The name is everything between the command and the last word, which is the
                    // option index, so "pick Quality Level 2" picks option 2 of "Quality Level".
                    string dropdown = line.Substring(words[0].Length, line.LastIndexOf(' ') - words[0].Length).Trim();
                    return UIHost.Pick(dropdown, int.Parse(words[words.Length - 1])) ? Frame() : "? no dropdown " + dropdown;
                case "pad":
                    return Pad(words);
                case "vibrate":
                    return Vibrate(words);
                case "identify":
                    // Repeating the command reuses the object and adds the component only if it is
                    // missing.
                    if(_identifier == null) _identifier = new GameObject("Element Identifier");
                    if(_identifier.GetComponent<Rewired.Dev.ElementIdentifier>() == null) _identifier.AddComponent<Rewired.Dev.ElementIdentifier>();
                    return null;
                case "show":
                    return Show();
                default:
                    return "? unknown command: " + line;
            }
        }

        private static string Frame() {
            RunFrames(1, false);
            return null;
        }

        private static KeyCode ParseKey(string name) {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        /// <summary>
        /// Runs frames; paced in real time when asked, so that threads polling for devices see the
        /// time pass as well.
        /// </summary>
        public static void RunFrames(int count, bool realTime) {
            // Stops early once quitting is requested. On macOS the simulated HID run loop is
            // pumped before each frame, so device callbacks reach that frame.
            for(int i = 0; i < count && !Application.quitRequested; i++) {
                if(Application.platform == RuntimePlatform.OSXPlayer) OsxGamepadStandIn.Pump();
                EngineLoop.RunFrame(FrameTime);
                if(realTime) Thread.Sleep((int)(FrameTime * 1000));
            }
        }

        private static string Pad(string[] words) {
            if(Application.platform == RuntimePlatform.OSXPlayer) return OsxPad(words);
            switch(words[1]) {
                case "plug": LinuxJoystickStandIn.Plug(); return null;
                case "unplug": LinuxJoystickStandIn.Unplug(); return null;
                case "axis": LinuxJoystickStandIn.Axis(int.Parse(words[2]), ParseFloat(words[3])); return null;
                case "button": LinuxJoystickStandIn.Button(int.Parse(words[2]), words[3] != "0"); return null;
                case "hat": LinuxJoystickStandIn.Hat(int.Parse(words[2])); return null;
                // This usage message reaches the script as a "? " reply through Main's handler.
                default: throw new ArgumentException("pad plug|unplug|axis I V|button I 0|1|hat V");
            }
        }

        /// <summary>
        /// The pad commands for the simulated macOS HID gamepad; pad plug takes an optional USB
        /// product id (hex).
        /// </summary>
        private static string OsxPad(string[] words) {
            switch(words[1]) {
                // The id is read as hex, so "pad plug 2" uses DriverProductId, and with no id the
                // generic gamepad is plugged.
                case "plug": OsxGamepadStandIn.Plug(words.Length > 2 ? Convert.ToInt32(words[2], 16) : OsxGamepadStandIn.GenericProductId); return null;
                case "unplug": OsxGamepadStandIn.Unplug(); return null;
                case "axis": OsxGamepadStandIn.Axis(int.Parse(words[2]), ParseFloat(words[3])); return null;
                case "button": OsxGamepadStandIn.Button(int.Parse(words[2]), words[3] != "0"); return null;
                case "hat": OsxGamepadStandIn.Hat(int.Parse(words[2])); return null;
                default: throw new ArgumentException("pad plug [PID]|unplug|axis I V|button I 0|1|hat V");
            }
        }

        /// <summary>
        /// vibrate MOTOR LEVEL on the first joystick, or vibrate stop.
        /// </summary>
        private static string Vibrate(string[] words) {
            // Only the first joystick is driven: "vibrate 0 0.5" sets motor 0 to level 0.5.
            if(Rewired.ReInput.controllers.joystickCount == 0) return "no joystick";
            Rewired.Joystick joystick = Rewired.ReInput.controllers.Joysticks[0];
            if(words[1] == "stop") joystick.StopVibration();
            else joystick.SetVibration(int.Parse(words[1]), ParseFloat(words[2]));
            return null;
        }

        private static float ParseFloat(string text) {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string Show() {
            var text = new StringBuilder();
            text.AppendLine("Scene: " + SceneManager.GetActiveScene().name);
            text.AppendLine(UIHost.Describe().TrimEnd());
            string play = Game.Status.Describe();
            if(play != null) text.AppendLine(play);
            text.AppendLine(Game.Status.DescribeEngine());
            // Each joystick line lists every axis to two decimals, only the indices of pressed
            // buttons, and each hat's direction.
            var joysticks = Rewired.ReInput.controllers.Joysticks;
            text.AppendLine("Joysticks: " + joysticks.Count);
            foreach(Rewired.Joystick joystick in joysticks) {
                text.Append("  Joystick " + joystick.id + " \"" + joystick.name + "\": axes");
                for(int i = 0; i < joystick.axisCount; i++) text.Append(" " + joystick.GetAxis(i).ToString("0.00", CultureInfo.InvariantCulture));
                text.Append("; buttons");
                for(int i = 0; i < joystick.buttonCount; i++) {
                    if(joystick.GetButton(i)) text.Append(" " + i);
                }
                for(int i = 0; i < joystick.hatCount; i++) text.Append("; hat " + i + " " + joystick.GetHatDirection(i));
                text.AppendLine();
            }
            int strong, weak;
            // On macOS the left and right motor levels fill strong and weak.
            if(Application.platform == RuntimePlatform.OSXPlayer) {
                int inits, updates = OsxGamepadStandIn.Rumble(out strong, out weak, out inits);
                text.AppendLine("Pad: " + (OsxGamepadStandIn.IsPlugged ? "plugged" : "unplugged") + ", rumble " + strong + " " + weak + " (" + updates + " updates, " + inits + " initialisations), " + OsxGamepadStandIn.SleepCalls + " keep-awake calls");
            } else {
                int plays = LinuxJoystickStandIn.Rumble(out strong, out weak);
                text.AppendLine("Pad: " + (LinuxJoystickStandIn.IsPlugged ? "plugged" : "unplugged") + ", rumble " + strong + " " + weak + " (" + plays + " plays)");
            }
            if(_identifier != null) {
                var tool = _identifier.GetComponent<Rewired.Dev.ElementIdentifier>();
                if(tool != null) text.Append(tool.text.text);
            }
            // TrimEnd drops the final line break, so Main's WriteLine adds no empty line.
            return text.ToString().TrimEnd();
        }
    }
}
