/*
 * Shows a singleton countdown to a server timestamp set through SetData, with a translated header.
 * Once the timestamp has passed, Update hides it by zeroing the canvas group's alpha, so the
 * object stays active and keeps checking. A game reset sets the target to 0, which hides it.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class UICountdownTimer : Singleton<UICountdownTimer>
{
    public Text HeaderText;

    public Text Timer;

    private CanvasGroup _canvasGroup;

    private float _serverTime;

    private void Start()
    {
        this._serverTime = 0f;
        this._canvasGroup = base.GetComponent<CanvasGroup>();
        Singleton<GameManager>.Instance.OnGameReset += new Action(this.OnGameReset);
    }

    private void OnGameReset()
    {
        this._serverTime = 0f;
    }

    public void SetData(string headerKey, float time)
    {
        this.HeaderText.text = LocalizationUtilities.TryTranslation(headerKey);
        this._serverTime = time;
    }

    private void Update()
    {
        double serverTime = uLink.NetworkTime.serverTime;
        double secondsLeft = (double)this._serverTime - serverTime;
        if (secondsLeft < 0.0)
        {
            this.Hide();
        }
        else
        {
            this.Show();
            // Rounds up, so 4.2 seconds left shows as "5", written with invariant-culture digits.
            this.Timer.text = Math.Ceiling(secondsLeft).ToString(CultureInfo.InvariantCulture);
        }
    }

    public void Hide()
    {
        this._canvasGroup.alpha = 0f;
    }

    public void Show()
    {
        this._canvasGroup.alpha = 1f;
    }
}
