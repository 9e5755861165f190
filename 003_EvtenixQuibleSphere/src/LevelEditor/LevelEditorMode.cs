/*
 * Base class for level editor modes. Init stores the current EventSystem and the object list, then
 * calls the OnInit hook, so IsOverUI works only after Init has run. Enable, Disable, OnUpdate and
 * OnLateUpdate are empty hooks for subclasses. The editor, UI, camera and level manager properties
 * read their singleton instances again on every access.
 */
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using Evtenix.HertzLib.IO;
using UnityEngine.UI;
using Evtenix.QuibleSphere.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal class LevelEditorMode : MonoBehaviour
	{
		private EventSystem m_ES;

		protected ObjectList ObjectList { get; private set; }

		protected LevelEditor LevelEditor => LevelEditor.Instance;
		protected LevelEditorUI UI => LevelEditorUI.Instance;
		protected LevelEditorCamera Camera => LevelEditorCamera.Instance;
		protected LevelManager LevelManager => LevelManager.Instance;

		private Ray m_Ray;

		public void Init(ObjectList objectList)
		{
			m_ES = EventSystem.current;
			ObjectList = objectList;
			OnInit();
		}

		protected virtual void OnInit()
		{

		}

		public virtual void Enable()
		{
		}

		public virtual void Disable()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnLateUpdate()
		{
		}

		/// <summary>
		/// Casts from the mouse position through the editor camera with unlimited range, ignoring
		/// trigger colliders. The bool that Raycast returns is dropped, so callers detect a miss by
		/// hit.collider being null.
		/// </summary>
		protected void GetMouseHit(out RaycastHit hit, LayerMask layerMask)
		{
			m_Ray = Camera.Camera.ScreenPointToRay(Input.mousePosition);
			Physics.Raycast(m_Ray, out hit, float.PositiveInfinity, layerMask, QueryTriggerInteraction.Ignore);
		}

		protected bool IsOverUI()
		{
			return m_ES.IsPointerOverGameObject();
		}
	}
}
