/*
 * Base for the level editor inspector fields, holding the shared label text and a shortcut to the
 * editor UI singleton. Subclasses override DoReset to drop their OnValueChanged subscribers.
 */
using TMPro;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class InspectorField : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_Label = null;

        public string LabelText
        {
            get { return m_Label.text; }
            set
            {
                m_Label.text = value;
            }
        }

        protected LevelEditorUI UI
        {
            get { return LevelEditorUI.Instance; }
        }

        /// <summary>
        /// A no-op here.
        /// </summary>
        public virtual void DoReset()
        {

        }
    }
}
