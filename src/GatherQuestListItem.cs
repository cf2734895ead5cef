/*
 * Shows one demand of a gather quest: how many of the required item the character holds, a
 * progress bar, and either a complete marker or a get control.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GatherQuestListItem : MonoBehaviour 
{
    public WebSprite itemImg;
    public TextMeshProUGUI itemNameTxt;
    public TextMeshProUGUI progressTxt;
    public Slider progressSlider;
    public CanvasGroup completeGroup;
    public CanvasGroup getGroup;
    public Button getButton;

    public void SetDemand(Quest.GatherQuest.Demand demand) 
    {
        int have = Account.Instance.character.GetItemCount(demand.archetypeId);
        // Holding at least the demanded count counts as complete. Example: 5 held of 5 is
        // complete, and 3 of 5 is not, giving a slider value of 0.6.
        bool completed = (have >= demand.count);

        itemNameTxt.text = demand.prompt;

        progressTxt.text = string.Format("Collected {0}/{1}", have, demand.count);
        progressSlider.value = (float)have / (float)demand.count;

        // When the demand is complete, the get group is hidden and also stops accepting input and
        // raycasts.
        completeGroup.alpha = completed ? 1 : 0;
        getGroup.alpha = completed ? 0 : 1;
        getGroup.interactable = !completed;
        getGroup.blocksRaycasts = !completed;
    }
}
