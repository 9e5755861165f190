using System;
using System.Collections.Generic;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.LevelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Editor {

    public class ItemBoxTests : IDisposable {

        public void Dispose() {
            EngineLoop.Quit();
        }

        [Fact]
        public void Items_SkipHiddenObjectsAndHandBackTheListIndex() {
            var box = new GameObject("Item Box").AddComponent<LevelEditorItemBox>();
            var template = new GameObject("Item");
            template.SetActive(false);
            template.transform.SetParent(box.transform, false);
            template.AddComponent<Button>();
            var item = template.AddComponent<LevelEditorItemButton>();
            Fields.Set(item, "m_ItemName", template.AddComponent<TextMeshProUGUI>());
            Fields.Set(item, "m_ItemIcon", new GameObject("Icon").AddComponent<RawImage>());
            Fields.Set(box, "m_ItemTemplate", item);
            Fields.Set(box, "m_PreviewCamera", new GameObject("Preview").AddComponent<Camera>());

            var list = ScriptableObject.CreateInstance<ObjectList>();
            list.Objects = new[] {
                Fields.New<ObjectData>("m_ObjectName", "Block", "m_Prefab", new GameObject("Block")),
                Fields.New<ObjectData>("m_ObjectName", "Bridge", "m_Hidden", true, "m_Prefab", new GameObject("Bridge")),
                Fields.New<ObjectData>("m_ObjectName", "Finish", "m_Prefab", new GameObject("Finish")),
            };
            var clicked = new List<int>();
            box.Init(list, clicked.Add);

            var names = new List<string>();
            foreach(LevelEditorItemButton button in box.GetComponentsInChildren<LevelEditorItemButton>()) {
                names.Add(button.GetComponent<TextMeshProUGUI>().text);
                button.GetComponent<Button>().onClick.Invoke();
            }

            Assert.Equal(new[] { "Block", "Finish" }, names);
            Assert.Equal(new[] { 0, 2 }, clicked);
        }
    }
}
