/*
 * Shows a spinning icon, a fill bar and a percentage text while the configured scene loads
 * asynchronously, started once from Awake.
 */
using System.Collections;

using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.Other
{
    internal class StartLoadingScreen : MonoBehaviour
    {
        [SerializeField]
        private SceneObject m_SceneToLoad = default;

        [SerializeField]
        private RectTransform m_LoadingCircle = default;
        [SerializeField]
        private Image m_LoadingBar = default;
        [SerializeField]
        private TextMeshProUGUI m_LoadingText = default;

        private void Awake()
        {
            if (m_LoadingCircle != null)
            {
                // Adds 360 degrees around local Z each second, looping forever with linear easing;
                // SetUpdate(true) keeps it spinning while time scale is zero.
                m_LoadingCircle.DORotate(new Vector3(0, 0, 360), 1f, RotateMode.LocalAxisAdd).SetLoops(-1).SetUpdate(true).SetEase(Ease.Linear);
            }

            m_LoadingBar.fillAmount = 0f;
            m_LoadingText.text = "Loading - 0%";

            StartCoroutine(LoadScene());
        }

        private IEnumerator LoadScene()
        {
            yield return new WaitForSeconds(0.2f);

            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(m_SceneToLoad);

            while (!asyncLoad.isDone)
            {
                m_LoadingBar.fillAmount = asyncLoad.progress;
                // Progress 0.47 shows as Loading - 47%; the loop ends as soon as isDone is true,
                // so the last value shown may stay below 100%.
                m_LoadingText.text = "Loading - " + (asyncLoad.progress * 100f).ToString("F0") + "%";
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
