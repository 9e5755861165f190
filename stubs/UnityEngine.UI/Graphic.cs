// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage,
// Text) and the UI module's CanvasGroup (the engine is not in the repository). Nothing is drawn: they
// hold what the game sets, and texts are what UIHost.Describe prints as the screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {

    public abstract class Graphic : UIBehaviour {

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        /// <summary>
        /// The text it shows, for UIHost.Describe; null if it shows none.
        /// </summary>
        protected internal virtual string HostText() { return null; }
    }

    public abstract class MaskableGraphic : Graphic {
    }

    public class Image : MaskableGraphic {

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic {

        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : MaskableGraphic {

        [SerializeField] private string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

        protected internal override string HostText() { return m_Text; }
    }
}

namespace UnityEngine {

    /// <summary>
    /// Fades and gates a UI subtree: its alpha multiplies those below it; while not interactable the
    /// selectables below take no input, and while not blocking raycasts the pointer passes through.
    /// </summary>
    public sealed class CanvasGroup : Behaviour {

        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}
