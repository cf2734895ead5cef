/*
 * Holds the title and description texts that the large VIP card fills.
 */
using UnityEngine;
using TMPro;

public class VipBenefitsItemSm : MonoBehaviour
{
	public TextMeshProUGUI benefitsTitleTxt;
	public TextMeshProUGUI benefitsDescTxt;

	public void Set()
	{
	}
}
