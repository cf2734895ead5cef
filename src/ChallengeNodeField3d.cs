/*
 * Places challenge nodes from a fixed pool of grid slots, frames selected challenges with a
 * selector and plays field-wide result effects. ShowChallenges maps each challenge to the slot at
 * its grid position, fills nodeByChallenge and hides unused slots; ShowConflictProgress calls it
 * and then HideUnreachableLines. GetNode, ShowResult and SelectChallenges depend on that map and
 * on the selector scale recorded on the first call. HideUnreachableLines walks the conflict's
 * results to mark finished nodes and to keep only the lines that lead into the still reachable
 * part of the graph. The background renderers take the chosen material, the star tint and the
 * success or failure flashes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using DG.Tweening;

public class ChallengeNodeField3d : MonoBehaviour {
	const int MAX_GRID_WIDTH = 8;
	/// <summary>
	/// Rows per column; both the slot indexes and the selector's per-row scale are based on it.
	/// </summary>
	const int MAX_GRID_HEIGHT = 3;
	/// <summary>
	/// World distance between neighbouring grid cells; the selector is placed at its cell
	/// coordinate times this value.
	/// </summary>
	const float GRID_NODE_SPACING = 20f;
	const float SELECTOR_SPEED = 0.5f;

    [Header("Camera Setup")]
	public Camera nodeFieldCamera;
	public Transform crewSelectMinimumTransform;
	public Transform crewSelectMaximumTransform;
	public Transform conflictTransform;

	[Header("DAG Setup")]
	public ChallengeNode3d[] nodes;
	public Transform selector;
	private bool defaultCameraPositionSet = false;
	/// <summary>
	/// Selector scale for a one-row selection, captured once from the selector's starting scale
	/// with its height divided by the row count.
	/// </summary>
	private Vector3 scalePerChallenge = new Vector3();

	[Header("Background Setup")]
	public Renderer stars;
	public Renderer background;
	public Material[] backgroundMats;


	Dictionary<Conflict.Challenge, ChallengeNode3d> nodeByChallenge;

	void Awake()
	{
		nodeFieldCamera.enabled = false;
	}

	public void SetupBackground(bool starBool = true, string mat = "con_bg_blue") {
		// A null name falls back to the default; FindMaterial falls back to the first listed
		// material when no name matches.
		if (mat == null) mat = "con_bg_blue";
		background.material = FindMaterial (mat);
		if (stars != null)
		{
			// The stars take their tint from the chosen background's _StarColor and are hidden
			// entirely when starBool is false.
			if(starBool) stars.material.SetColor("_TintColor", background.material.GetColor("_StarColor"));
			stars.gameObject.SetActive (starBool);
		}
	}

	public Material FindMaterial(string name) {
		for (int i = 0; i < backgroundMats.Length; i++) {
			if (backgroundMats[i].name == name)
				return backgroundMats [i];
		}

		return backgroundMats [0];
	}

	public void ShowConflictProgress(Conflict.ConflictProgress conflict) {
		ShowChallenges(conflict, conflict.crew);

		HideUnreachableLines (conflict, true);
	}



	public void ShowChallenges(Conflict.ChallengeContainer container, Crew[] crew) {

		if (!defaultCameraPositionSet) {
			defaultCameraPositionSet = true;
			scalePerChallenge = new Vector3(selector.localScale.x, selector.localScale.y / MAX_GRID_HEIGHT, selector.localScale.z);
		}

		nodeByChallenge = new Dictionary<Conflict.Challenge, ChallengeNode3d> ();

		List<ChallengeNode3d> nod = new List<ChallengeNode3d>(nodes);
		for (int i = 0; i < container.Challenges.Count; i++) {
			Conflict.Challenge challenge = container.Challenges [i];
			// Slots are stored column by column, three per column, so a challenge at grid_x 2,
			// grid_y 1 uses nodes[7].
			int index = challenge.grid_x * MAX_GRID_HEIGHT + challenge.grid_y;

			ChallengeNode3d node = nodes [index];
			node.gameObject.SetActive (true);
			node.Init (container, challenge, crew);
			// Removing each used slot leaves only the unused ones in nod, which the loop below
			// deactivates.
			nod.Remove (node);

			nodeByChallenge [challenge] = node;
		}

		for (int i = 0; i < nod.Count; i++) {
			ChallengeNode3d node = nod [i];
			node.gameObject.SetActive (false);
		}
	}

	public void SetConflictCamera(Vector3 basePos, int size) {
		// Shifts the camera left by ten units, half the node spacing, for each column the conflict
		// has fewer than eight; a size of 5 moves it 30 units.
		float displacement = (MAX_GRID_WIDTH - size) * 10f;
		Vector3 newPos = new Vector3 (basePos.x - displacement, basePos.y, basePos.z);
		nodeFieldCamera.transform.position = newPos;
	}

	public void UpdateChallengeIcons(Crew[] crew) {

		for (int i = 0; i < nodes.Length; i++) {
			// Skips slots that were never initialised; slots hidden after an earlier conflict keep
			// their old challenge and are still updated.
			if (nodes [i].challenge != null)
				nodes [i].UpdateIcon(crew);
		}

	}

	public void SelectChallenges(bool animate, params Conflict.Challenge[] challenges) {
		// An empty selection hides the selector instead of moving it.
		if (challenges.Length > 0) {
			selector.gameObject.SetActive (true);
			//find out leftmost, uppermost position, and rightmost, bottommost position
			//of the selected challenges
			//then move selector to top-left corner and scale the selector to accommodate
			//all the challenges.
			float left = challenges [0].grid_x;
			float top = challenges [0].grid_y;
			float right = challenges [0].grid_x;
			float bottom = challenges [0].grid_y;
			// Builds the bounding box of the selected cells; for example, cells (1,0) and (3,2)
			// give a width of 3 and a height of 3.
			for (int i = 1; i < challenges.Length; i++) {
				Conflict.Challenge c = challenges [i];
				left = Mathf.Min (c.grid_x, left);
				right = Mathf.Max (c.grid_x, right);
				top = Mathf.Min (c.grid_y, top);
				bottom = Mathf.Max (c.grid_y, bottom);
			}
			float width = right - left + 1;
			float height = bottom - top + 1;

			// Only the height follows the selection; the x scale is fixed at 1 and the depth comes
			// from the captured scale.
			Vector3 scale = new Vector3 (1, scalePerChallenge.y * height, scalePerChallenge.z);
			float moveX = left + (width - 1) / 2;
			float moveY = top + (height - 1) / 2;
			// Flips the row so that row 0 sits furthest along -z; for the example, the box centre
			// (2,1) gives a moveY of 1 and a position of (40, 0, -20).
			moveY = MAX_GRID_HEIGHT - moveY - 1;
			Vector3 pos = new Vector3(moveX * GRID_NODE_SPACING, 0, moveY * -GRID_NODE_SPACING);
			if (animate) {
				// Larger selections move faster: a box 3 cells wide takes 0.5 / 3 seconds.
				float time = SELECTOR_SPEED / Mathf.Max(width, height);
				DOTween.To (() => selector.localPosition, x => selector.localPosition = x, pos, time);
				DOTween.To (() => selector.localScale, x => selector.localScale = x, scale, time);
			} else {
				selector.localPosition = pos;
				selector.localScale = scale;
			}
		} else
			selector.gameObject.SetActive (false);
	}

	//make sure the trail from current position to future positions are hidden,
	//including the result node itself (assume no backtracking).
	public void HideUnreachableLines(Conflict.ConflictProgress conflict, bool showResults) {

		// After the loop, result holds the last result; prevChallenge gets only the challenges
		// whose result has a crew assigned (crew not 0).
		Conflict.ChallengeResult result = null;
		HashSet<Conflict.Challenge> prevChallenge = new HashSet<Conflict.Challenge>();
		for (int i = 0; i < conflict.results.Count; i++) {
			result = conflict.results [i];
			if (result.crew != 0)
				prevChallenge.Add (result.GetChallenge ());
		}

		HashSet<Conflict.Challenge> challenges = new HashSet<Conflict.Challenge> ();
		// The reachable set holds every descendant of the last result's challenge, plus that
		// challenge itself when its result has no crew.
		CompileFutureChallengesRecursive(result.GetChallenge(), challenges, result.crew == 0);
		for (int i = 0; i < nodes.Length; i++) {
			ChallengeNode3d node = nodes [i];
			Conflict.Challenge challenge = node.challenge;
			if (challenge == null) continue;
			// Reachable nodes are left untouched here.
			if (challenges.Contains (challenge))
				continue;
			// Challenges already played show their result and are marked complete when showResults
			// is set.
			if (prevChallenge.Contains (challenge) && showResults) {
				Conflict.ChallengeResult r = conflict.FindResultById (challenge.id);
				node.ShowResult (r);
				node.SetSelected (false);
			}

			for (int j = 0; j < challenge.childChallenges.Count; j++) {
				Conflict.Challenge child = challenge.childChallenges [j];
				if (challenges.Contains (child)) {
					// A line into the reachable part is shown only when this node was already
					// played.
					node.SetLineToChildVisible (child, prevChallenge.Contains(challenge) || challenges.Contains (challenge));
				} else {
					// A line between two played challenges is shown in the complete colour; every
					// other such line is hidden.
					node.SetLineToChildColor (child, prevChallenge.Contains(challenge)  && prevChallenge.Contains(child), node.completeLineColor);
				}
			}
		}
	}

	public void ShowResult(Conflict.ChallengeResult result) {

		ChallengeNode3d node = GetNode (result.GetChallenge ());
		node.ShowResult (result);
		node.SetSelected (false);

		StartCoroutine(ResultBackgroundFX(result.success));
	}

	public IEnumerator ResultBackgroundFX(bool success)
	{
		if (success) {
			// Flashes the success or failure alpha up to 0.5 in 0.3 seconds, then, after the wait,
			// fades it back to 0 over one second.
			background.material.DOFloat (0.5f, "_SuccessAlpha", 0.3f);
			yield return new WaitForSeconds (0.3f);
			background.material.DOFloat (0f, "_SuccessAlpha", 1f);
		} else {
			background.material.DOFloat (0.5f, "_FailureAlpha", 0.3f);
			yield return new WaitForSeconds (0.3f);
			background.material.DOFloat (0f, "_FailureAlpha", 1f);
		}
	}

	public ChallengeNode3d GetNode(Conflict.Challenge challenge) {
		// Throws KeyNotFoundException for a challenge that was not passed to the latest
		// ShowChallenges.
		return nodeByChallenge [challenge];
	}

	public ChallengeNode3d FindNodeById(int id) {
		// Linear search over the slots; returns null when no initialised slot has the id.
		for (int i = 0; i < nodes.Length; i++)
			if (nodes [i].challenge != null && nodes [i].challenge.id == id)
				return nodes [i];
		return null;
	}

	private void CompileFutureChallengesRecursive(Conflict.Challenge challenge, HashSet<Conflict.Challenge> challenges, bool addSelf) {
		// Depth-first walk that adds every descendant; the HashSet drops duplicates where paths
		// rejoin, and the start node is added only when addSelf is set.
		if (addSelf)
			challenges.Add (challenge);
		for (int i = 0; i < challenge.childChallenges.Count; i++) {
			CompileFutureChallengesRecursive (challenge.childChallenges [i], challenges, true);
		}
	}
}
