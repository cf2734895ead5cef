/*
 * About once a second, checks the account's crew and shuttles for timers that have run out and
 * sends one server request for each finished item. An item's id stays in a pending list while its
 * request is in flight, so later polls don't send it again. The id is removed on success or error,
 * so an item that is still complete can be retried.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompletionPoller : MonoBehaviour
{
	const float UPDATE_INTERVAL = 1f;

	Character character;
	float time;
	readonly List<int> pendingExpirations = new List<int>();
	readonly List<int> pendingShuttleExpirations = new List<int>();

	// Use this for initialization
	void Start()
	{
		character = Account.Instance.character;
	}

	// Update is called once per frame
	void Update()
	{
		time += Time.deltaTime;
		if (time > UPDATE_INTERVAL)
		{
			// Resetting to zero instead of subtracting the interval drops the overshoot, so polls
			// come slightly more than a second apart.
			time = 0;
			CheckCrew();
			CheckShuttles();
		}
	}

	void CheckCrew() {
		var crew = character.crew;
		for(int i = 0; i < crew.Count; ++i) {
			var candidate = crew[i];
			if (candidate.expiration.IsComplete && !pendingExpirations.Contains(candidate.id)) {
				DoExpiration(candidate.id);
			}
		}
	}

	void CheckShuttles() {
		for (int i = 0; i < character.shuttle_adventures.Count; ++i) {
			var adventure = character.shuttle_adventures[i];
			for (int j = 0; j < adventure.shuttles.Count; ++j) {
				var candidate = adventure.shuttles[j];
				if (candidate.expires_in.IsComplete && !pendingShuttleExpirations.Contains(candidate.id)) {
					pendingShuttleExpirations.Add(candidate.id);
					ShuttleMessages.Update(candidate.id, response => {
						pendingShuttleExpirations.Remove(candidate.id);
					}, response => { pendingShuttleExpirations.Remove(candidate.id); ErrorPanel.DoStandardError(response); });
				}
			}
		}
	}

	void DoExpiration(int id) {
		pendingExpirations.Add(id);
		ItemMessages.ExpireCrew(id, response =>
		{
			pendingExpirations.Remove(id);
		}, response =>
		{
			pendingExpirations.Remove(id);
			ErrorPanel.DoStandardError(response);
		});
	}
}
