using System.Globalization;
using Evtenix.QuibleSphere.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// The level's time limit, gravity and starting jumps. The values are read from the fields when
	/// asked for; text that cannot be read counts as 0.
	/// </summary>
	internal class PropertiesWindow : LevelEditorWindow
	{
		[SerializeField]
		private TMP_InputField m_LevelTimeField = null;
		[SerializeField]
		private TMP_InputField m_GravityField = null;
		[SerializeField]
		private TMP_InputField m_StartJumpsField = null;
		[SerializeField]
		private Button m_CloseButton = null;

		public float LevelTime
		{
			get { return m_LevelTimeField.text.TryFloatParse(out float value) ? value : 0; }
			set { m_LevelTimeField.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture)); }
		}

		public float Gravity
		{
			get { return m_GravityField.text.TryFloatParse(out float value) ? value : 0; }
			set { m_GravityField.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture)); }
		}

		public int StartJumps
		{
			get { return int.TryParse(m_StartJumpsField.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0; }
			set { m_StartJumpsField.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture)); }
		}

		public override void Init()
		{
			base.Init();

			m_CloseButton.onClick.AddListener(Dismiss);

			// A changed property changes how the level plays, so it must be play-tested again.
			m_LevelTimeField.onValueChanged.AddListener(OnFieldChanged);
			m_GravityField.onValueChanged.AddListener(OnFieldChanged);
			m_StartJumpsField.onValueChanged.AddListener(OnFieldChanged);
		}

		private void OnFieldChanged(string value)
		{
			LevelEditor.MarkAsDirty();
		}
	}
}
