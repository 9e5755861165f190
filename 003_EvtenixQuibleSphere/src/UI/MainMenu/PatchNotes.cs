/*
 * Builds the patch notes panel: at initialisation it clones the hidden text template once for each
 * configured patch, in array order and under the same parent, and fills each clone with a large
 * title followed by the changelog text in a smaller size. The close button and back both dismiss
 * the panel, and the close button is the controller's only target.
 */
using UnityEngine;
using UnityEngine.UI;
using Evtenix.QuibleSphere.Managers.MainMenu;
using Object = UnityEngine.Object;
using TMPro;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal class PatchNotes : MainMenuPanel
    {
		/// <summary>
		/// Serialised pair of a display title and the text asset that holds its changelog.
		/// </summary>
		[System.Serializable]
		public struct PatchChangelog
		{
			[SerializeField]
			private string m_Name;
			[SerializeField]
			private TextAsset m_Changelog;

			public string Name
			{
				get { return m_Name; }
			}

			public TextAsset Changelog
			{
				get { return m_Changelog; }
			}
		}

		[SerializeField] private Button m_CloseButton = null;
		[SerializeField] private TextMeshProUGUI m_PatchText = null;
		[SerializeField]
		private float m_TitleSize = 28;
		[SerializeField]
		private float m_PatchNoteSize = 22;
		[SerializeField]
		private PatchChangelog[] m_Patches = new PatchChangelog[0];

		protected override void OnInit()
		{
			base.OnInit();

			m_CloseButton.onClick.AddListener(Dismiss);

			// The template itself stays hidden; only its clones are shown.
			m_PatchText.gameObject.SetActive(false);

			for (int i = 0; i < m_Patches.Length; i++)
			{
				CreatePatchNote(m_Patches[i].Name, m_Patches[i].Changelog.text);
			}
		}

		private void CreatePatchNote(string title, string changes)
		{
			TextMeshProUGUI newNote = Instantiate(m_PatchText, m_PatchText.transform.parent);
			// Wraps each part in a TextMeshPro size tag; with the default sizes and the title
			// "1.1" the text starts "<size=28>1.1</size>" and the changes follow on the next line
			// inside "<size=22>".
			newNote.text = string.Format("<size={0}>{1}</size>\n<size={2}>{3}</size>", m_TitleSize, title, m_PatchNoteSize, changes);
			newNote.gameObject.SetActive(true);
		}

        public override Selectable GetSelectable()
        {
            return m_CloseButton;
        }

        public override void OnChangedToController()
        {
            m_CloseButton.Select();
        }

        public override void OnClickBack()
        {
            Dismiss();
        }
    }
}
