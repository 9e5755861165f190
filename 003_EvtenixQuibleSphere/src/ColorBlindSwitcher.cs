using UnityEngine;

namespace Evtenix.QuibleSphere
{
	internal class ColorBlindSwitcher : MonoBehaviour
	{
		[SerializeField] private Renderer m_TargetBlock;
		[SerializeField] private Material m_ColorBlindMaterial;

		private Material m_OriginalMaterial;

		private void Start()
		{
			// Only applies the current setting when a settings manager exists; otherwise the block
			// keeps its own material.
			if (SettingsManager.Instance != null)
			{
				ChangeMaterial(SettingsManager.CurrentSettings.ColorBlindMode);
			}
		}

		private void OnEnable()
		{
			// Captured on the first enable, before any switch, so a later enable while colour-blind
			// mode is on does not take the colour-blind material for the one restored.
			if (m_OriginalMaterial == null)
			{
				m_OriginalMaterial = m_TargetBlock.material;
			}

			// Removed again in OnDisable so a destroyed switcher never receives settings events.
			SettingsManager.OnSettingsChanged += OnSettingsChanged;
		}

		private void OnDisable()
		{
			SettingsManager.OnSettingsChanged -= OnSettingsChanged;
		}

		private void OnSettingsChanged(SettingsManager.Settings settings)
		{
			ChangeMaterial(settings.ColorBlindMode);
		}

		private void ChangeMaterial(bool colorBlind)
		{
			m_TargetBlock.material = colorBlind ? m_ColorBlindMaterial : m_OriginalMaterial;
		}
	}
}
