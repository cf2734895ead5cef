/*
 * Shows the player's own chat message and its formatted receive time, hiding the time label when
 * the message has no positive receive time.
 */
using UnityEngine;
using TMPro;
using TalreRia;

public class ChatContentPlayerResponsePrefab : MonoBehaviour {
    public TextMeshProUGUI playerResponse;
    public TextMeshProUGUI timeRecievedTxt;

    public void Set(ChatMsg chatMessage) {
        this.playerResponse.text = chatMessage.message;

        if( chatMessage.timeReceived > 0 ) {
            timeRecievedTxt.gameObject.SetActive( true );
            timeRecievedTxt.text = string.Format("{0}", chatMessage.TimeReceivedStr() );
        } else {
            timeRecievedTxt.gameObject.SetActive( false );
        }
    }
}
