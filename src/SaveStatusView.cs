/*
 * Plays a timed save indicator: a looping loader for two seconds, then a success mark for one and
 * a half seconds, then hides both and calls back.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class SaveStatusView : MonoBehaviour
{
    [SerializeField]
    private GameObject loader;

    [SerializeField]
    private GameObject successSave;

    public void DoFakeProgress(Action onFinish)
    {
        Sequence s = DOTween.Sequence();
        // Hiding the loader first resets its fill tween, so showing it again restarts the
        // animation from empty.
        ActivateLoader(false);
        ActivateSuccess(false);
        ActivateLoader(true);
        s.AppendInterval(2f);
        s.AppendCallback(() =>
        {
            
            ActivateLoader(false);
            ActivateSuccess(true);
        });

        s.AppendInterval(1.5f);
        s.AppendCallback(delegate
        {
            ActivateSuccess(false);
            // onFinish is invoked without a null check, so callers must pass a delegate.
            onFinish();
        });
    }

    private void Awake()
    {
        Image checkImage = successSave.GetComponentInChildren<Image>(true);
        checkImage.sprite = Resources.Load<Sprite>(@"Images/DefaultUI/checkmark");
        checkImage.Bind_Get_SELECTION_BackgroundNormal();

        Text text = successSave.GetComponentInChildren<Text>(true);
        text.fontSize = 20;
    }

    public void ActivateSuccess(bool state)
    {
        successSave.gameObject.SetActive(state);
    }

    void ActivateLoaderFill(bool state)
    {
        Image fill = loader.transform.GetChild(0).GetComponent<Image>();
        loader.GetComponent<Image>().color = new Color32( 225, 225, 225, 225 );

        fill.color = new Color32(50, 50, 50, 255);

        // Killing earlier tweens on the fill keeps repeated activations from stacking loops.
        fill.DOKill();
        fill.gameObject.SetActive(state);
        fill.fillAmount = 0f;
        if (state)
        {
            fill
                .DOFillAmount(1f, 0.75f)
                .SetLoops(-1, LoopType.Yoyo)
                .OnStepComplete(() =>
                {
                    fill.fillClockwise = !fill.fillClockwise;
                }
                ).SetEase(Ease.InOutQuad);
        }
    }

    public void ActivateLoader(bool state)
    {
        ActivateLoaderFill(state);
        loader.gameObject.SetActive(state);
        
    }
}
