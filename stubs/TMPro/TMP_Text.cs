// Stand-in for TextMesh Pro's text components (TMPro TMP_Text, TextMeshProUGUI, TextAlignmentOptions);
// the package is not in the repository. Nothing is laid out or drawn: the text and its settings
// are held, and UIHost.Describe prints the text as what the screen shows.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {

    public enum TextAlignmentOptions {
        TopLeft = 257,
        Left = 513,
        Right = 516,
    }

    public abstract class TMP_Text : MaskableGraphic {

        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }

        protected override string HostText() { return m_text; }
    }

    public class TextMeshProUGUI : TMP_Text {
    }
}
