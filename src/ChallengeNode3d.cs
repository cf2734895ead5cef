/*
 * Drives the look of one grid node in a conflict's challenge field. Init binds a challenge, picks
 * an end or middle disc, shows only the connector lines to its children and sets the icon. Later
 * calls tint the discs and the selection circle, show results, toggle a modifier arrow and fade a
 * reward star. Init must run before the other methods, because it sets the challenge, the
 * isEndPoint flag that FadeDiscs reads and the linesByChild map that the line methods look up.
 * Several effects run as coroutines that wait for the clip lengths returned by
 * AnimationAssistantDirector.PlayClip.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Represents a node in the challenge field that organizes all challenges
/// visually for Conflicts
/// </summary>
public class ChallengeNode3d : MonoBehaviour {
	/// <summary>
	/// One disc variant; FadeDiscs tweens the colour of every glow renderer of whichever disc is
	/// active.
	/// </summary>
	[System.Serializable]
	public class Disc {
		public GameObject go;
		public Renderer[] glows;
	}

	[System.Serializable]
	public class NodeArrow {
		public int diff;
		public Animation anim;
		[Header("Arrow Parts")]
		public SpriteRenderer[] parts;
	}

	[System.Serializable]
	public class RewardStar
	{
		public AnimationAssistantDirector animAD;
		public Renderer rend;
	}

	[Header("Node Visuals")]
	public Disc discEnd;
	public Disc discMiddle;
	public Renderer selectionCircle;
	public SpriteRenderer icon;
	public Sprite lockedIcon;

	[Header("Global Visual Settings")]
	public Color positiveModifierColor;
	public Color negativeModifierColor;
	public Color completeLineColor;
	public Color discEmptyColor;
	public Color discActiveColor;
	public Color discSuccessColor;
	public Color discFailureColor;
	/// <summary>
	/// Indexed by a child's grid_y to colour the line leading to that child.
	/// </summary>
	public Color[] rowColors;

	[Header("Anim AD")]
	public AnimationAssistantDirector animAD;

	[Header("Component Visuals")]
	public GameObject[] lines;
	public NodeArrow nodeArrow;
	public RewardStar rewardStar;

	[Header("Particle FX")]
	public ParticleSystem successParticle;
	public ParticleSystem failureParticle;
	public ParticleSystem jackpotParticle;



	[HideInInspector]
	public Conflict.Challenge challenge;
	/// <summary>
	/// Guards Complete so the icon rotation reset happens only once per Init.
	/// </summary>
	private bool completed = false;
	/// <summary>
	/// Maps each child challenge to the connector line drawn toward it; children on the same row
	/// share one line object.
	/// </summary>
	Dictionary<Conflict.Challenge, GameObject> linesByChild;
	/// <summary>
	/// True when the challenge has no parents or no children; set by Init and read by FadeDiscs to
	/// pick the disc.
	/// </summary>
	bool isEndPoint;

	public void Init(Conflict.ChallengeContainer container, Conflict.Challenge challenge, Crew[] crew)
	{
		this.challenge = challenge;
		isEndPoint = challenge.parentChallenges.Count == 0 || challenge.childChallenges.Count == 0;
		if (discEnd != null)
			discEnd.go.SetActive (isEndPoint);
		if (discMiddle != null)
			discMiddle.go.SetActive (!isEndPoint);
		// The star starts hidden; the coroutine below either enables it and plays the fade-in, or
		// plays the fade-out and keeps it hidden.
		if (rewardStar != null)
			rewardStar.rend.enabled = false;

		StartCoroutine(ShowHasReward(challenge.critical != null && !challenge.critical.claimed));

		List<GameObject> lns = new List<GameObject>();
		linesByChild = new Dictionary<Conflict.Challenge, GameObject>();
		for (int i = 0; i < challenge.children.Count; i++) {
			// Find the relevant node and its direction from the top -> bottom
			int childId = challenge.children[i];
			Conflict.Challenge child = container.FindChallengeById(childId);
			// The line index is the row offset plus two, so a child in the same row uses lines[2],
			// a child one row down (grid_y 0 to 1) uses lines[3], and one row up uses lines[1].
			int diff = 2 + (child.grid_y - challenge.grid_y);

			GameObject line = lines [diff];
			SpriteRenderer[] sprites = line.GetComponentsInChildren<SpriteRenderer> (true);
			for (int j = 0; j < sprites.Length; j++)
				sprites [j].color = rowColors [child.grid_y];
			lns.Add (lines[diff]);
			linesByChild [child] = lines [diff];
		}

		// Shows only the lines chosen for some child and hides the rest, so a reused node drops
		// lines left over from an earlier Init.
		for (int i = 0; i < lines.Length; i++) {
			GameObject line = lines [i];
			line.SetActive (lns.IndexOf(line) != -1);
		}

		//Updates the icon on each node to one of two possible icons
		UpdateIcon(crew);

		icon.color = Color.white;
		completed = false;
		// Must follow the isEndPoint assignment above, because FadeDiscs picks the disc from it;
		// both discs and the circle start black.
		FadeDiscs (Color.black);
		SelectionColor (Color.black);

		// Hides the modifier arrow parts once the zero-length wait ends.
		StartCoroutine(EnableModifier (false));
	}

	//Updates the icon on each node to one of two possible icons
	public void UpdateIcon(Crew[] crew) {

		//There are no locks on this node
		if (challenge.locks.Count == 0) {
			ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel> ();
			icon.sprite = conflictPanel.FindSkillIcon (challenge.skill.ToString());
		}
		//There is at least one lock on the node
		else {
			icon.sprite = lockedIcon;

			//crew is the challengeAssignment array of crewmember ids, corresponding to the
			//challenge indexes on the node
			ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel> ();
			// The locked icon stays unless at least one assigned crew member clears every lock,
			// which GetLockDescription signals by returning null; the first such member ends the
			// search.
			for (int i = 0; i < crew.Length; i++) {
				//if there is a crew member on the challenge
				if (crew [i] != null) {
					//and the crew member passes all the locks
					if (challenge.GetLockDescription (crew [i]) == null) {
						//Show the skill icon
						icon.sprite = conflictPanel.FindSkillIcon (challenge.skill.ToString());
						break;
					}
				}
			}
		}
	}

	public void SetSelected(bool selected) {
		// Selecting brightens the disc and loops the in-use clip; deselecting only marks the node
		// complete and leaves the disc colours as they are.
		if (selected) {
			FadeDiscs (discActiveColor);
			animAD.PlayClip("node", "in_use", 1f, WrapMode.Loop, false);
		} else {
			Complete ();
		}
	}

	public void ShowResult(Conflict.ChallengeResult result) {
		if (result.success) {
			if (successParticle != null) successParticle.Play();
			FadeDiscs(discSuccessColor);
			SelectionColor (discSuccessColor);
		} else {
			if (failureParticle != null) failureParticle.Play();
			FadeDiscs(discFailureColor);
			SelectionColor (discFailureColor);
		}

		// Plays after the result colours are set; ClampForever holds the clip on its last frame.
		animAD.PlayClip("node","start", 1f, WrapMode.ClampForever, false);
		Complete();
	}

	public void SelectionColor(Color col) {
		// Both shader colours get the same value, so the circle shows one flat colour; Init uses
		// black as the idle state.
		selectionCircle.material.SetColor ("_MainColor", col);
		selectionCircle.material.SetColor ("_NearColor", col);
	}

	public IEnumerator ShowHasReward(bool bHasReward)
	{
		// The renderer is enabled before the fade-in so it is visible while the clip plays. It is
		// disabled only after the fade-out's duration has passed, so the fade can be seen.
		if(bHasReward)
		{
			rewardStar.rend.enabled = bHasReward;
			yield return new WaitForSeconds(rewardStar.animAD.PlayClip("star", "star_fadein", 1f, WrapMode.ClampForever, false));
		}
		else{
			yield return new WaitForSeconds(rewardStar.animAD.PlayClip("star" ,"star_fadeout" ,1f, WrapMode.ClampForever, false));
			rewardStar.rend.enabled = bHasReward;
		}
	}

	private void Complete() {
		if (!completed) {
			completed = true;
			// Resets the icon holder's rotation to identity the first time the node completes;
			// later calls change nothing until Init clears the flag.
			icon.transform.parent.transform.rotation = Quaternion.Euler (Vector3.zero);
		}
	}

	public void SetLineToChildVisible(Conflict.Challenge child, bool visible) {
		// Children without a recorded line are ignored rather than throwing.
		if (linesByChild.ContainsKey (child)) {
			linesByChild [child].SetActive (visible);
		}
	}

	public void SetLineToChildColor(Conflict.Challenge child, bool visible, Color color) {
		if (linesByChild.ContainsKey (child)) {
			linesByChild [child].SetActive (visible);
			// Colour is applied only when the line is shown; a hidden line keeps its old colour.
			if (visible) {
				SpriteRenderer[] sprites = linesByChild [child].GetComponentsInChildren<SpriteRenderer> (true);
				for (int j = 0; j < sprites.Length; j++)
					sprites [j].color = color;
			}
		}
	}

	public void ShowModifier(bool positive)
	{
		// Enables the arrow parts after the zero-length wait, then plays the start clip with the
		// in-use clip queued behind it.
		StartCoroutine(EnableModifier (true));
		nodeArrow.anim.Play ("modifier_start");
		nodeArrow.anim.PlayQueued ("modifier_in_use");
		if (positive) {
			for (int i = 0; i < nodeArrow.parts.Length; i++)
				nodeArrow.parts [i].color = positiveModifierColor;
		} else {
			for (int i = 0; i < nodeArrow.parts.Length; i++)
				nodeArrow.parts [i].color = negativeModifierColor;
		}
	}

	public void HideModifier() {
		nodeArrow.anim.Play ("modifier_end");
		// Waits the full length of the end clip before disabling the parts, so the closing
		// animation stays visible.
		StartCoroutine (EnableModifier (false, nodeArrow.anim.GetClip ("modifier_end").length));
	}

	/// <summary>
	/// Sets the enabled flag of every arrow part after the delay; callers pass either zero or a
	/// clip length.
	/// </summary>
	private IEnumerator EnableModifier(bool test, float delay = 0f) {
		yield return new WaitForSeconds (delay);
		for (int i = 0; i < nodeArrow.parts.Length; i++)
			nodeArrow.parts [i].enabled = test;
	}

	public void FadeDiscs(Color col, float dur = 0.25f) {
		// Only the disc chosen in Init is tinted; the hidden disc's glows are left alone.
		if (isEndPoint) {
			for (int i = 0; i < discEnd.glows.Length; i++)
				discEnd.glows [i].material.DOColor (col, dur);
		} else {
			for (int i = 0; i < discMiddle.glows.Length; i++)
				discMiddle.glows [i].material.DOColor (col, dur);
		}
	}

	public IEnumerator JackpotFX() {
		if (jackpotParticle != null) jackpotParticle.Play();

		// Waits for the star's fade-out clip before hiding the star, matching the hide path of
		// ShowHasReward.
		yield return new WaitForSeconds(rewardStar.animAD.PlayClip("star" ,"star_fadeout" ,1f, WrapMode.ClampForever, false));
		rewardStar.rend.enabled = false;
	}
}
