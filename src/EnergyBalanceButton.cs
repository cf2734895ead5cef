/*
 * Shows the character's energy balance and maximum. The labels refresh on the character's
 * EnergyDataUpdated event and also through a once-per-second coroutine, which additionally writes
 * the refill timer into the purchase popup while that popup is entered. OnEnable and OnDisable
 * subscribe and unsubscribe, and start and stop the coroutine, as a pair, so re-enabling the
 * object does not stack handlers.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class EnergyBalanceButton : MonoBehaviour
{
    public TextMeshProUGUI totalEnergy;
    public TextMeshProUGUI currentEnergy;
    public Color excessEnergyTextColor;
    public Color defaultEnergyTextColor;

    private Character _character;
    private int _currentEnergy;
    private int _totalEnergy;
    private Coroutine _updateCoroutine;

    private void OnEnable()
    {
        _character = Account.Instance.character;
        _character.EnergyDataUpdated += UpdateEnergyUI;
        // The int.MinValue sentinels make the first UpdateEnergyUI write both labels, because no
        // real balance or maximum is expected to equal them.
        _currentEnergy = _totalEnergy = int.MinValue;
        UpdateEnergyUI();
        _updateCoroutine = StartCoroutine(UpdateEnergyUIEverySecond());
    }

    private void OnDisable()
    {
        if (_character != null)
        {
            _character.EnergyDataUpdated -= UpdateEnergyUI;
        }
        if (_updateCoroutine != null)
        {
            StopCoroutine(_updateCoroutine);
            _updateCoroutine = null;
        }
    }

    /// <summary>
    /// This loop runs until OnDisable stops it.
    /// </summary>
    private IEnumerator UpdateEnergyUIEverySecond()
    {
        while (true)
        {
            UpdateEnergyUI();
            UpdateTimerLabel();
            yield return Yielders.Seconds(1f);
        }
    }

    public void UpdateEnergyUI()
    {
        // Text is rewritten only when a value changes. The color is recomputed only when the
        // balance changes, so a change in the maximum alone does not recolor. For example, a
        // balance of 100 against a maximum of 100 uses the excess color.
        if (_currentEnergy != _character.energy.Balance)
        {
            _currentEnergy = _character.energy.Balance;
            currentEnergy.text = _currentEnergy.ToString();
            currentEnergy.color = _currentEnergy >= _character.energy.max ? excessEnergyTextColor : defaultEnergyTextColor;
        }
        if (_totalEnergy != _character.energy.max)
        {
            _totalEnergy = _character.energy.max;
            totalEnergy.text = " / " + _totalEnergy;
        }
    }

    /// <summary>
    /// This does nothing unless the PurchasePopupPanel exists and is entered.
    /// </summary>
    private void UpdateTimerLabel()
    {
        PurchasePopupPanel purchasePopupPanel = UIMgr.Instance.FindPanel<PurchasePopupPanel>();
        if (purchasePopupPanel == null || !purchasePopupPanel.Entered)
        {
            return;
        }

        string timerText = null;
        // Below the maximum, the label shows the time to the next point and the time to a full
        // refill; at or above it, the full message.
        if (_character.energy.Balance < _character.energy.max)
        {
            timerText = LanguageManager.Get(
                "EnergyReplenishMessage",
                (object)Timestamp.FormatSecondsFromNow(_character.energy.SecondsToNextRegeneration),
                (object)Timestamp.FormatSecondsFromNow(_character.energy.SecondsToRegenerationCompletion)
            );
        }
        else
        {
            timerText = LanguageManager.Get("EnergyFullMessage");
        }
        purchasePopupPanel.TimerText = timerText;
    }

    public void OnClick()
    {
        PurchasePopupPanel.OpenExchange(Currency.Energy, string.Empty);
        // Called right away so the label can be filled without waiting up to a second for the next
        // tick, provided the popup already reports Entered.
        UpdateTimerLabel();
    }
}
