/*
 * Runs the in-game HUD: the screen fader, level title card, timer, points, jump powerup box,
 * confusion and blindness bars, teleport flash and trigger message popup. Awake records the timer
 * color and the powerup box positions and hides the optional elements. OnEnable then subscribes to
 * the static game events that drive these widgets, and OnDisable unsubscribes from them. The fade
 * and title methods return tweens set to ignore time scale, so callers can chain them or wait on
 * them while the game is paused. Virtual members and the OnEnabled, OnDisabled and
 * OnControllerChanged hooks let subclasses extend behavior, and a static helper links UI
 * selectables for vertical navigation.
 */
#pragma warning disable IDE0090

using DG.Tweening;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere
{
    internal class UIManager : MonoBehaviour
    {
        [SerializeField]
        private Image m_Fader = null;
        [SerializeField]
        private TextMeshProUGUI m_LevelNameText = null;
        [SerializeField]
        private Image m_TeleportEffect = null;
        [SerializeField]
        private CanvasGroup m_Main = null;
        [SerializeField]
        private TextMeshProUGUI m_PointsText = null;
        [SerializeField]
        private RectTransform m_PowerupBox = null;
        [SerializeField]
        private TextMeshProUGUI m_PowerupAmountText = null;
        [SerializeField]
        private TextMeshProUGUI m_PopupMessageText = null;
        [SerializeField]
        private RectTransform m_ConfusionBox = null;
        [SerializeField]
        private Image m_ConfusionFill = null;
        [SerializeField]
        private RectTransform m_BlindnessBox = null;
        [SerializeField]
        private Image m_BlindnessFill = null;
        [SerializeField]
        private TextMeshProUGUI m_TimerFull = null;
        [SerializeField]
        private TextMeshProUGUI m_TimerDecimal = null;
        [SerializeField]
        private TextMeshProUGUI m_TimerSplit = null;
        [SerializeField]
        private TextMeshProUGUI m_TimerTooLong = null;
        /// <summary>
        /// Read from m_TimerFull in Awake so the timer labels can be restored after the time goes
        /// negative.
        /// </summary>
        private Color m_OriginalTimerColor;
        [SerializeField]
        private Color m_OutOfTimeColor = Color.red;
        /// <summary>
        /// True while the out-of-time color is applied, so SetTimer recolors only when the sign
        /// changes, not on every call.
        /// </summary>
        private bool m_SetTimerColor;
        /// <summary>
        /// Tracks whether the powerup box is slid into view, so ShowPowerup starts a slide only
        /// when visibility changes.
        /// </summary>
        private bool m_ShowPowerup;

        private Vector2 m_OriginalPowerupBoxPosition;
        private Vector2 m_HiddenPowerupBoxPosition;

        /// <summary>
        /// Holds the running popup sequence so a newer message can kill it.
        /// </summary>
        protected Tween m_MessagePopupTween;

        private PlayerStats m_Player;

        public Image Fader
        {
            get { return m_Fader; }
        }
        public TextMeshProUGUI LevelNameText
        {
            get { return m_LevelNameText; }
        }
        public Image TeleportEffect
        {
            get { return m_TeleportEffect; }
            set { m_TeleportEffect = value; }
        }
        public CanvasGroup Main
        {
            get { return m_Main; }
        }
        public TextMeshProUGUI PointsText
        {
            get { return m_PointsText; }
        }
        public RectTransform PowerupBox
        {
            get { return m_PowerupBox; }
            set { m_PowerupBox = value; }
        }
        public TextMeshProUGUI PowerupAmountText
        {
            get { return m_PowerupAmountText; }
        }
        public TextMeshProUGUI PopupMessageText
        {
            get { return m_PopupMessageText; }
            set { m_PopupMessageText = value; }
        }
        public TextMeshProUGUI TimerFull
        {
            get { return m_TimerFull; }
        }
        public TextMeshProUGUI TimerDecimal
        {
            get { return m_TimerDecimal; }
        }
        public TextMeshProUGUI TimerSplit
        {
            get { return m_TimerSplit; }
        }
        public TextMeshProUGUI TimerTooLong
        {
            get { return m_TimerTooLong; }
        }
        public Color OutofTimeColor
        {
            get { return m_OutOfTimeColor; }
        }

        public GameUIState CurrentState { get; protected set; }

        private static UIManager instance;

        public static bool IsLevelEditor { get; set; }

        /// <summary>
        /// If no instance was stored, the first call searches the scene and caches the result.
        /// </summary>
        public static UIManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<UIManager>();
                }

                return instance;
            }
        }

        private void Awake()
        {
            m_OriginalTimerColor = m_TimerFull.color;
            m_OriginalPowerupBoxPosition = m_PowerupBox.anchoredPosition;
            // The hidden spot keeps x and places y at the negated y minus the box height: an
            // anchored y of 20 with a height of 80 gives -100.
            m_HiddenPowerupBoxPosition = new Vector2(m_PowerupBox.anchoredPosition.x, -m_PowerupBox.anchoredPosition.y - m_PowerupBox.sizeDelta.y);

            m_TeleportEffect.gameObject.SetActive(false);
            m_TeleportEffect.color = Color.clear;

            m_PopupMessageText.gameObject.SetActive(false);

            m_ConfusionBox.gameObject.SetActive(false);
            m_BlindnessBox.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            GameInputManager.OnDeviceChange += OnControllerChangedInternal;
            GameController.OnLevelStarted += OnLevelStarted;
            GameController.OnTimerChanged += OnTimerChanged;
            PlayerController.OnPlayerJump += ShowPowerup;
            PlayerStats.OnLatePlayerDie += OnPlayerDie;
            TeleportBlock.OnPlayerTeleport += OnPlayerTeleport;
            MessageTrigger.OnMessageChanged += OnTriggerMessageChanged;
            MessageTrigger.OnTriggerMessage += OnTriggerMessage;

            // The hook runs after the base subscriptions so subclasses can add their own.
            OnEnabled();
        }

        protected virtual void OnEnabled() { }

        private void OnDisable()
        {
            GameInputManager.OnDeviceChange -= OnControllerChangedInternal;
            GameController.OnLevelStarted -= OnLevelStarted;
            GameController.OnTimerChanged -= OnTimerChanged;
            PlayerController.OnPlayerJump -= ShowPowerup;
            PlayerStats.OnLatePlayerDie -= OnPlayerDie;
            TeleportBlock.OnPlayerTeleport -= OnPlayerTeleport;
            MessageTrigger.OnMessageChanged -= OnTriggerMessageChanged;
            MessageTrigger.OnTriggerMessage -= OnTriggerMessage;

            OnDisabled();
        }

        protected virtual void OnDisabled() { }

        /// <summary>
        /// The event subscribes to this fixed wrapper, which forwards to the overridable handler.
        /// </summary>
        private void OnControllerChangedInternal(InputDevice device)
        {
            OnControllerChanged(device);
        }

        protected virtual void OnControllerChanged(InputDevice device) { }

        public virtual Tween LevelStart(int levelIndex, string levelName, string author)
        {
            CurrentState = GameUIState.Start;

            // The fader is made fully opaque and the title transparent. The sequence fades only
            // the text, leaving the fader for LevelFadeIn.
            m_Fader.color = new Color(0, 0, 0, 1);
            m_Fader.gameObject.SetActive(true);
            m_LevelNameText.color = new Color(1, 1, 1, 0);
            // levelIndex is zero-based, so index 0 shows "Stage 1". When an author is given, the
            // stage line is left out and a byline is added instead.
            m_LevelNameText.text = (string.IsNullOrWhiteSpace(author) ? string.Format("<size=28>Stage {0}</size>\n{1}", levelIndex + 1, levelName) : levelName);
            if (!string.IsNullOrWhiteSpace(author))
            {
                m_LevelNameText.text += $"\n<size=26>By {author}</size>";
            }

            Sequence sequence = DOTween.Sequence();

            // Timeline: 0.2 s wait, 0.5 s fade in, 1 s hold, 0.2 s fade out, 1.9 s in all.
            sequence.AppendInterval(0.2f);
            sequence.Append(m_LevelNameText.DOFade(1, 0.5f));
            sequence.AppendInterval(1f);
            sequence.Append(m_LevelNameText.DOFade(0f, 0.2f));

            // Updating independently of time scale lets the card play while time scale is 0.
            sequence.SetUpdate(true);

            // Clears the current UI selection so no earlier element stays selected.
            EventSystem.current.SetSelectedGameObject(null);

            return sequence;
        }

        /// <summary>
        /// Empty here; subclasses supply the end-of-level menu.
        /// </summary>
        public virtual void EndMenu(float time, int deaths, bool lastLevel, bool gotAllPoints, bool finishedOnTime, int points, int maxPoints, bool doingChallenge = false, bool wasFinished = false) { }

        public virtual Tween LevelFadeIn()
        {
            return DoFadeIn();
        }

        public virtual Tween LevelFadeOut()
        {
            return DoFadeOut();
        }

        public Tween DoFadeOut()
        {
            // The fader starts transparent and fades to black over 0.3 s; m_Main is shown at full
            // alpha only once the screen is black.
            m_Fader.color = new Color(0, 0, 0, 0);
            m_Fader.gameObject.SetActive(true);

            return m_Fader.DOFade(1, 0.3f).SetUpdate(true).OnComplete(() =>
            {
                m_Main.alpha = 1;
                m_Main.gameObject.SetActive(true);
            });
        }

        public Tween DoFadeIn()
        {
            // The reverse of DoFadeOut: black to clear, then the fader is deactivated so it no
            // longer covers the screen.
            m_Fader.color = new Color(0, 0, 0, 1);
            m_Fader.gameObject.SetActive(true);

            return m_Fader.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() =>
            {
                m_Fader.gameObject.SetActive(false);
            });
        }

        private void OnTimerChanged(float timer)
        {
            SetTimer(timer);
        }

        public virtual void SetTimer(float value)
        {
            // The whole and fractional parts go to separate labels, each in monospace so the
            // digits don't shift width as they change.
            string[] split = GetTimeText(value);

            m_TimerFull.text = "<mspace=0.6em>" + split[0] + "</mspace>";
            m_TimerDecimal.text = "<mspace=0.6em>" + split[1] + "</mspace>";

            // Below -999 the number is hidden and the too-long label is shown instead.
            if (value < -999)
            {
                m_TimerFull.gameObject.SetActive(false);
                m_TimerDecimal.gameObject.SetActive(false);
                m_TimerSplit.gameObject.SetActive(false);
                m_TimerTooLong.gameObject.SetActive(true);
            }
            else
            {
                m_TimerFull.gameObject.SetActive(true);
                m_TimerDecimal.gameObject.SetActive(true);
                m_TimerSplit.gameObject.SetActive(true);
                m_TimerTooLong.gameObject.SetActive(false);
            }

            // Colors change only on transitions. A value of exactly 0 matches neither branch and
            // keeps the current color.
            if (value < 0 && !m_SetTimerColor)
            {
                m_SetTimerColor = true;

                m_TimerFull.color = m_OutOfTimeColor;
                m_TimerDecimal.color = m_OutOfTimeColor;
                m_TimerSplit.color = m_OutOfTimeColor;
                m_TimerTooLong.color = m_OutOfTimeColor;
            }
            else if (value > 0 && m_SetTimerColor)
            {
                m_SetTimerColor = false;

                m_TimerFull.color = m_OriginalTimerColor;
                m_TimerDecimal.color = m_OriginalTimerColor;
                m_TimerSplit.color = m_OriginalTimerColor;
                m_TimerTooLong.color = m_OutOfTimeColor;
            }
        }

        public virtual void SetPoints(int value)
        {
            m_PointsText.text = value.ToString();
        }

        public static string[] GetTimeText(float value)
        {
            // Formats with three decimals in invariant culture so the separator is always '.',
            // then splits on it: 12.3456 gives "12.346" and ["12", "346"], and -1.5 gives ["-1",
            // "500"].
            return value.ToString("F3", CultureInfo.InvariantCulture).Split('.');
        }

        public virtual void ShowPowerup(int amount)
        {
            // The count text always updates. The box slides over 0.4 s, ignoring time scale, only
            // when it must change between shown and hidden.
            PowerupAmountText.text = amount.ToString();

            if (!m_ShowPowerup && amount > 0)
            {
                m_PowerupBox.DOAnchorPos(m_OriginalPowerupBoxPosition, 0.4f).SetUpdate(true);
                m_ShowPowerup = true;
            }
            else if (m_ShowPowerup && amount <= 0)
            {
                m_PowerupBox.DOAnchorPos(m_HiddenPowerupBoxPosition, 0.4f).SetUpdate(true);
                m_ShowPowerup = false;
            }
        }

        public virtual void SetConfusion(float value, float maxValue)
        {
            // (-1, -1) is a sentinel for a full bar. A positive value fills value / maxValue, e.g.
            // 2 of 5 fills 0.4. Zero or a negative value hides the box.
            if (value == -1 && maxValue == -1)
            {
                m_ConfusionBox.gameObject.SetActive(true);
                m_ConfusionFill.fillAmount = 1;
            }
            else if (value > 0)
            {
                m_ConfusionBox.gameObject.SetActive(true);
                m_ConfusionFill.fillAmount = value / maxValue;
            }
            else
            {
                m_ConfusionBox.gameObject.SetActive(false);
            }
        }

        public virtual void SetBlindness(float value, float maxValue)
        {
            // Same rules as SetConfusion, applied to the blindness bar.
            if (value == -1 && maxValue == -1)
            {
                m_BlindnessBox.gameObject.SetActive(true);
                m_BlindnessFill.fillAmount = 1;
            }
            else if (value > 0)
            {
                m_BlindnessBox.gameObject.SetActive(true);
                m_BlindnessFill.fillAmount = value / maxValue;
            }
            else
            {
                m_BlindnessBox.gameObject.SetActive(false);
            }
        }

        private void OnLevelStarted(int levelIndex)
        {
            m_PopupMessageText.gameObject.SetActive(false);
            m_ShowPowerup = false;
            // The box snaps to hidden with no tween, and m_ShowPowerup is reset so the next
            // positive ShowPowerup slides it in.
            m_PowerupBox.anchoredPosition = m_HiddenPowerupBoxPosition;

            // Caches the player for OnPlayerDie.
            m_Player = GameController.Instance.Player;

            m_ConfusionBox.gameObject.SetActive(false);
            m_BlindnessBox.gameObject.SetActive(false);
        }

        private void OnPlayerDie(Vector3 position)
        {
            // Falls back to PlayerStats.Instance when no level start has cached a player, then
            // refreshes the powerup box from the jump count.
            if (m_Player == null)
            {
                m_Player = PlayerStats.Instance;
            }

            if (m_Player)
            {
                ShowPowerup(m_Player.JumpsAmount);
            }
        }

        private void OnPlayerTeleport()
        {
            m_TeleportEffect.gameObject.SetActive(true);
            m_TeleportEffect.color = Color.white;

            // The flash appears white, fades out over 0.4 s, then is hidden.
            m_TeleportEffect.DOFade(0, 0.4f).OnComplete(() => { m_TeleportEffect.gameObject.SetActive(false); });
        }

        private void OnTriggerMessage(string message)
        {
            // Kill(false) drops the previous popup without completing it, so its OnComplete can't
            // hide the new message or clear the new tween reference.
            m_MessagePopupTween?.Kill(false);

            m_PopupMessageText.color = new Color(1, 1, 1, 0f);
            m_PopupMessageText.text = message;
            m_PopupMessageText.gameObject.SetActive(true);

            // 0.4 s fade in, 3 s hold, 0.6 s fade out.
            Sequence seq = DOTween.Sequence();
            seq.Append(m_PopupMessageText.DOFade(1, 0.4f))
                .AppendInterval(3)
                .Append(m_PopupMessageText.DOFade(0, 0.6f));

            m_MessagePopupTween = seq;

            seq.OnComplete(() =>
            {
                m_PopupMessageText?.gameObject.SetActive(false);
                // Clearing the reference leaves nothing for the next message to kill.
                m_MessagePopupTween = null;
            });
        }

        private void OnTriggerMessageChanged(string message)
        {
            // Replaces the text of a popup that is already showing, without restarting its
            // animation.
            m_PopupMessageText.text = message;
        }

        public static void CreateVerticalNavigation(List<Selectable> selectables, Selectable lastButton = null)
        {
            // Copies the list to an array and uses the array overload.
            CreateVerticalNavigation(selectables.ToArray(), lastButton);
        }

        public static void CreateVerticalNavigation(Selectable[] selectables, Selectable lastButton = null)
        {
            // A single selectable gets no up link and goes down to lastButton. An empty array
            // changes nothing.
            if (selectables.Length == 1)
            {
                Navigation nav = selectables[0].navigation;
                nav.selectOnUp = null;
                nav.selectOnDown = lastButton;
                nav.mode = Navigation.Mode.Explicit;

                selectables[0].navigation = nav;
            }
            else if (selectables.Length > 1)
            {
                // For A, B, C: A goes down to B, B goes up to A and down to C, and C goes up to B
                // and down to lastButton. A null lastButton leaves the last item with no down
                // link, and lastButton's own navigation is never changed.
                for (int i = 0; i < selectables.Length; i++)
                {
                    Navigation nav = selectables[i].navigation;
                    // Explicit mode makes Unity use only the links set here instead of automatic
                    // navigation.
                    nav.mode = Navigation.Mode.Explicit;

                    if (i == 0)
                    {
                        nav.selectOnUp = null;
                        nav.selectOnDown = selectables[i + 1];
                    }
                    else if (i == selectables.Length - 1)
                    {
                        nav.selectOnDown = lastButton;
                        nav.selectOnUp = selectables[i - 1];
                    }
                    else
                    {
                        nav.selectOnDown = selectables[i + 1];
                        nav.selectOnUp = selectables[i - 1];
                    }

                    selectables[i].navigation = nav;
                }
            }
        }
    }
}
