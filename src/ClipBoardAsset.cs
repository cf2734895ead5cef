/*
 * Asset holding one designation and its named animation clips.
 */
using UnityEngine;

[System.Serializable]
public class ClipBoardAsset : ScriptableObject
{
	[System.Serializable]
	public class Data
	{
		public string name;
		public AnimationClip clip;
	}

	public string ClipDesignation;
	public Data[] Clips;
}
