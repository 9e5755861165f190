/*
 * Runs the leaderboard panel's three display states: loading spinner, failure text, and the scroll
 * view, each shown with the other two hidden. Entry rows are cloned from a hidden template and
 * recycled through a pool; Init pre-creates 20 of them. Init also subscribes to the level-finished
 * and active-scene-changed events, and both handlers are removed when the scene changes or the
 * object is destroyed.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.UI
{
    internal class SteamLeaderboards : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_ScrollView = default;
        [SerializeField]
        private RectTransform m_LoadingCircle = default;
        [SerializeField]
        private TextMeshProUGUI m_FailedText = default;
        [SerializeField]
        private LeaderboardButton m_LeaderboardButton = default;
        [SerializeField]
        private Button m_SortGlobal = default;
        [SerializeField]
        private Button m_SortAroundMe = default;
        [SerializeField]
        private Button m_SortFriends = default;

        public Button SortGlobal
        {
            get { return m_SortGlobal; }
            set { m_SortGlobal = value; }
        }
        public Button SortAroundMe
        {
            get { return m_SortAroundMe; }
            set { m_SortAroundMe = value; }
        }
        public Button SortFriends
        {
            get { return m_SortFriends; }
            set { m_SortFriends = value; }
        }

        /// <summary>
        /// Spinner rotation; it is killed before a new one starts, so rotations never stack.
        /// </summary>
        private Tween loadingTween;
        private Coroutine getScoresRoutine;

        private ScrollToSelected scrollToSelected;
        /// <summary>
        /// Rows parked inactive for reuse; GetLeaderboardButton takes from the front of this list.
        /// </summary>
        private List<LeaderboardButton> pooledEntries = new List<LeaderboardButton>();
        /// <summary>
        /// Rows currently in use; PoolLeaderboardButton moves them back into pooledEntries.
        /// </summary>
        private List<LeaderboardButton> activeEntries = new List<LeaderboardButton>();

        public void Init()
        {
            m_ScrollView.SetActive(false);
            m_LoadingCircle.gameObject.SetActive(false);
            m_FailedText.gameObject.SetActive(false);
            m_LeaderboardButton.gameObject.SetActive(false);

            ToggleSortButtons();

            scrollToSelected = m_ScrollView.GetComponent<ScrollToSelected>();

            // Pool is empty at this point, so each call instantiates a new clone of the template.
            for (int i = 0; i < 20; i++)
            {
                LeaderboardButton button = GetLeaderboardButton();
                button.PreInit();
                activeEntries.Add(button);
            }

            // Always pools index 0 because each call removes that row from activeEntries and
            // shifts the list; after 20 passes activeEntries is empty and pooledEntries holds 20
            // inactive rows.
            for (int i = activeEntries.Count - 1; i >= 0; i--)
            {
                PoolLeaderboardButton(activeEntries[0]);
            }

            GameController.OnLevelFinished += OnLevelFinished;
            SceneManager.activeSceneChanged += OnSceneChanged;
        }

        private async void OnClickSortFriendsAsync()
        {
        }

        private void ToggleSortButtons()
        {
        }

        private void OnSceneChanged(Scene previous, Scene next)
        {
            // Unsubscribes as soon as the active scene changes; when OnDestroy runs again later,
            // removing handlers that are no longer attached does nothing.
            OnDestroy();
        }

        private void OnDestroy()
        {
            GameController.OnLevelFinished -= OnLevelFinished;
            SceneManager.activeSceneChanged -= OnSceneChanged;
        }

        public void PrepareLeaderboards()
        {
            m_ScrollView.SetActive(false);
            m_LoadingCircle.gameObject.SetActive(true);
            m_FailedText.gameObject.SetActive(false);

            StartLoading();
        }

        public void LeaderboardsFailed()
        {
            m_ScrollView.SetActive(false);
            m_LoadingCircle.gameObject.SetActive(false);
            m_FailedText.gameObject.SetActive(true);

            StopLoading();
        }

        private void StartLoading()
        {
            m_LoadingCircle.gameObject.SetActive(true);
            loadingTween?.Kill();
            // Adds 360 degrees around z every second, looping forever (-1) at constant speed;
            // SetUpdate(true) makes it independent of Time.timeScale, so it keeps spinning while
            // the game is paused.
            loadingTween = m_LoadingCircle.transform.DORotate(new Vector3(0, 0, 360), 1f, RotateMode.LocalAxisAdd)
                .SetLoops(-1)
                .SetUpdate(true)
                .SetEase(Ease.Linear);
        }

        private void StopLoading()
        {
            // Only stops the spin; hiding the circle is left to the caller, as LeaderboardsFailed
            // does.
            loadingTween?.Kill();
            loadingTween = null;
        }

        private void OnLevelFinished(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths)
        {
        }

        private LeaderboardButton GetLeaderboardButton()
        {
            LeaderboardButton button;

            if (pooledEntries.Count > 0)
            {
                button = pooledEntries[0];
                pooledEntries.RemoveAt(0);
            }
            else
            {
                // Clones are parented next to the template, so they share its layout.
                button = Instantiate(m_LeaderboardButton, m_LeaderboardButton.transform.parent);
                button.PreInit();
            }

            return button;
        }

        private void PoolLeaderboardButton(LeaderboardButton button)
        {
            pooledEntries.Add(button);
            activeEntries.Remove(button);

            // Deactivated so pooled rows take no space in the list.
            button.gameObject.SetActive(false);
        }
    }
}
