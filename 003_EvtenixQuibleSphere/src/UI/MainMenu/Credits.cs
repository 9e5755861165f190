/*
 * Builds the credits text once in OnInit as alternating underlined headers and entries from the
 * serialized fields, writes it to a TextMeshPro label, and makes Back and the back action dismiss
 * the panel. Sections are appended in a fixed order: developer, designer, music, engine.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class Credits : MainMenuPanel
    {
        [SerializeField]
        private TextMeshProUGUI m_CreditsText = default;
        [SerializeField]
        private Button m_BackButton = default;

        [SerializeField]
        private string m_LeadDeveloper = "Evtenix";
        [SerializeField]
        private string m_LeadDesigner = "Evtenix";
        [SerializeField]
        private string m_Music = "Morgan Ellery";
        [SerializeField]
        private string m_Engine = "Unity Technologies";

        private StringBuilder m_StringBuilder;

        protected override void OnInit()
        {
            // A fresh builder on each OnInit, so the text is not appended twice and the first
            // header is detected by an empty buffer.
            m_StringBuilder = new StringBuilder();

            AddHeader("Lead Developer");
            AddEntry(m_LeadDeveloper);

            AddHeader("Lead Designer");
            AddEntry(m_LeadDesigner);

            AddHeader("Music");
            AddEntry(m_Music);

            AddHeader("Game Engine");
            AddEntry(m_Engine);

            // Written to the label only after all four sections have been appended.
            m_CreditsText.text = m_StringBuilder.ToString();

            m_BackButton.onClick.AddListener(Dismiss);
        }

        /// <summary>
        /// The first header gets no leading blank line. Every later header is preceded by one,
        /// which separates the sections, e.g. "...Evtenix\n\n&lt;u&gt;Music&lt;/u&gt;".
        /// </summary>
        private void AddHeader(string header)
        {
            // An empty buffer means nothing has been appended yet, so this header is the first
            // one.
            if (string.IsNullOrEmpty(m_StringBuilder.ToString()))
            {
                m_StringBuilder.AppendLine("<u>" + header + "</u>");
            }
            else
            {
                m_StringBuilder.AppendLine("\n<u>" + header + "</u>");
            }
        }

        private void AddEntry(string entry)
        {
            // Each entry ends in a newline, so the next header's leading "\n" yields one blank
            // line between sections.
            m_StringBuilder.AppendLine(entry);
        }

        public override Selectable GetSelectable()
        {
            return m_BackButton;
        }

        public override void OnChangedToController()
        {
            GetSelectable().Select();
        }

        public override void OnClickBack()
        {
            Dismiss();
        }
    }
}
