/*
 * Level editor window that exposes its serialized ColorPicker through a read-write property.
 */
using Evtenix.HertzLib.UI;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal class ColorPickerWindow : LevelEditorWindow
	{

		[SerializeField]
		private ColorPicker m_ColorPicker;

		public ColorPicker ColorPicker { get { return m_ColorPicker; } set { m_ColorPicker = value; } }
	}
}
