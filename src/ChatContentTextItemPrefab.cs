/*
 * Renders one incoming chat message with its sender name, avatar and time, and lets a click fetch
 * the sender's public profile from the server and open it in PlayerInspectorPanel.
 */
using UnityEngine;
using TMPro;
using TalreRia;
using UnityEngine.UI;

public class ChatContentTextItemPrefab : MonoBehaviour {
    public TextMeshProUGUI chatContentText;
    public TextMeshProUGUI chatPlayerName;
    public WebSprite chatPlayerAvatar;
    public Button button;
    public TextMeshProUGUI timeRecievedTxt;

    int _playerID;

    public void Set(ChatMsg chatMessage, ChatPanel.ChatMember member) {
        // Falls back to the message's sourceName when there is no member record or it has no
        // display name.
        if (member == null || member.displayName == null) {
            chatPlayerName.text = chatMessage.sourceName;
        } else {
            chatPlayerName.text = member.displayName;
        }
        chatContentText.text = chatMessage.message;

        if (member != null && member.crewAvatar != null) {
            // Without a crew avatar the previous image is left in place.
            chatPlayerAvatar.ImageRef = member.crewAvatar.icon;
        }

        // -1 marks an unknown sender, for which InspectPlayer does nothing.
        _playerID = member != null ? member.player_id : -1;

        if (chatMessage.timeReceived > 0) {
            timeRecievedTxt.gameObject.SetActive(true);
            timeRecievedTxt.text = string.Format("{0}", chatMessage.TimeReceivedStr());
        } else {
            timeRecievedTxt.gameObject.SetActive(false);
        }

        button.onClick.AddListener(InspectPlayer);
    }

    void InspectPlayer() {
        if (_playerID != -1) {
            // On success the response's "player" field is deserialized into a new PlayerPublic,
            // which is handed to the inspector panel; on failure only the raw request text is
            // logged.
            LoginMessages.PlayerInspect(_playerID, (NetMsg.Response success) => {
                PlayerPublic fetchedPlayer = new PlayerPublic();
                success.DeserializeInto("player", fetchedPlayer);

                UIMgr.Instance.FindPanel<PlayerInspectorPanel>().Set(fetchedPlayer);
            }, (NetMsg.Response error) => {
                Debug.Log("Error: " + error.rawRequest.text);
            });
        }
    }
}
