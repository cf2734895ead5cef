using UnityEngine;

namespace TelveVia
{
	// A room of the player's ship model, found by the lookup name the crew screens use.
	public class SpaceShipRoom : MonoBehaviour
	{
		public string modelLookup;
	}
}
