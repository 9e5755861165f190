using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Lists the saved levels it is shown with, one button each; picking one loads it.
	/// </summary>
	internal class LoadLevelWindow : LevelEditorWindow
	{
		/// <summary>
		/// An inactive button with a text child; each level gets a copy beside it.
		/// </summary>
		[SerializeField]
		private Button m_LevelButtonTemplate = null;
		[SerializeField]
		private Button m_CancelButton = null;

		private readonly List<Button> m_LevelButtons = new List<Button>();

		public override void Init()
		{
			base.Init();

			m_LevelButtonTemplate.gameObject.SetActive(false);
			m_CancelButton.onClick.AddListener(Dismiss);
		}

		public void Show(bool closeOnOverlayClick, Color overlayColor, string[] levelPaths)
		{
			for (int i = 0; i < m_LevelButtons.Count; i++)
			{
				Destroy(m_LevelButtons[i].gameObject);
			}

			m_LevelButtons.Clear();

			for (int i = 0; i < levelPaths.Length; i++)
			{
				string path = levelPaths[i];
				Button button = Instantiate(m_LevelButtonTemplate, m_LevelButtonTemplate.transform.parent);

				button.GetComponentInChildren<TextMeshProUGUI>(true).text = Path.GetFileNameWithoutExtension(path);
				// LoadLevel closes this window, also when loading fails.
				button.onClick.AddListener(() => LevelEditorUI.Instance.LoadLevel(path));
				button.gameObject.SetActive(true);

				m_LevelButtons.Add(button);
			}

			Show(closeOnOverlayClick, overlayColor);
		}
	}
}
