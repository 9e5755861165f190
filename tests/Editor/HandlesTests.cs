using System;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Input = UnityEngine.Input;

namespace Tests.Editor {

    public class HandlesTests : IDisposable {

        public void Dispose() {
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.Quit();
        }

        [Fact]
        public void DragAlongAnAxis_MovesTheTargetInSnapSteps() {
            // The editor and its camera stay inactive: only their settings and view are used.
            var editor = new GameObject("Level Editor");
            editor.SetActive(false);
            Fields.Set(typeof(LevelEditor), "instance", editor.AddComponent<LevelEditor>());
            var view = new GameObject("Camera");
            view.SetActive(false);
            view.transform.position = new Vector3(0, 0, -10);
            Fields.Set(typeof(LevelEditorCamera), "instance", view.AddComponent<LevelEditorCamera>());
            Camera camera = view.GetComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var target = new GameObject("Block");
            var handles = new GameObject("Handles").AddComponent<LevelEditorHandles>();
            handles.Targets = new[] { target.transform };
            int drags = 0;
            handles.OnDrag += () => drags++;

            // The x axis reaches 1.5 units at 10 units from the camera; it is picked at 0.75 and
            // dragged 1.3 units on, which the default 1-unit step makes 1.
            Input.SetMousePosition(camera.WorldToScreenPoint(new Vector3(0.75f, 0, 0)));
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.RunFrame(1 / 60f);
            Input.SetMousePosition(camera.WorldToScreenPoint(new Vector3(2.05f, 0, 0)));
            EngineLoop.RunFrame(1 / 60f);

            Assert.True(handles.IsDragging);
            Assert.Equal(1, drags);
            Assert.Equal(1f, target.transform.position.x, 4);
            Assert.Equal(0f, target.transform.position.y, 4);
            Assert.Equal(0f, target.transform.position.z, 4);
        }
    }
}
