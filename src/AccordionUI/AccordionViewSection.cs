/*
 * Drives one collapsible accordion section. A header click is forwarded through onClickedHeader to
 * the section's owner, which then calls the static Open or Close. These tween the body's
 * LayoutElement preferred height between zero and data.bodyHeight and rotate the caret between 0
 * and -90 degrees. SetData must run before Open, because Open reads the target height from data.
 * isOpen changes at the start of each call, before any tween finishes, so it reports the requested
 * state rather than the visible one.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    public class AccordionViewSection : MonoBehaviour
    {
        [SerializeField]
        private RectTransform header;
        [SerializeField]
        private RectTransform caret;
        [SerializeField]
        private Text headerText;

        [SerializeField]
        private RectTransform body;
        [SerializeField]
        private RectTransform divider;

        public RectTransform Header { get { return header; } }
        public RectTransform Caret { get { return caret; } }
        public Text HeaderText { get { return headerText; } }
        public RectTransform BodyArea { get { return body; } }
        /// <summary>
        /// Assumes the body's first child is the content RectTransform; the cast yields null if it
        /// is not.
        /// </summary>
        public RectTransform BodyContentArea { get { return body.GetChild(0) as RectTransform; } }

        public SectionViewData data { get; private set; }

        public bool isOpen { get; private set; }

        /// <summary>
        /// Raised with this section on every header click; the subscriber decides whether to call
        /// Open or Close.
        /// </summary>
        public Action<AccordionViewSection> onClickedHeader;

        public TweenCallback onOpenStart;
        public TweenCallback onOpenFinish;

        private void Awake()
        {
            // The header must already contain a SimpleSelectableEvent when Awake runs; Awake runs
            // once per component, so the handler is added once.
            header.GetComponentInChildren<SimpleSelectableEvent>().onClick += OnClickDetected;
        }

        private void OnClickDetected()
        {
            onClickedHeader?.Invoke(this);
        }

        public static void SetData(AccordionViewSection section, SectionViewData data)
        {
            section.data = data;
        }

        /// <summary>
        /// Clickability is switched by activating or deactivating the event object itself; the true
        /// argument lets the lookup find it while inactive so it can be re-enabled.
        /// </summary>
        public static void IsHeaderClickable(AccordionViewSection section, bool state)
        {
            section.header.GetComponentInChildren<SimpleSelectableEvent>(true).gameObject.SetActive(state);
        }

        public static void Open(AccordionViewSection section, bool isInstant = false)
        {
            LayoutElement layoutElement = section.body.GetComponentInChildren<LayoutElement>(true);
            // Killing running tweens on both targets first lets Open interrupt a half-finished
            // Close, and the reverse, without two tweens driving the same height or rotation.
            layoutElement.DOKill();
            section.caret.DOKill();

            section.divider.gameObject.SetActive(false);
            // The body is activated before the tween so its growth is visible; Close deactivates
            // it only after its shrink finishes.
            section.body.gameObject.SetActive(true);
            section.isOpen = true;


            // Only the height changes; the width stays at the current preferredWidth, so
            // DOPreferredSize leaves it alone.
            Vector2 endSize = new Vector2(layoutElement.preferredWidth, section.data.bodyHeight);
            Quaternion endQuaternion = Quaternion.Euler(0, 0, -90);

            // The instant branch raises onOpenStart and onOpenFinish in the same order as the
            // animated branch, so listeners see the same call sequence either way.
            if (isInstant)
            {
                section.onOpenStart?.Invoke();
                layoutElement.preferredHeight = section.data.bodyHeight;
                section.caret.rotation = endQuaternion;
                section.onOpenFinish?.Invoke();
            }
            else
            {
                section.onOpenStart?.Invoke();
                layoutElement.DOPreferredSize(endSize, 0.25f).SetEase(Ease.InQuad);
                // onOpenFinish is chained to the caret tween; both tweens last 0.25 s, so it fires
                // as the body reaches full height.
                section.caret.DORotate(endQuaternion.eulerAngles, 0.25f).SetEase(Ease.InQuad).OnComplete(section.onOpenFinish);
            }
        }

        public static void Close(AccordionViewSection section, bool isInstant = false)
        {
            LayoutElement layoutElement = section.body.GetComponentInChildren<LayoutElement>(true);
            layoutElement.DOKill();
            section.caret.DOKill();

            section.isOpen = false;


            Vector2 endSize = new Vector2(layoutElement.preferredWidth, 0);
            Quaternion endQuaternion = Quaternion.identity;

            // The instant branch zeroes the height and returns without changing the body's active
            // state.
            if (isInstant)
            {
                layoutElement.preferredHeight = 0;
                section.caret.rotation = endQuaternion;
                section.divider.gameObject.SetActive(false);
                return;
            }

            // The body is deactivated only after the shrink completes; if Open runs meanwhile, its
            // DOKill removes this tween before OnComplete fires, so the body stays active.
            layoutElement.DOPreferredSize(endSize, 0.25f).SetEase(Ease.InQuad).OnComplete(() =>
             {
                 section.body.gameObject.SetActive(false);
                 section.divider.gameObject.SetActive(false);
             });

            section.caret.DORotate(endQuaternion.eulerAngles, 0.25f).SetEase(Ease.InQuad);
        }
    }
}
