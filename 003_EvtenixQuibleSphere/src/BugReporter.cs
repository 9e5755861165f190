/*
 * Shows an in-game bug report form on a hotkey, fills in a report from the Unity Cloud bug
 * reporting client, and sends it. CreateBugReport freezes the game: it pauses DOTween tweens, sets
 * time scale to zero and saves the cursor and navigation settings. It then asks the client for a
 * report and saves the result. SubmitBugReport fills the report from the form and sends it, and
 * Dismiss restores the saved state. Four flags track the phase the reporter is in: creating, form
 * open, submitting and loading. GameUpdate reads them so the hotkey only acts when the reporter is
 * idle.
 */
using Evtenix.HertzLib;
using Unity.Cloud.BugReporting;
using Unity.Cloud.BugReporting.Plugin;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using Convert = System.Convert;
using Action = System.Action;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// Singleton MonoBehaviour that stays loaded across scenes and gets its per-frame work through
    /// the IUpdate GameUpdate call.
    /// </summary>
    internal class BugReporter : MonoBehaviour, IUpdate
    {
        #region Events

        public delegate void ReporterEvent();

        #endregion

        #region Variables and properties

        [SerializeField]
        private TMP_InputField m_SummaryField = default;
        [SerializeField]
        private TMP_InputField m_DescriptionField = default;
        [SerializeField]
        private Image m_ThumbnailImage = default;
        [SerializeField]
        private Button m_SubmitButton = default;
        [SerializeField]
        private Button m_CancelButton = default;
        [SerializeField]
        private Image m_BackgroundFade = default;
        [SerializeField]
        private RectTransform m_BoxRect = default;

        /// <summary>
        /// Pressing this key in GameUpdate opens a new report, but only while no report is being
        /// created, filled in, submitted or sent.
        /// </summary>
        [SerializeField]
        private KeyCode m_ReportKey = KeyCode.F12;

        [SerializeField]
        private GameObject m_LoadingBox = default;
        [SerializeField]
        private Image m_LoadingCircle = default;
        /// <summary>
        /// Navigation and cursor settings saved when the form opens, so that Dismiss can put them
        /// back as they were.
        /// </summary>
        private bool m_PreviousSendNavEvents;
        private bool m_PreviousLockedCursor;
        private bool m_IsCreatingBugReport;
        private bool m_IsSubmitting;
        private bool m_FormOpen;
        private bool m_LoadingOpen;
        /// <summary>
        /// Time scale saved before the form sets it to zero, and restored by Dismiss.
        /// </summary>
        private float m_PreviousTimeScale;
        /// <summary>
        /// Looping spinner tween, which only exists between a submit and the matching Dismiss.
        /// </summary>
        private Tween m_LoadingTween;
        /// <summary>
        /// Report produced by the client's callback; it stays null until that callback runs, and
        /// SubmitBugReport does nothing while it is null.
        /// </summary>
        private BugReport m_CurrentBugReport;
        private UnityBugReportingUpdater m_UnityBugReportingUpdater;

        #endregion

        #region Singleton

        private static BugReporter instance;
        public static BugReporter Instance
        {
            get
            {
                // The lazy path adds a fresh component to a new GameObject, so none of its
                // serialized UI references are assigned on that path.
                if (instance == null)
                {
                    instance = new GameObject("Bug Reporter").AddComponent<BugReporter>();
                }
                return instance;
            }
        }

        #endregion

        public static event ReporterEvent OnOpenBugReport;
        public static event ReporterEvent OnDismissBugReport;

        private void Awake()
        {
            // A second reporter, for example one loaded again with a scene, destroys itself so the
            // first one stays the only instance.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            m_UnityBugReportingUpdater = new UnityBugReportingUpdater();

            // Configured once, in the object that survives, before any report is created or sent.
            UnityBugReporting.Configure();
        }

        private void Start()
        {
            m_SummaryField.onValueChanged.AddListener(ValidateInput);
            m_DescriptionField.onValueChanged.AddListener(ValidateInput);

            m_SubmitButton.onClick.AddListener(SubmitBugReport);
            m_CancelButton.onClick.AddListener(Dismiss);

            // The overlay, form and spinner all start hidden; CreateBugReport shows them.
            m_BackgroundFade.gameObject.SetActive(false);
            m_BoxRect.gameObject.SetActive(false);

            m_LoadingBox.SetActive(false);

            ClearForm();
            // The form was just cleared, so this call leaves the submit button disabled until both
            // fields have text.
            ValidateInput("");
        }

        private void OnEnable()
        {
            // Pairs with OnDisable so that registration follows whether the component is enabled.
            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
        }

        public void GameUpdate()
        {
            if (Input.GetKeyDown(m_ReportKey) && !m_IsCreatingBugReport && !m_IsSubmitting && !m_FormOpen && !m_LoadingOpen)
            {
                CreateBugReport();
            }

            // The bug reporting updater is reset and started again as a coroutine on every frame.
            m_UnityBugReportingUpdater.Reset();
            StartCoroutine(m_UnityBugReportingUpdater);
        }

        public void CreateBugReport()
        {
            // Only returns early when both flags are set; GameUpdate also checks the other phase
            // flags before it calls this.
            if (m_IsCreatingBugReport && m_FormOpen)
            {
                return;
            }

            m_FormOpen = true;

            // Runs before the form's own tweens are created, so those tweens are not paused by it.
            DOTween.PauseAll();

            m_PreviousSendNavEvents = EventSystem.current.sendNavigationEvents;
            m_PreviousLockedCursor = CursorManager.ShouldBeLocked;

            CursorManager.ShowCursor(true);

            EventSystem.current.sendNavigationEvents = false;

            OnOpenBugReport?.Invoke();

            m_PreviousTimeScale = Time.timeScale;
            // Time is frozen from here on, so every tween below uses SetUpdate(true) to run on
            // unscaled time; otherwise it would not move.
            Time.timeScale = 0;

            m_IsCreatingBugReport = true;

            m_LoadingBox.SetActive(false);

            // Hides the thumbnail until SetThumbnail sets its colour back to white with the new
            // image.
            m_ThumbnailImage.color = Color.clear;

            UnityBugReporting.CurrentClient.TakeScreenshot(2048, 2048, s =>
            {
            });
            UnityBugReporting.CurrentClient.TakeScreenshot(512, 512, s =>
            {
            });

            m_BackgroundFade.color = new Color(0f, 0f, 0f, 0f);
            m_BackgroundFade.gameObject.SetActive(true);

            m_BackgroundFade.DOFade(0.8f, 0.4f).SetUpdate(true);

            // An anchor at y 1.5 puts the box half a parent height above the top edge; it then
            // slides to the centre (0.5) over 0.4 seconds.
            m_BoxRect.anchorMin = new Vector2(0.5f, 1.5f);
            m_BoxRect.anchorMax = new Vector2(0.5f, 1.5f);
            m_BoxRect.gameObject.SetActive(true);

            m_BoxRect.DOAnchorMin(new Vector2(0.5f, 0.5f), 0.4f).SetUpdate(true);
            m_BoxRect.DOAnchorMax(new Vector2(0.5f, 0.5f), 0.4f).SetUpdate(true);

            // The callback finishes the report later; until it runs, m_IsCreatingBugReport stays
            // true and submit is ignored because m_CurrentBugReport is null.
            UnityBugReporting.CurrentClient.CreateBugReport(br =>
            {
                if (string.IsNullOrEmpty(br.ProjectIdentifier))
                {
                    Debug.LogWarning("The bug report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityBugReporting.Configure().");
                }
                
                SetThumbnail(br);

                string platform = "Unknown";
                string version = "0.0";

                // When metadata holds Platform "Android" and Version "1.2", the dimension becomes
                // "Android.1.2". If either entry is missing its default is used, giving for
                // example "Unknown.0.0".
                for (int i = 0; i < br.DeviceMetadata.Count; i++)
                {
                    if(br.DeviceMetadata[i].Name == "Platform")
                    {
                        platform = br.DeviceMetadata[i].Value;
                    }

                    if(br.DeviceMetadata[i].Name == "Version")
                    {
                        version = br.DeviceMetadata[i].Value;
                    }
                }

                br.Dimensions.Add(new BugReportNamedValue("Platform.Version", platform + "." + version));

                m_CurrentBugReport = br;
                m_IsCreatingBugReport = false;
            });
        }

        private void SetThumbnail(BugReport bugReport)
        {
            if (bugReport != null && m_ThumbnailImage != null)
            {
                // The thumbnail arrives as base64 image bytes. LoadImage replaces the 1x1
                // placeholder texture with the decoded size.
                var thumbnailImage = Convert.FromBase64String(bugReport.Thumbnail.DataBase64);
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(thumbnailImage);

                m_ThumbnailImage.color = Color.white;
                // The sprite covers the whole texture and has a centred pivot; preserveAspect
                // keeps the image from stretching to the frame.
                m_ThumbnailImage.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                m_ThumbnailImage.preserveAspect = true;
            }
        }

        private void SubmitBugReport()
        {
            if (m_IsSubmitting || m_CurrentBugReport == null)
            {
                return;
            }

            // Moves from the form phase to the loading phase, so the hotkey stays blocked until
            // Dismiss.
            m_FormOpen = false;
            m_LoadingOpen = true;

            m_IsSubmitting = true;
            m_CurrentBugReport.Summary = m_SummaryField.text;
            // The description is not a built-in report property, so it is sent as a named custom
            // field.
            var customField = new BugReportNamedValue() { Name = "Description", Value = m_DescriptionField.text };
            m_CurrentBugReport.Fields.Add(customField);

            ClearForm();

            m_BoxRect.gameObject.SetActive(false);

            m_LoadingBox.SetActive(true);
            // Turns the spinner one full circle per second at a constant speed, with no end. It
            // runs on unscaled time because the game is still frozen.
            m_LoadingTween = m_LoadingCircle.transform.DORotate(new Vector3(0, 0, 360), 1f, RotateMode.LocalAxisAdd).SetLoops(-1).SetUpdate(true).SetEase(Ease.Linear);

            // The callback calls Dismiss whether the send succeeded or failed.
            UnityBugReporting.CurrentClient.SendBugReport(m_CurrentBugReport, (success, br2) =>
            {
                Dismiss();
            });
        }

        private void ClearForm()
        {
            m_SummaryField.text = "";
            m_DescriptionField.text = "";
        }

        private void Dismiss()
        {
            // Reverses each change CreateBugReport made: time scale, overlays, form data, phase
            // flags, navigation, cursor and tweens.
            Time.timeScale = m_PreviousTimeScale;

            m_BackgroundFade.gameObject.SetActive(false);
            m_BoxRect.gameObject.SetActive(false);

            m_LoadingBox.SetActive(false);
            m_LoadingTween.Kill();
            m_LoadingTween = null;

            ClearForm();
            m_CurrentBugReport = null;
            m_IsSubmitting = false;
            m_IsCreatingBugReport = false;
            m_FormOpen = false;
            m_LoadingOpen = false;

            // Listeners run before navigation and the cursor are restored, so during the event
            // they still see the form's settings.
            OnDismissBugReport?.Invoke();

            EventSystem.current.sendNavigationEvents = m_PreviousSendNavEvents;

            // The saved value is the earlier lock state, so its inverse sets whether the cursor is
            // shown again.
            CursorManager.ShowCursor(!m_PreviousLockedCursor);

            DOTween.PlayAll();
        }

        private void ValidateInput(string value)
        {
            // The argument is ignored: both fields are read directly, and text made only of
            // whitespace counts as empty.
            m_SubmitButton.interactable = !string.IsNullOrWhiteSpace(m_SummaryField.text) &&
                !string.IsNullOrWhiteSpace(m_DescriptionField.text);
        }
    }
}
