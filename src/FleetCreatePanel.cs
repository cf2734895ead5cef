/*
 * Drives the create-a-fleet step. The player picks one of three fleet types with wrapping arrows,
 * checks a name with the server, confirms, and the create request is sent. Show wires the button
 * listeners only when the account owns the guild_create entitlement, and those listeners are
 * cleared only by Hide. A successful create hands control back to the parent FleetPanel in its
 * view state.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class FleetCreatePanel : MonoBehaviour
{
    /// <summary>
    /// The declared order RESTRICTED, OPEN, CLOSED is what the arrow methods step through, and the
    /// value's ToString is sent as the fleet type.
    /// </summary>
    public enum FleetType : int
    {
        RESTRICTED,
        OPEN,
        CLOSED
            
    }
    FleetType _fleetType = FleetType.OPEN;

    public FleetPanel fleetParentPanel;

    public CanvasGroup createCanvas;
    public Button fleetCreateButton;

    public Button leftOptionArrow;
    public Button rightOptionArrow;

    public Text fleetNameTxt;

    public LocalizedText optionsTxt;
    public LocalizedText optionsDescTxt;

    public InputField fleetInputName;
    public Button checkAvailabilityButton;
    public TextMeshProUGUI fleetAvailableFeedback;

    public Button nextButton;
    public TextMeshProUGUI nextButtonText;
    public CanvasGroup nextButtonCanvas;
    /// <summary>
    /// Checks the text in fleetNameTxt; a successful check enables the next button and a failed one
    /// disables it again.
    /// </summary>
    void CheckFleetName()
    {
        FleetMessages.CheckName(fleetNameTxt.text, success => {
            nextButton.interactable = true;
            fleetAvailableFeedback.text = LanguageManager.Get("FleetNameAvailable");
            fleetAvailableFeedback.color = Color.green;
        }, error => {
            nextButton.interactable = false;
            fleetAvailableFeedback.text = LanguageManager.Get("FleetNameNotAvailable");
            fleetAvailableFeedback.color = Color.red;
        });
    }  

    void CreateFleet()
    {
        // The UI stays locked during the request; success unlocks it here and failure unlocks it
        // through DoStandardErrorUnlockUI.
        UIMgr.Instance.IsUILocked = true;
        // The name from the input field is uppercased before sending, with an empty second
        // argument and the badge1 badge.
        FleetMessages.CreateFleet(fleetInputName.text.ToUpper(), string.Empty, "badge1", _fleetType.ToString(), response => {
            fleetParentPanel.SetFleetState(FleetPanel.FleetState.VIEW);
            UIMgr.Instance.IsUILocked = false;
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    void SetFleetOptions()
    {
        switch (_fleetType)
        {
            case FleetType.RESTRICTED:
                {
                    optionsTxt.SetKey("fleetOptionsInfoRestricted");
                    optionsDescTxt.SetKey("fleetOptionsDescRestricted");
                }
                break;
            case FleetType.CLOSED:
                {
                    optionsTxt.SetKey("fleetOptionsInfoClosed");
                    optionsDescTxt.SetKey("fleetOptionsDescClosed");
                }
                break;
            case FleetType.OPEN:
                {
                    optionsTxt.SetKey("fleetOptionsInfoOpen");
                    optionsDescTxt.SetKey("fleetOptionsDescOpen");
                }
                break;
        }
    }
    void FleetOptionsLeft()
    {
        // Stepping left from RESTRICTED, the first value, wraps to CLOSED; e.g. starting at OPEN,
        // repeated presses give RESTRICTED, CLOSED, OPEN.
        if(_fleetType == FleetType.RESTRICTED)
        {
            _fleetType = FleetType.CLOSED;
        }
        else
        {
            _fleetType--;
        }

        SetFleetOptions();

    }
    void FleetOptionsRight()
    {
        // Stepping right from CLOSED wraps to RESTRICTED; e.g. starting at OPEN, repeated presses
        // give CLOSED, RESTRICTED, OPEN.
        if (_fleetType == FleetType.CLOSED)
        {
            _fleetType = FleetType.RESTRICTED;
        }
        else
        {
            _fleetType++;
        }

        SetFleetOptions();
    }

    public void Show()
    {
        // Without the guild_create entitlement nothing is shown and no listener is added.
        if (Account.Instance.entitlements.GetOwned().Contains("guild_create"))
        {
            createCanvas.SetVisible(true);

            checkAvailabilityButton.onClick.AddListener(CheckFleetName);

            nextButton.onClick.AddListener(() => {
                // The next button only opens a confirmation quoting the name text; the fleet is
                // created only when the player confirms.
                ConfirmationPopupPanel.Build()
                    .ConfirmText(LanguageManager.Get("fleetCreateButton"))
                    .OnConfirm(CreateFleet)
                    .UseBigConfirm(true)
                    .TTitle("FleetCreation")
                    .TMessage("FleetNameMessage", fleetNameTxt.text)
                    .Show();
            });

            leftOptionArrow.onClick.AddListener(FleetOptionsLeft);
            rightOptionArrow.onClick.AddListener(FleetOptionsRight);
        }
        else
        {
        }

    }

    public void Hide()
    {
        createCanvas.SetVisible(false);

        // Clearing every listener lets the next Show add them again without doubling their effect.
        checkAvailabilityButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();
        leftOptionArrow.onClick.RemoveAllListeners();
        rightOptionArrow.onClick.RemoveAllListeners();
 	}
    

	void Start () {
		
	}
	
}
