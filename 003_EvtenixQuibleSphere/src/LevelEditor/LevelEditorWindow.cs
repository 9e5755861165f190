using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Base for the editor's windows. Show opens the window over a dimming overlay of the given
	/// colour; Dismiss closes it. OnWindowOpen is raised on every Show, OnWindowClose only when an
	/// open window closes.
	/// </summary>
	internal class LevelEditorWindow : MonoBehaviour
	{
		/// <summary>
		/// A full-screen button with an Image behind the window. Clicking it closes the window only
		/// when the window was shown with closeOnOverlayClick.
		/// </summary>
		[SerializeField]
		private Button m_Overlay = null;

		private bool m_CloseOnOverlayClick;

		public delegate void WindowEvent();
		public event WindowEvent OnWindowOpen;
		public event WindowEvent OnWindowClose;

		public virtual void Init()
		{
			m_Overlay.onClick.AddListener(OnClickOverlay);
			m_Overlay.gameObject.SetActive(false);
		}

		/// <summary>
		/// Windows opened from an inspector field pass true, so a click beside them closes them.
		/// The default colour is transparent.
		/// </summary>
		public virtual void Show(bool closeOnOverlayClick, Color overlayColor = default)
		{
			m_CloseOnOverlayClick = closeOnOverlayClick;
			m_Overlay.GetComponent<Image>().color = overlayColor;
			m_Overlay.gameObject.SetActive(true);
			gameObject.SetActive(true);

			OnWindowOpen?.Invoke();
		}

		public void Dismiss()
		{
			// Closing a window that is not open raises nothing, as the editor dismisses some
			// windows without checking.
			if (!gameObject.activeSelf)
			{
				return;
			}

			m_Overlay.gameObject.SetActive(false);
			gameObject.SetActive(false);

			OnWindowClose?.Invoke();
		}

		private void OnClickOverlay()
		{
			if (m_CloseOnOverlayClick)
			{
				Dismiss();
			}
		}
	}
}
