/*
 * Moves a card toward a target Transform and then shrinks it away, driven each frame from Update
 * as a small state machine. AnimateTo enters MOVING, MOVING passes to SHRINKING when its timer
 * reaches zero, and SHRINKING deactivates the object and returns to IDLE. When it finishes, the
 * card's position and scale are restored so it can be reused from its original place.
 */
using UnityEngine;


public class ChallengeCrewCard : MonoBehaviour
{
    public enum AnimationState {
        IDLE, MOVING, SHRINKING };

    public float secondsToMove = 0.8f;
    public float secondsToShrink = 0.3f;

    Transform targetTransform;
    Vector3 startingPosition;
    float targetScale;

    AnimationState animationState = AnimationState.IDLE;
    float animationSecondsRemaining;

    
	
	// Update is called once per frame
	void Update()
	{
        switch (animationState)
        {
            case AnimationState.MOVING:
                {
                    animationSecondsRemaining = Mathf.Clamp(animationSecondsRemaining - Time.deltaTime, 0, secondsToMove);
                    // Sine easing slows the card as it nears the target: with secondsToMove 0.8
                    // and 0.4 seconds elapsed, progress is sin(pi/4), about 0.71.
                    float percentComplete = Mathf.Sin(Mathf.PI/2 * (secondsToMove - animationSecondsRemaining) / secondsToMove);
                    // The target's position is read on every frame, so the card follows the target
                    // if it moves.
                    transform.position = Vector3.Lerp(startingPosition, targetTransform.position, percentComplete);
                    if (animationSecondsRemaining == 0)
                    {
                        animationState = AnimationState.SHRINKING;
                        animationSecondsRemaining = secondsToShrink;
                    }
                    break;
                }
            case AnimationState.SHRINKING:
                {
                    animationSecondsRemaining = Mathf.Clamp(animationSecondsRemaining - Time.deltaTime, 0, secondsToShrink);
                    // The shrink is linear from 1 to 0: with 0.15 of 0.3 seconds left, x and y
                    // scale are 0.5 while z stays 1.
                    float scale = (animationSecondsRemaining / secondsToShrink);
                    transform.localScale = new Vector3(scale, scale, 1f);
                    if (animationSecondsRemaining == 0)
                    {
                        animationState = AnimationState.IDLE;
                        gameObject.SetActive(false);
                        //doesn't matter where we're animating back to, just in using this anymore so put it back to where it belongs
                        transform.position = startingPosition;
                        transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
	}

    public void AnimateTo(Transform target)
    {
        startingPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        targetTransform = target;
        animationState = AnimationState.MOVING;
        animationSecondsRemaining = secondsToMove;
    }

    public bool IsAnimating()
    {
        return (animationState != AnimationState.IDLE);
    }
}
