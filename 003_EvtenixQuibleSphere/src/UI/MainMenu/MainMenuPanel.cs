/*
 * Base class for main menu panels. Init stores the owning menu and then calls the OnInit hook.
 * Dismiss runs the OnDismiss hook first and then raises OnPanelDismiss with the panel view, and
 * subclasses say which control a controller should select.
 */
using UnityEngine;
using UnityEngine.UI;
using Evtenix.QuibleSphere.Managers.MainMenu;

namespace Evtenix.QuibleSphere.UI.MainMenu
{
    internal abstract class MainMenuPanel : MonoBehaviour
    {
		public delegate void PanelEvent(RectTransform view);

		public event PanelEvent OnPanelDismiss;

		[SerializeField] private RectTransform m_PanelView = null;

        public RectTransform PanelView
        {
            get { return m_PanelView; }
        }

		protected MainMenuManager MainMenu { get; private set; }

		public void Init(MainMenuManager mainMenu)
		{
			MainMenu = mainMenu;

			OnInit();
		}

		protected virtual void OnInit()
        {
            
        }

		public void Dismiss()
		{
			OnDismiss();

			if (OnPanelDismiss != null)
			{
				OnPanelDismiss(m_PanelView);
			}
		}

		public virtual void OnShow()
		{
			
		}

		protected virtual void OnDismiss()
		{
            
		}

        public abstract void OnChangedToController();
        public abstract Selectable GetSelectable();
        public abstract void OnClickBack();
    }
}
