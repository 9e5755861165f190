extern alias OSX;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Host.Game;
using Rewired;
using Rewired.Data.Mapping;
using Xunit;
using static Tests.OSX.SimulatedHid;

namespace Tests.OSX {

    /// <summary>
    /// How the macOS plug-in names a joystick's hardware and keeps its ids across reconnects.
    /// </summary>
    public class JoystickIdentityTests {

        private static readonly Type Controller = typeof(OSX::JoystickInputManager).GetNestedType("JoystickController", BindingFlags.NonPublic);

        private readonly OSX::JoystickInputManager manager;
        private int nextId = 10;

        public JoystickIdentityTests() {
            // The manager's own start needs IOKit; its id bookkeeping does not.
            manager = (OSX::JoystickInputManager)RuntimeHelpers.GetUninitializedObject(typeof(OSX::JoystickInputManager));
            Wiring.Set(manager, "registry", Activator.CreateInstance(typeof(OSX::JoystickInputManager).GetNestedType("JoystickRegistry", BindingFlags.NonPublic), true));
            Wiring.Set(manager, "getNewJoystickId", new Func<int>(() => nextId++));
        }

        private static object Connect(string serial, long productId = 2) {
            Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> map = info =>
                new HardwareJoystickMap_InputManager { controllerName = "Pad", map = new HardwareJoystickMap.Platform_OSX_Base() };
            return Activator.CreateInstance(Controller, OSX::XboxHidJoystick.TryCreate(Gamepad(serial, productId)), 0, map, new Action(() => { }));
        }

        private static IList List(params object[] joysticks) {
            var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(Controller));
            foreach(object joystick in joysticks) list.Add(joystick);
            return list;
        }

        private IList Assign(IList previous, params object[] current) {
            IList list = List(current);
            Call(manager, "AssignJoystickIds", previous.Count, list.Count, previous, list);
            return list;
        }

        private static int Id(object joystick, string name) {
            return (int)Controller.GetProperty(name).GetValue(joystick);
        }

        [Fact]
        public void ButtonsOnlyDevice_ItsButtonsReachTheJoystickAndTheTool() {
            // A gamepad collection with two buttons and no axis or hat: a device without sticks.
            OSX::XboxHidJoystick device = OSX::XboxHidJoystick.TryCreate(Device("Buttons", 0x1209, 3, "E", Element(1, 5, 1, 0, 0, false, Element(9, 1, 20), Element(9, 2, 21))));
            Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> map = info =>
                new HardwareJoystickMap_InputManager { controllerName = "Buttons", map = new HardwareJoystickMap.Platform_OSX_Base() };
            object joystick = Activator.CreateInstance(Controller, device, 0, map, new Action(() => { }));
            MethodInfo setStickValue = Controller.GetMethod("SetStickValue");
            // Kind 4, a button, as the device reports it: stick 0, button 1, pressed.
            setStickValue.Invoke(joystick, new object[] { Enum.ToObject(setStickValue.GetParameters()[0].ParameterType, 4), 0, 1, 1, 0.0 });
            object button = ((Array)Controller.GetField("HardwareButtons").GetValue(joystick)).GetValue(1);
            Assert.Equal(1f, button.GetType().GetProperty("Value").GetValue(button));

            Type entryType = typeof(OSX::OsxJoystickIdentifierTool).GetNestedType("JoystickEntry", BindingFlags.NonPublic);
            object entry = Activator.CreateInstance(entryType, device);
            MethodInfo setStickAxis = entryType.GetMethod("SetStickAxis");
            setStickAxis.Invoke(entry, new object[] { Enum.ToObject(setStickAxis.GetParameters()[0].ParameterType, 4), 0, 1, 1 });
            object toolButton = ((Array)entryType.GetField("Axes").GetValue(entry)).GetValue(1);
            Assert.True((bool)toolButton.GetType().GetField("IsPressed").GetValue(toolButton));
        }

        [Fact]
        public void Ids_AreNewForNewDevicesAndRestoredOnReconnect() {
            IList first = Assign(List(), Connect("A"), Connect("B"));
            Assert.Equal(new[] { 0, 1 }, new[] { Id(first[0], "inputManagerId"), Id(first[1], "inputManagerId") });
            Assert.Equal(new[] { 10, 11 }, new[] { Id(first[0], "rewiredId"), Id(first[1], "rewiredId") });

            // B comes back alone: the registry gives it its ids again.
            IList again = Assign(List(), Connect("B"));
            Assert.Equal(new[] { 1, 11 }, new[] { Id(again[0], "inputManagerId"), Id(again[0], "rewiredId") });

            // Another model gets a new id and the lowest free input manager id; the list is
            // ordered by input manager id.
            IList withNew = Assign(again, Connect("B"), Connect("C", 3));
            Assert.Equal(new[] { 0, 1 }, new[] { Id(withNew[0], "inputManagerId"), Id(withNew[1], "inputManagerId") });
            Assert.Equal(new[] { 12, 11 }, new[] { Id(withNew[0], "rewiredId"), Id(withNew[1], "rewiredId") });

            // With A gone, the same model under another serial number takes A's ids.
            IList sameModel = Assign(List(), Connect("D"));
            Assert.Equal(new[] { 0, 10 }, new[] { Id(sameModel[0], "inputManagerId"), Id(sameModel[0], "rewiredId") });
        }

        [Fact]
        public void Ids_AreRestoredForADeviceBehindANewOne() {
            Assign(List(), Connect("A"), Connect("B"));
            // A new model comes first in hardware order; B behind it still gets its ids again.
            IList again = Assign(List(), Connect("C", 3), Connect("B"));
            Assert.Equal(new[] { 1, 11 }, new[] { Id(again[1], "inputManagerId"), Id(again[1], "rewiredId") });
        }

        [Fact]
        public void Devices_OfTwoKindsSortTheSameInEitherOrder() {
            // A "GamePad-" and a "StreamingGamePad-" Steam pad on one location and logical index.
            OSX::HidDevice pad = Gamepad("A"), streaming = Gamepad("B");
            Wiring.Set(pad, "_controllerKind", OSX::HatPart.GamePad);
            Wiring.Set(streaming, "_controllerKind", OSX::HatPart.StreamingGamePad);
            var forward = new List<OSX::HidDevice> { pad, streaming };
            var backward = new List<OSX::HidDevice> { streaming, pad };
            forward.Sort(OSX::HidDevice.Compare);
            backward.Sort(OSX::HidDevice.Compare);
            Assert.Equal(forward, backward);
        }
    }
}
