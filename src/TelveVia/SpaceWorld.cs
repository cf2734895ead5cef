using System.Collections;
using UnityEngine;

namespace TelveVia
{
	// The root of the loaded space scene; GameInit destroys it when another system loads.
	public class SpaceWorld : SingletonMonoBehaviour<SpaceWorld, DontCreateOnRequest>
	{
		protected override bool IsDontDestroyOnLoad() { return false; }

		bool _rendering = true;
		// Hidden while another view (the sector map) draws: the world's cameras stop.
		public bool rendering
		{
			get { return _rendering; }
			set
			{
				_rendering = value;
				foreach (Camera cam in GetComponentsInChildren<Camera>(true)) cam.enabled = value;
			}
		}

		// Loads the player's current ship model and puts it on the scene's ship slot, then the location's players' ships on theirs.
		public static IEnumerator LoadShipAsync(MonoBehaviour owner)
		{
			Ship ship = Account.Instance.character.CurrentShip;
			SpaceShip spaceShip = SpaceShip.instance;
			if (spaceShip == null) spaceShip = new GameObject("SpaceShip").AddComponent<SpaceShip>();
			if (ship != null && !string.IsNullOrEmpty(ship.model))
			{
				AssetBundleLoadAssetOperation op = SpaceShipModel.LoadModel(ship.model, true);
				yield return owner.StartCoroutine(op);
				GameObject prefab = op.GetAsset() as GameObject;
				if (prefab != null)
				{
					if (spaceShip.model != null) Destroy(spaceShip.model.gameObject);
					GameObject go = (GameObject)Instantiate(prefab);
					SpaceShipModel model = go.FindOrCreate<SpaceShipModel>();
					model.SetShip(ship);
					spaceShip.SetModel(model);
				}
				else Debug.LogError("Could not load ship model " + ship.model);
			}
			spaceShip.Goto(-1);
			FeatureSetup.UpdateFriends();
		}
	}
}
