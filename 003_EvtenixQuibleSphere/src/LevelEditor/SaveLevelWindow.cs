using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Asks for the level's name and saves it under that name.
	/// </summary>
	internal class SaveLevelWindow : LevelEditorWindow
	{
		[SerializeField]
		private TMP_InputField m_NameField = null;
		[SerializeField]
		private Button m_SaveButton = null;
		[SerializeField]
		private Button m_CancelButton = null;

		public string LevelName { get { return m_NameField.text; } }

		public override void Init()
		{
			base.Init();

			m_SaveButton.onClick.AddListener(OnClickSave);
			m_CancelButton.onClick.AddListener(Dismiss);
		}

		public void SetSaveNameField(string levelName)
		{
			m_NameField.SetTextWithoutNotify(levelName);
		}

		/// <summary>
		/// The window closes before saving, so an error dialog from Save is not closed with it.
		/// </summary>
		private void OnClickSave()
		{
			Dismiss();
			LevelEditorUI.Instance.Save(LevelName);
		}
	}
}
