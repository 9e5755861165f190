using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Exports the level with a name, description, author and preview screenshot. The level must
	/// first be finished in a validation play; any later edit asks for a new one.
	/// </summary>
	internal class PublishLevelWindow : LevelEditorWindow
	{
		[SerializeField]
		private TMP_InputField m_NameField = null;
		[SerializeField]
		private TMP_InputField m_DescriptionField = null;
		[SerializeField]
		private TMP_InputField m_AuthorField = null;
		[SerializeField]
		private RawImage m_Preview = null;
		[SerializeField]
		private TextMeshProUGUI m_ValidationText = null;
		[SerializeField]
		private Button m_ScreenshotButton = null;
		[SerializeField]
		private Button m_ValidateButton = null;
		[SerializeField]
		private Button m_PublishButton = null;
		[SerializeField]
		private Button m_CancelButton = null;

		private byte[] m_PreviewBytes = null;

		public override void Init()
		{
			base.Init();

			m_ScreenshotButton.onClick.AddListener(OnClickScreenshot);
			m_ValidateButton.onClick.AddListener(OnClickValidate);
			m_PublishButton.onClick.AddListener(OnClickPublish);
			m_CancelButton.onClick.AddListener(Dismiss);
		}

		/// <summary>
		/// Shows the result of the last validation play; publishing needs the level finished.
		/// </summary>
		public override void Show(bool closeOnOverlayClick, Color overlayColor = default)
		{
			m_ValidationText.text = "Level finished: " + YesNo(LevelEditor.LevelCanComplete)
				+ "\nAll points collected: " + YesNo(LevelEditor.LevelGotAllPoints)
				+ "\nFinished on time: " + YesNo(LevelEditor.LevelFinishedOnTime);
			m_PublishButton.interactable = LevelEditor.LevelCanComplete;

			base.Show(closeOnOverlayClick, overlayColor);
		}

		/// <summary>
		/// Captures the screen as the level's preview. The editor calls it in screenshot mode, with
		/// its interface hidden, and reopens this window after.
		/// </summary>
		public void TakeScreenshot()
		{
			Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
			screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenshot.Apply();

			m_PreviewBytes = screenshot.EncodeToPNG();
			m_Preview.texture = screenshot;
		}

		private void OnClickScreenshot()
		{
			Dismiss();
			LevelEditorUI.Instance.TakeScreenshot();
		}

		/// <summary>
		/// Stopping the validation play reopens this window.
		/// </summary>
		private void OnClickValidate()
		{
			Dismiss();
			LevelEditorUI.Instance.ClickPlayLevel(true);
		}

		private void OnClickPublish()
		{
			Dismiss();
			LevelEditorUI.Instance.PublishLevel(m_NameField.text, m_DescriptionField.text, m_AuthorField.text, m_PreviewBytes);
		}

		private static string YesNo(bool value)
		{
			return value ? "Yes" : "No";
		}
	}
}
