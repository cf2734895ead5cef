using UnityEngine;


public class AnimEventScript : MonoBehaviour
{

	//these are just to spawn particles at points as they are playing an animation
	private void PlayParticles(GameObject obj)
	{
		Instantiate(obj,this.transform.position,Quaternion.Euler(0,0,0));
	}
}
