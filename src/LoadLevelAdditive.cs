/*
 * On start, loads the scene named LevelName additively into the current one. By default this runs
 * asynchronously in a coroutine that logs when loading completes; when Async is false it loads
 * synchronously.
 */
using System.Collections;
using UnityEngine;

public class LoadLevelAdditive : MonoBehaviour {
    public string LevelName = null;
    public bool Async = true;

	private void Start () 
    {
        if (Async)
        {
            Debug.Log("Loading async level");
            StartCoroutine("StartLoadAsync");
        }
        else
        {
            StartLoad();
        }
	}

    private IEnumerator StartLoadAsync()
    {
        AsyncOperation async = Application.LoadLevelAdditiveAsync(LevelName);
        yield return async;
        Debug.Log("Loading complete");
    }

    private void StartLoad()
    {
        Application.LoadLevelAdditive(LevelName);
    }
}
