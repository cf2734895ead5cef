using UnityEngine;

namespace TelveVia
{
	// Asteroid settings that sit beside MoonConfig and RingConfig on the feature generator.
	public class AsteroidConfig : MonoBehaviour
	{
		public static AsteroidConfig instance;

		void Awake()
		{
			instance = this;
		}
	}
}
