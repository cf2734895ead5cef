/*
 * Fills one row of a fleet list with the name, member count and a join label. Each text field
 * except the join label is optional.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FleetListBoxPrefab : MonoBehaviour
{
    public Button fleetJoinButton;
    public TextMeshProUGUI fleetJoinText;
    public TextMeshProUGUI fleetNameTxt;
    public TextMeshProUGUI fleetMembersCountTxt;
    public TextMeshProUGUI fleetFriendsCount;

    public void Set(Fleet.FleetDetails fleet)
    {
        if (fleetNameTxt != null)
        {
            // Names are upper-cased for display.
            fleetNameTxt.text = fleet.fleetName.ToUpper();
        }

        if (fleetMembersCountTxt != null)
        {
            fleetMembersCountTxt.text = fleet.size.ToString();
        }

        if (fleetFriendsCount != null)
        {
            // The friends count is always shown as "0".
            fleetFriendsCount.text = "0"; 
        }

        // Only restricted fleets change the join label, to the localized "Apply". Other states
        // keep whatever the label already shows.
        if (fleet.enrollmentState == "RESTRICTED")
        {
            fleetJoinText.text = LanguageManager.Get("Apply");
        }
    }
}
