using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Shows the editor's controls; its text is set in the scene.
	/// </summary>
	internal class HelpWindow : LevelEditorWindow
	{
		[SerializeField]
		private Button m_CloseButton = null;

		public override void Init()
		{
			base.Init();

			m_CloseButton.onClick.AddListener(Dismiss);
		}
	}
}
