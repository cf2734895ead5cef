using UnityEngine;

namespace TelveVia
{
	/// <summary>
	/// The mount a battle ship model is parented to in the battle camera rig. Shot animations move it;
	/// BeginShot puts it back where it started before the next shot plays.
	/// </summary>
	public class BattleShipState : MonoBehaviour
	{
		private Vector3 _startPosition;
		private Quaternion _startRotation;

		void Awake()
		{
			_startPosition = transform.localPosition;
			_startRotation = transform.localRotation;
		}

		public void BeginShot()
		{
			transform.localPosition = _startPosition;
			transform.localRotation = _startRotation;
		}
	}
}
