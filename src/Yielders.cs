/*
 * Cached yield instructions for coroutines, so waiting does not allocate each frame: one
 * WaitForEndOfFrame, and one WaitForSeconds per distinct duration.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders {

	public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();

	private static readonly Dictionary<float, WaitForSeconds> sSeconds = new Dictionary<float, WaitForSeconds>();

	public static WaitForSeconds Seconds(float seconds) {
		WaitForSeconds wait;
		if (!sSeconds.TryGetValue(seconds, out wait)) {
			wait = new WaitForSeconds(seconds);
			sSeconds[seconds] = wait;
		}
		return wait;
	}
}
