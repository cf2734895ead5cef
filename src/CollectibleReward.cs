/*
 * Moves a clickable reward. Display sends it out by an offset over showDuration, a click flies it
 * to the collect target over collectDuration, and arriving there fires the collected trigger.
 * Update interpolates by elapsed time from the values AnimateTo stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectibleReward : MonoBehaviour
{
	public float showDuration = 2f;
	public float collectDuration = 0.5f;
	public Animator animator;
	public Button button;

	private bool collected = false;
	private Transform collectTarget;

	private float startTime;
	private float movementTime;
	private Vector3 startingPosition;
	private Vector3 targetPosition;
	private string triggerOnTargetReached;

	void Start()
	{
		button.onClick.AddListener (() => Collect());
	}

	void Update()
	{
		if (transform.position != targetPosition)
		{
			// Vector3.Lerp clamps the fraction, so the object lands exactly on the target once the
			// time is up, and the trigger branch runs on the next frame.
			float fracJourney = (Time.time - startTime) / movementTime;
			transform.position = Vector3.Lerp(startingPosition, targetPosition, fracJourney);
		}
		else if (triggerOnTargetReached != null)
		{
			animator.SetTrigger (triggerOnTargetReached);
			triggerOnTargetReached = null;
		}
	}

	public void Display(float deltaX, float deltaY, Transform collectTarget)
	{
		this.collectTarget = collectTarget;
		animator.SetTrigger ("nodereward");
		collected = false;
		targetPosition = transform.position;
		AnimateTo (new Vector3(transform.position.x + deltaX, transform.position.y + deltaY, transform.position.z), showDuration);
	}

	public void Collect()
	{
		// Only the first click after each Display moves the reward.
		if (!collected)
		{
			collected = true;
			AnimateTo (collectTarget.position, collectDuration);
			triggerOnTargetReached = "collected";
		}
	}

	private void AnimateTo(Vector3 worldPosition, float duration)
	{
		startingPosition = transform.position;
		targetPosition = worldPosition;
		startTime = Time.time;
		movementTime = duration;
	}
}
