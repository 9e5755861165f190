using System;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.LevelEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using FloatField = Evtenix.QuibleSphere.LevelEditor.FloatField;
using Vector3Field = Evtenix.QuibleSphere.LevelEditor.Vector3Field;

namespace Tests.Editor {

    public class InspectorTests : IDisposable {

        private readonly LevelEditorInspector m_Inspector;

        public void Dispose() {
            EngineLoop.Quit();
        }

        /// <summary>
        /// An inspector with its transform fields and field templates, all made inactive so they
        /// wake only once shown, as in a scene.
        /// </summary>
        public InspectorTests() {
            var root = new GameObject("Inspector");

            m_Inspector = root.AddComponent<LevelEditorInspector>();
            Fields.Set(m_Inspector, "m_PositionField", Vector3Widget(root));
            Fields.Set(m_Inspector, "m_RotationField", Vector3Widget(root));
            Fields.Set(m_Inspector, "m_ScaleField", Vector3Widget(root));
            FloatField floatField = Widget<FloatField>(root);
            Fields.Set(floatField, "m_FloatField", Input(floatField.gameObject, "Value"));
            Fields.Set(m_Inspector, "m_FloatTemplate", floatField);
            Fields.Set(m_Inspector, "m_Vector3Template", Vector3Widget(root));
            Fields.Set(m_Inspector, "m_ColorTemplate", Widget<ColorField>(root));
            Fields.Set(m_Inspector, "m_ObjectTemplate", Widget<ObjectField>(root));
            Fields.Set(m_Inspector, "m_ToggleTemplate", Widget<ToggleField>(root));
            Fields.Set(m_Inspector, "m_StringTemplate", Widget<StringField>(root));
            Fields.Set(m_Inspector, "m_ButtonTemplate", new GameObject("Button").AddComponent<Button>());
            m_Inspector.Initialize();
        }

        private static TMP_InputField Input(GameObject parent, string name) {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<TMP_InputField>();
        }

        private static T Widget<T>(GameObject parent) where T : InspectorField {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(parent.transform, false);
            Fields.Set(go.AddComponent<T>(), "m_Label", go.AddComponent<TextMeshProUGUI>());
            return go.GetComponent<T>();
        }

        private static Vector3Field Vector3Widget(GameObject parent) {
            Vector3Field field = Widget<Vector3Field>(parent);
            Fields.Set(field, "m_XField", Input(field.gameObject, "X"));
            Fields.Set(field, "m_YField", Input(field.gameObject, "Y"));
            Fields.Set(field, "m_ZField", Input(field.gameObject, "Z"));
            return field;
        }

        [Fact]
        public void PositionEdit_MovesTheTarget() {
            var target = new GameObject("Block");
            target.transform.position = new Vector3(1, 2, 3);
            m_Inspector.SetInspector(null, target);
            EngineLoop.RunFrame(1 / 60f);

            Vector3Field position = m_Inspector.GetComponentInChildren<Vector3Field>();
            Assert.Equal("Position", position.LabelText);
            position.GetComponentInChildren<TMP_InputField>().text = "4.5";

            Assert.Equal(new Vector3(4.5f, 2, 3), target.transform.position);
        }

        [Fact]
        public void FloatEdit_IsWrittenToItsVariable() {
            var target = new GameObject("Cannon");
            var variables = target.AddComponent<ObjectVariables>();
            variables.FloatFields = new[] { Fields.New<ObjectVariables.FloatField>("m_Name", "Range", "m_Value", 2f) };
            m_Inspector.SetInspector(variables, target);
            EngineLoop.RunFrame(1 / 60f);

            FloatField field = m_Inspector.GetComponentInChildren<FloatField>();
            Assert.Equal("Range", field.LabelText);
            field.GetComponentInChildren<TMP_InputField>().text = "7.5";

            Assert.Equal(7.5f, variables.GetFloat("Range"));
        }
    }
}
