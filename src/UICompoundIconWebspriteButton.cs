/*
 * Exposes a button's parts so other code can fill them in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RequireComponent guarantees that Awake finds a CanvasGroup to store in Group.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UICompoundIconWebspriteButton : MonoBehaviour
{
	public CanvasGroup Group { get; private set; }
	public Button Button;
	public TextMeshProUGUI Title;
	public WebSprite Icon;
	public RewardScrollView rewardsView;

	private void Awake()
	{
		Group = GetComponent<CanvasGroup>();
	}
}
