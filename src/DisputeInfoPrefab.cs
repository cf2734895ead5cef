/*
 * Shows one dispute marker on the sector map, either for a live dispute or for a finished one
 * taken from the character's history. The matching Init overload places the billboard, moves the
 * particle cloud under the map's shared root, and sets the labels, colors and icons. Both buttons
 * lead to OpenDispute, which opens whichever of the two records was set. A live marker's look and
 * click behaviour come from CurrentSpriteType, which is evaluated again on each click. A live
 * dispute also registers a tutorial id, and OnDestroy deregisters it.
 */
using static Quest;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DisputeInfoPrefab : MonoBehaviour {
    /// <summary>
    /// CurrentSpriteType never returns completed, and Init's switch has no case for it. The history
    /// overload sets the finished look directly instead of going through this enum.
    /// </summary>
    public enum SpriteType {
        unstarted,
        in_progress,
        resolvable,
        completed
    }
    public SectorMapBillboard billboard;
    public Button button;
    public Button replayButton;
    public Color currentColor;
    public Material particleCurrentMaterial;
    public Color completedColor;
    public Material particleCompletedMaterial;
    public WebSprite portrait;
    public WebSprite factionIcon;
    public Renderer partSystemRenderer;
    public CanvasGroup tagGroup;
    public TextMeshProUGUI tagTxt;
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI infoTxt;
    public TextMeshProUGUI episodeNumberTxt;
    public CanvasGroup activeGroup;
    public CanvasGroup completionGroup;
    public TextMeshProUGUI completionTxt;
    /// <summary>
    /// Only one of dispute and history is expected to be set, depending on which Init overload ran.
    /// OpenDispute checks dispute first.
    /// </summary>
    private Dispute dispute;
    private Dispute.History history;
    /// <summary>
    /// Only the dispute overload sets this, so OnDestroy deregisters only for live disputes.
    /// </summary>
    private string tutorialId;

    private void Start() {
        button.onClick.AddListener(OpenDispute);
        replayButton.onClick.AddListener(OpenDispute);
    }

    private void OnDestroy() {
        // exists is checked before instance is touched, so a marker destroyed when no manager is
        // present simply skips deregistering.
        if (!string.IsNullOrEmpty(tutorialId) && TutorialManager.exists) {
            TutorialManager.instance.DeregisterTutorialID(tutorialId);
        }
    }

    public void Init(Dispute dispute, Camera cam, MapCameraInputController cameraInputController) {
        // Once a dispute is set, any later call is ignored, so registration and reparenting happen
        // only once per marker. The history overload has no such guard.
        if (this.dispute != null) {
            return;
        }
        this.dispute = dispute;
        // An episode of zero or below shows the prologue title. For example, episode 3 formats
        // EpisodeN with 3.
        titleTxt.text = dispute.episode <= 0 ? LanguageManager.Get("Prologue") : LanguageManager.Get("EpisodeN", (object)dispute.episode);
        infoTxt.text = dispute.name;
        tutorialId = "dispute:" + dispute.symbol;
        TutorialManager.instance.RegisterTutorialID(tutorialId, button.gameObject);
        billboard.UpdatePosition(new Vector2(dispute.marker.x, dispute.marker.y), cam, cameraInputController);
        if (partSystemRenderer != null) {
            // The renderer is reparented under the map's shared disputeCloudRoot and placed at the
            // marker coordinates in that root's local space. After this it no longer follows this
            // prefab's transform.
            partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
            partSystemRenderer.gameObject.transform.localPosition = new Vector3(dispute.marker.x, dispute.marker.y, 0f);
        }
        switch (CurrentSpriteType()) {
            case SpriteType.unstarted:
                tagGroup.alpha = 1f;
                completionGroup.SetVisible(false);
                tagTxt.text = LanguageManager.Get("NewBang");
                button.image.color = currentColor;
                if (partSystemRenderer != null) {
                    partSystemRenderer.material = particleCurrentMaterial;
                }
                portrait.gameObject.SetActive(true);
                portrait.ImageRef = dispute.marker_icon;
                factionIcon.gameObject.SetActive(false);
                break;
            case SpriteType.in_progress:
                tagGroup.alpha = 1f;
                completionGroup.SetVisible(false);
                button.image.color = currentColor;
                if (partSystemRenderer != null) {
                    partSystemRenderer.material = particleCurrentMaterial;
                }
                portrait.gameObject.SetActive(true);
                portrait.ImageRef = dispute.marker_icon;
                // The tag text is filled only when FirstMission delivers the mission, so until
                // then it keeps whatever text the prefab had. The null check stops the callback
                // from writing to a missing label.
                dispute.FirstMission(delegate(Mission firstMission) {
                    // The resolution mission may be null. GetDisputeCompletionString reads it only
                    // when it is present.
                    Mission secondMission = dispute.GetResolutionMission();

                    if (tagTxt != null) {
                        tagTxt.text = GetDisputeCompletionString(firstMission, secondMission);
                    }
                });
                factionIcon.gameObject.SetActive(false);
                break;
            case SpriteType.resolvable:
                tagGroup.alpha = 1f;
                completionGroup.SetVisible(false);
                tagTxt.text = LanguageManager.Get("DisputeVictoryAvailable");
                button.image.color = currentColor;
                portrait.gameObject.SetActive(true);
                portrait.ImageRef = dispute.marker_icon;
                if (partSystemRenderer != null) {
                    partSystemRenderer.material = particleCurrentMaterial;
                }
                factionIcon.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Finished disputes hide the active group and the tag, show the episode number and stars as
    /// earned over total (for example "2/3"), and swap the portrait for the faction icon.
    /// </summary>
    public void Init(Dispute.History history, Camera cam, MapCameraInputController cameraInputController) {
        this.history = history;
        billboard.UpdatePosition(new Vector2(history.marker.x, history.marker.y), cam, cameraInputController);
        episodeNumberTxt.text = history.episode.ToString();
        activeGroup.SetVisible(false);
        tagGroup.alpha = 0f;
        completionGroup.SetVisible(true);
        completionTxt.text = $"{history.starsEarned}/{history.totalStars}";
        if (partSystemRenderer != null) {
            partSystemRenderer.material = particleCompletedMaterial;
            partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
            partSystemRenderer.gameObject.transform.localPosition = new Vector3(history.marker.x, history.marker.y, 0f);
        }
        portrait.gameObject.SetActive(false);
        factionIcon.gameObject.SetActive(true);
        // With a faction_id of zero or below, the icon keeps the prefab's image.
        if (history.faction_id > 0) {
            factionIcon.ImageRef = Account.Instance.character.FindFactionById(history.faction_id).icon;
        }
    }

    private string GetDisputeCompletionString(Mission mission, Mission extraMission = null) {
        int completed = 0;
        int total = 0;
        // Both missions write into the same pair of ref counters, which start at zero. The text
        // therefore reflects whatever GetCompletion leaves in them after one or two calls.
        mission.GetCompletion(ref completed, ref total);

        if (extraMission != null)
            extraMission.GetCompletion(ref completed, ref total);

        return LanguageManager.Get("DisputeXofYCompleted", completed, total);
    }

    /// <summary>
    /// The state is read again at click time, so a dispute started after Init skips the intro
    /// confirmation. Every path opens at index 0 with Standard mastery.
    /// </summary>
    private void OpenDispute() {
        if (dispute != null) {
            if (CurrentSpriteType() == SpriteType.unstarted) {
                MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext {
                    speakerImage = dispute.intro.portrait,
                    speakerName = dispute.intro.speaker_name,
                    text = dispute.intro.text,
                    confirmText = dispute.intro.response ?? "Engage",
                    onConfirm = delegate {
                        DisputePanel.Open(dispute, 0, MasteryLevel.Standard);
                    },
                    voiceOverBundle = dispute.intro.voice_over_bundle
                });
            } else {
                DisputePanel.Open(dispute, 0, MasteryLevel.Standard);
            }
        } else if (history != null) {
            DisputePanel.Open(history, 0, MasteryLevel.Standard);
        }
    }

    /// <summary>
    /// A missing or unstarted dispute is unstarted. A started one is resolvable only if it can
    /// resolve, has no resolution mission and has no quest; otherwise it is in_progress. For
    /// example, started and resolvable but with a resolution mission present gives in_progress.
    /// </summary>
    private SpriteType CurrentSpriteType() {
        if (dispute != null && dispute.IsStarted()) {
            Mission resolutionMission = dispute.GetResolutionMission();
            if (dispute.CanResolve() && resolutionMission == null && !dispute.HasQuest()) {
                return SpriteType.resolvable;
            }

            return SpriteType.in_progress;
        }

        return SpriteType.unstarted;
    }
}
