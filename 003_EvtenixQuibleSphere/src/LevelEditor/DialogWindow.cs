using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// A question with two answers, or a notice with one. Either answer closes the window first and
	/// then calls its callback once. Also used by the main menu, so it needs nothing of the editor.
	/// </summary>
	internal class DialogWindow : LevelEditorWindow
	{
		[SerializeField]
		private TextMeshProUGUI m_TitleText = null;
		[SerializeField]
		private TextMeshProUGUI m_MessageText = null;
		[SerializeField]
		private Button m_YesButton = null;
		[SerializeField]
		private TextMeshProUGUI m_YesText = null;
		[SerializeField]
		private Button m_NoButton = null;
		[SerializeField]
		private TextMeshProUGUI m_NoText = null;

		private Action m_OnYes;
		private Action m_OnNo;

		public Button YesButton { get { return m_YesButton; } }
		public Button NoButton { get { return m_NoButton; } }

		public override void Init()
		{
			base.Init();

			m_YesButton.onClick.AddListener(OnClickYes);
			m_NoButton.onClick.AddListener(OnClickNo);
		}

		public void ShowDialog(string title, string message, string yes, string no, Action onYes, Action onNo)
		{
			m_TitleText.text = title;
			m_MessageText.text = message;
			m_YesText.text = yes;
			m_NoText.text = no;
			m_NoButton.gameObject.SetActive(true);

			m_OnYes = onYes;
			m_OnNo = onNo;

			Show(false, new Color(0, 0, 0, 0.8f));
		}

		/// <summary>
		/// A notice: the yes button carries the single answer and the no button is hidden.
		/// </summary>
		public void ShowDialog(string title, string message, string ok, Action onOk)
		{
			ShowDialog(title, message, ok, string.Empty, onOk, null);
			m_NoButton.gameObject.SetActive(false);
		}

		private void OnClickYes()
		{
			Answer(m_OnYes);
		}

		private void OnClickNo()
		{
			Answer(m_OnNo);
		}

		/// <summary>
		/// The callbacks are cleared before the window closes, so a second click calls nothing, and
		/// a callback that opens another window is not undone by this one closing.
		/// </summary>
		private void Answer(Action callback)
		{
			m_OnYes = null;
			m_OnNo = null;

			Dismiss();

			callback?.Invoke();
		}
	}
}
