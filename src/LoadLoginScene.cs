using UnityEngine;
using System.Collections;

public class LoadLoginScene : MonoBehaviour
{
	public string levelName = "Login"; 		//name of the scene to load

	// Use this for initialization
	void Start () 
	{
		StartCoroutine(StartLoadAsync());
	}

	//this is a simple coroutine to asynchronously load a scene
	IEnumerator StartLoadAsync()
	{
		AsyncOperation async = Application.LoadLevelAdditiveAsync(levelName);
		yield return async;

        Destroy(gameObject);
	}
}
