/*
 * Map marker for a story mission. Init stores the mission and registers the button under a
 * "mission:" tutorial id, which OnDestroy removes. It places the billboard and its particle
 * renderer at the mission's marker position and fills the title, info and star-count text. The
 * mission state then selects the tag, the completion display, the button tint and the particle
 * material. Clicking opens the dispute panel for the stored mission at standard mastery.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MainStoryMissionInfoPrefab : MonoBehaviour
{
	public SectorMapBillboard billboard;
	public Button button;
	public Color currentColor;
	public Material particleCurrentMaterial;
	public Color completedColor;
	public Material particleCompletedMaterial;
	public WebSprite portrait;
	public CanvasGroup completedIcon;
	public Renderer partSystemRenderer;
	public CanvasGroup tagGroup;
	public TextMeshProUGUI tagTxt;
	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI infoTxt;
	public CanvasGroup completionGroup;
	public TextMeshProUGUI completionTxt;
	
	/// <summary>
	/// Null until Init runs, and the click handler passes it as it stands to DisputePanel.Open.
	/// </summary>
	Mission mission;
    string tutorialId;

    void Start ()
	{
		button.onClick.AddListener(OpenMainStoryMission);
	}

    void OnDestroy()
    {
        if (!string.IsNullOrEmpty(tutorialId) && TutorialManager.exists)
        {
            TutorialManager.instance.DeregisterTutorialID(tutorialId);
        }
    }
	
	public void Init(Mission mission, Camera cam, MapCameraInputController cameraInputController)
	{
		this.mission = mission;
        this.tutorialId = "mission:" + mission.symbol;
        TutorialManager.instance.RegisterTutorialID(this.tutorialId, this.button.gameObject);

        InitMarker(mission.marker, mission.marker_icon, cam, cameraInputController);
		
		// Episode 0 reads as Prologue, positive numbers read as numbered episodes, and negative
		// values read as a distress call.
		if(mission.episode >= 0)
		{
			titleTxt.gameObject.SetActive(true);
			titleTxt.text = mission.episode > 0 ? LanguageManager.Get("EpisodeN", mission.episode) : LanguageManager.Get("Prologue");
		}
		else
		{
			titleTxt.gameObject.SetActive(true);
			titleTxt.text = LanguageManager.Get("DistressCall");
		}

		infoTxt.text = mission.episode_title;

		// Shows earned stars over total stars, so 2 of 3 stars shows "2/3".
		completionTxt.text = string.Format("{0}/{1}", mission.stars_earned, mission.total_stars);

		// A state outside these three cases leaves the groups, colours and material as they were.
		switch(mission.state)
		{
		case Mission.State.Unstarted:
			tagGroup.alpha = 1;
			completionGroup.alpha = 0;
			completedIcon.SetVisible(false);
			tagTxt.text = LanguageManager.Get("NewBang");
			button.image.color = currentColor;
			partSystemRenderer.material = particleCurrentMaterial;
			break;
		case Mission.State.Started:
			tagGroup.alpha = 0;
			completionGroup.alpha = 0;
			completedIcon.SetVisible(false);
			button.image.color = currentColor;
			partSystemRenderer.material = particleCurrentMaterial;
			break;
		case Mission.State.Completed:
			tagGroup.alpha = 0;
			completionGroup.alpha = 1;
			completedIcon.SetVisible(true);
			button.image.color = completedColor;
			partSystemRenderer.material = particleCompletedMaterial;
			break;
		}
	}
	
	void InitMarker(Vector2 markerPos, ImageRef markerIcon, Camera cam, MapCameraInputController cameraInputController)
	{
		billboard.UpdatePosition(markerPos, cam, cameraInputController);

		portrait.gameObject.SetActive(true);
		portrait.ImageRef = markerIcon;

		if(partSystemRenderer != null)
		{
			// The particle renderer is moved out of this object into the map's shared dispute
			// cloud root, and is positioned in that root's local space.
			partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
			partSystemRenderer.gameObject.transform.localPosition = new Vector3(markerPos.x, markerPos.y, 0);
		}
		
	}
	
	void OpenMainStoryMission()
	{
        DisputePanel.Open(mission, 0, Quest.MasteryLevel.Standard);
    }
}
