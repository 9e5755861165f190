using System;
using Evtenix.QuibleSphere.LevelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Editor {

    public class DialogWindowTests : IDisposable {

        public void Dispose() {
            EngineLoop.Quit();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void Answer_ClosesTheDialogAndCallsItsCallbackOnce() {
            var root = new GameObject("Dialog");
            var dialog = root.AddComponent<DialogWindow>();
            Button overlay = Child<Button>(new GameObject("Canvas"), "Overlay");
            overlay.gameObject.AddComponent<Image>();
            Button yes = Child<Button>(root, "Yes");
            Button no = Child<Button>(root, "No");
            Fields.Set(dialog, "m_Overlay", overlay);
            Fields.Set(dialog, "m_TitleText", Child<TextMeshProUGUI>(root, "Title"));
            Fields.Set(dialog, "m_MessageText", Child<TextMeshProUGUI>(root, "Message"));
            Fields.Set(dialog, "m_YesButton", yes);
            Fields.Set(dialog, "m_YesText", Child<TextMeshProUGUI>(yes.gameObject, "Label"));
            Fields.Set(dialog, "m_NoButton", no);
            Fields.Set(dialog, "m_NoText", Child<TextMeshProUGUI>(no.gameObject, "Label"));
            dialog.Init();

            int yesCalls = 0, noCalls = 0, closes = 0;
            dialog.OnWindowClose += () => closes++;
            dialog.ShowDialog("New level", "Sure?", "Yes", "No", () => yesCalls++, () => noCalls++);
            EngineLoop.RunFrame(1 / 60f);

            yes.onClick.Invoke();
            yes.onClick.Invoke();
            no.onClick.Invoke();

            Assert.Equal(1, yesCalls);
            Assert.Equal(0, noCalls);
            Assert.Equal(1, closes);
            Assert.False(root.activeSelf);
            Assert.False(overlay.gameObject.activeSelf);
        }
    }
}
