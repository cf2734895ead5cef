/*
 * Copies the inspector value onto this object's Renderer sorting order at Awake.
 */
using UnityEngine;

public class SortOrder : MonoBehaviour
{
	public int sortOrder;

	void Awake()
	{
		GetComponent<Renderer>().sortingOrder = sortOrder;
	}
}
