/*
 * Runs one repeating daily refresh. StartDailyRefreshTimer asks the server for the
 * "global_daily_reset" timer. A coroutine on a lazily created, persistent singleton then polls
 * once a second until that countdown completes. It then calls the handler and asks the server
 * again for the next period.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;

namespace TalreRia {
	public sealed class GlobalGameTimer : ISerializable {
		public string name;
		public long millisecsUTC;
		public Timestamp secsTillFire;
		public long secsInPeriod;
	
		public void Serialize(IStreamSerializer s) {
			s.Serialize("name", ref name);
			s.Serialize("nextFire", ref millisecsUTC);
			s.SerializeTimestamp( "secsTillFire", ref secsTillFire );
			s.Serialize("secsInPeriod", ref secsInPeriod);
		}
	}
		
	public class GlobalGameTimerUtils : MonoBehaviour {
		private Coroutine _refreshCoroutine = null;

		private static GlobalGameTimerUtils sInstance = null;
		public static GlobalGameTimerUtils Instance {
			get {
				if(sInstance == null)
				{
					// Created on first access and kept across scene loads, so the countdown is not
					// lost when scenes change.
					sInstance = new GameObject("GlobalGameTimerUtils").AddComponent<GlobalGameTimerUtils>() as GlobalGameTimerUtils;

					/* NOTE: Unfortunately we cannot mark instance (or any of its GameObject ancestors) with HideFlags.DoNotSave
					 * That flag has the side effect of breaking play mode. 
					 */
					DontDestroyOnLoad(sInstance.gameObject);
				}
				return sInstance;
			}
		}

		public void StartDailyRefreshTimer(Action refreshHandler)
		{
			// Cancelling first means a second call replaces the old countdown instead of running
			// alongside it.
			CancelRefreshCoroutine();
			GameTimerMessages.GetTimer("global_daily_reset", (Response response) =>
			{
				GlobalGameTimerResponse globalGameTimerResponse = new GlobalGameTimerResponse();
				response.DeserializeInto(globalGameTimerResponse);
				// Must be set before the coroutine starts, because its loop ends as soon as this
				// flag is false.
				checkRunning = true;
				_refreshCoroutine = StartCoroutine(RefreshInSecs(globalGameTimerResponse.timer.secsTillFire, refreshHandler));
			}, null);
		}

		private bool checkRunning = false;

		private void CancelRefreshCoroutine()
		{
			if(_refreshCoroutine != null)
			{
				StopCoroutine(_refreshCoroutine);
				checkRunning = false;
				_refreshCoroutine = null;
			}
		}

		private IEnumerator RefreshInSecs(Timestamp seconds, Action refreshHandler)
		{
			while (checkRunning) {
				yield return Yielders.Seconds(1);
				// When the countdown completes, the handler runs once and a fresh server request
				// schedules the next period.
				if( seconds.IsComplete ) {
					CancelRefreshCoroutine();
					refreshHandler();
					StartDailyRefreshTimer(refreshHandler);
				}
			}
		}
	}

	public sealed class GlobalGameTimerResponse : ISerializable {
		public GlobalGameTimer timer;

		public void Serialize( IStreamSerializer s ) {
			s.Serialize("global_timer", ref timer);
		}
	}
}
