/*
 * Initialize sets the shared instance, hides the field templates and hooks the three transform
 * fields once. After that, every SetInspector call destroys the previous variable fields and
 * builds new ones from the templates. Each new field's change event writes straight into the
 * ObjectVariables it came from. The transform fields write to whatever m_Target is at the time of
 * the edit. UpdateObjectTransform only refreshes what is shown and writes nothing back.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
    /// <summary>
    /// Shows the selected object's transform and its ObjectVariables, one field per variable, and
    /// writes every edit back to the object. The variable fields are copies of inactive templates,
    /// made again for each selection.
    /// </summary>
    internal class LevelEditorInspector : MonoBehaviour
    {
        [SerializeField] private Vector3Field m_PositionField = null;
        [SerializeField] private Vector3Field m_RotationField = null;
        [SerializeField] private Vector3Field m_ScaleField = null;

        [Space]
        [SerializeField] private FloatField m_FloatTemplate = null;
        [SerializeField] private Vector3Field m_Vector3Template = null;
        [SerializeField] private ColorField m_ColorTemplate = null;
        [SerializeField] private ObjectField m_ObjectTemplate = null;
        [SerializeField] private ToggleField m_ToggleTemplate = null;
        [SerializeField] private StringField m_StringTemplate = null;
        /// <summary>
        /// A button with a text child, for each ButtonField.
        /// </summary>
        [SerializeField] private Button m_ButtonTemplate = null;

        private readonly List<GameObject> m_Fields = new List<GameObject>();
        private GameObject m_Target = null;

        private static LevelEditorInspector instance;

        public static LevelEditorInspector Instance
        {
            get
            {
                // Unity's null check also counts a destroyed inspector as missing, so a new one is
                // found in the scene.
                if (!instance) instance = FindObjectOfType<LevelEditorInspector>();
                return instance;
            }
        }

        public void Initialize()
        {
            instance = this;

            // The templates stay hidden so that only copies show; AddField activates each copy.
            m_FloatTemplate.gameObject.SetActive(false);
            m_Vector3Template.gameObject.SetActive(false);
            m_ColorTemplate.gameObject.SetActive(false);
            m_ObjectTemplate.gameObject.SetActive(false);
            m_ToggleTemplate.gameObject.SetActive(false);
            m_StringTemplate.gameObject.SetActive(false);
            m_ButtonTemplate.gameObject.SetActive(false);

            // These lambdas read m_Target when the edit happens, so one hook serves every later
            // selection.
            m_PositionField.OnValueChanged += value => m_Target.transform.position = value;
            m_RotationField.OnValueChanged += value => m_Target.transform.eulerAngles = value;
            m_ScaleField.OnValueChanged += value => m_Target.transform.localScale = value;

            // Starts with nothing selected, so all fields are hidden.
            SetInspector(null);
        }

        /// <summary>
        /// With no variables only the transform is shown; with no target, nothing.
        /// </summary>
        public void SetInspector(ObjectVariables variables, GameObject target = null)
        {
            for (int i = 0; i < m_Fields.Count; i++)
            {
                // The old copies are recorded in m_Fields by AddField, so each selection change
                // removes exactly the fields the last one made.
                Destroy(m_Fields[i]);
            }

            m_Fields.Clear();
            m_Target = target;

            // A transform field shows only when there is a target and the variables do not hide
            // it; null variables hide none. With a target and only HideScale set, position and
            // rotation show and scale is hidden.
            m_PositionField.gameObject.SetActive(target != null && !(variables != null && variables.HidePosition));
            m_RotationField.gameObject.SetActive(target != null && !(variables != null && variables.HideRotation));
            m_ScaleField.gameObject.SetActive(target != null && !(variables != null && variables.HideScale));

            if (target == null)
            {
                return;
            }

            // All three are filled even when hidden, so nothing stale is kept.
            m_PositionField.Init("Position", target.transform.position);
            m_RotationField.Init("Rotation", target.transform.eulerAngles);
            m_ScaleField.Init("Scale", target.transform.localScale);

            if (variables == null)
            {
                return;
            }

            // Copies are added kind by kind in this order, and each one becomes the last child of
            // its template's parent, so the panel lists them in that order.
            foreach (ObjectVariables.FloatField variable in variables.FloatFields)
            {
                // Each closure captures this iteration's name, so an edit writes to its own
                // variable by name.
                string name = variable.Name;
                FloatField field = AddField(m_FloatTemplate);
                field.Init(name, variable.Value, variable.WholeNumbers);
                field.OnValueChanged += value => variables.SetFloat(name, value);
            }

            foreach (ObjectVariables.Vector3Field variable in variables.Vector3Fields)
            {
                string name = variable.Name;
                Vector3Field field = AddField(m_Vector3Template);
                field.Init(name, variable.Value);
                field.OnValueChanged += value => variables.SetVector3(name, value);
            }

            foreach (ObjectVariables.ColorField variable in variables.ColorFields)
            {
                string name = variable.Name;
                ColorField field = AddField(m_ColorTemplate);
                field.Init(name, variable.Value);
                field.OnValueChanged += value => variables.SetColor(name, value);
            }

            foreach (ObjectVariables.ObjectField variable in variables.ObjectFields)
            {
                string name = variable.Name;
                ObjectField field = AddField(m_ObjectTemplate);
                field.Init(name, variable.Value, variable.TypeName);
                // A cleared reference is stored as -1; otherwise the chosen object's InstanceID is
                // stored.
                field.OnValueChanged += value => variables.SetObject(name, value != null ? value.InstanceID : -1);
            }

            foreach (ObjectVariables.ToggleField variable in variables.ToggleFields)
            {
                string name = variable.Name;
                ToggleField field = AddField(m_ToggleTemplate);
                field.Init(name, variable.Value);
                field.OnValueChanged += value => variables.SetToggle(name, value);
            }

            foreach (ObjectVariables.StringField variable in variables.StringFields)
            {
                string name = variable.Name;
                StringField field = AddField(m_StringTemplate);
                field.Init(name, variable.Value);
                field.OnValueChanged += value => variables.SetString(name, value);
            }

            foreach (ObjectVariables.ButtonField variable in variables.ButtonFields)
            {
                Button button = AddField(m_ButtonTemplate);
                // The label is the variable's name, put on the first TextMeshProUGUI under the
                // button.
                button.GetComponentInChildren<TextMeshProUGUI>().text = variable.Name;
                // The listener is bound to the OnClick object the variable holds at this moment.
                button.onClick.AddListener(variable.OnClick.Invoke);
            }
        }

        /// <summary>
        /// Shows the target's transform again after something other than these fields moved it.
        /// </summary>
        public void UpdateObjectTransform()
        {
            if (m_Target == null)
            {
                return;
            }

            // These calls do not notify, so the change handlers do not write the same values back
            // to the transform.
            m_PositionField.SetValueWithoutNotify(m_Target.transform.position);
            m_RotationField.SetValueWithoutNotify(m_Target.transform.eulerAngles);
            m_ScaleField.SetValueWithoutNotify(m_Target.transform.localScale);
        }

        private T AddField<T>(T template) where T : Component
        {
            // The copy goes under the template's own parent and is recorded so the next
            // SetInspector destroys it.
            T field = Instantiate(template, template.transform.parent);
            field.gameObject.SetActive(true);
            m_Fields.Add(field.gameObject);
            return field;
        }
    }
}
