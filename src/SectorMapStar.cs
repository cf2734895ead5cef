/*
 * Draws one star system on the sector map. Setup copies the system's fields into this component.
 * SetActive, SetStarScale, SetDecorator, SetFaction and SetPOIInterface then apply them in turn,
 * each reading those copies, and BuildRoutes may draw lines to nearby active systems. Update shows
 * or hides those routes by camera distance, and the DisputeFX coroutine replays the faction reveal
 * with a particle burst and a growing territory.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(RaycastClickable))]
public class SectorMapStar : MonoBehaviour {
	public TextMeshPro txtName;
	public MeshFilter factionLogo;
	public float inactiveFadeDistance = 100f;
	public GameObject[] routeGOs;
	public int star;
	public int decorator;
	public string faction;
	public int scale;
	public bool active;
	public int friend;
	public MapPlaces[] mapPlaces;
	public NavMap.System system;
	private List<GameObject> routes = new List<GameObject>();
	public Renderer factionTerritory;
	private Camera cam;
	[Header("Asset Pointers")] public SectorMapStar.FactionAsset[] factionAssets;
	public Mesh[] decoratorMeshes;
	[Header("Dispute FX")] public GameObject resolutionParticle;
	[Header("Star Material Pointers")] public Renderer starRenderer;
	public Material activeMaterial;
	public Material inActiveMaterial;
	[Header("DecoratorPointers")] public GameObject decoratorGO;
	public MeshFilter decoratorMesh;
	public Renderer decoratorRenderer;
	public Spinner decoratorSpinner;

	/// <summary>
	/// Does nothing until Setup supplies a camera; routes are shown only while the camera is closer
	/// than 100 units to the star.
	/// </summary>
	private void Update () {
		if (cam != null) {
			float distance = Vector3.Distance(cam.transform.position, transform.position);
			bool showRoutes = distance < 100f;
			for (int i = 0; i < routes.Count; i++) {
				routes[i].SetActive(showRoutes);
			}
		}
	}

	/// <summary>
	/// The field copies must come before the Set calls, because those calls read active, scale,
	/// decorator and faction. BuildRoutes measures distances from the local position set here from
	/// the system's x and y.
	/// </summary>
	public void Setup (Transform parent, int layer, NavMap.System system, List<NavMap.System> knownSystems, Camera camera, GameObject routeParent) {
		cam = camera;
		transform.SetParent(parent);
		name = system.displayName;
		transform.localPosition = new Vector3((float)system.x, (float)system.y, 0f);
		txtName.text = system.displayName.ToUpper();
		star = system.star;
		decorator = system.decorator;
		faction = system.FactionToUse;
		scale = system.scale;
		gameObject.layer = layer;
		active = system.active;
		this.system = system;
		SetActive();
		SetStarScale();
		SetDecorator();
		SetFaction();
		SetPOIInterface();
		// Routes are skipped on iPhone devices reporting 512 MB of memory or less, which leaves
		// Update nothing to toggle.
		if (Application.platform != RuntimePlatform.IPhonePlayer || SystemInfo.systemMemorySize > 512) {
			BuildRoutes(routeParent, knownSystems);
		}
	}

	public void SetPOIInterface () {
		List<NavMap.Place> places = SystemPlaces();
		// Slots are filled from the end of the array: with three slots and two places, slot 2
		// shows place 0, slot 1 shows place 1 and slot 0 is hidden. Inactive stars hide every
		// slot.
		for (int i = 0; i < mapPlaces.Length; i++) {
			MapPlaces mapPlace = mapPlaces[mapPlaces.Length - 1 - i];
			if (active && i < places.Count) {
				mapPlace.Setup(places[i]);
			} else {
				mapPlace.gameObject.SetActive(false);
			}
		}
	}

	private List<NavMap.Place> SystemPlaces () {
		return Account.Instance.character.navMap.GetPlacesForSystem(system);
	}

	public void BuildRoutes (GameObject parent, List<NavMap.System> systems) {
		if (!active) {
			return;
		}
		routes.Clear();
		for (int i = 0; i < systems.Count; i++) {
			Vector3 otherPosition = new Vector3((float)systems[i].x, (float)systems[i].y, 0f);
			float distance = Vector3.Distance(otherPosition, transform.localPosition);
			// Links only to other active systems within 75 units; ReferenceEquals skips this
			// star's own entry in the list.
			if (distance < 75f && systems[i].active && !ReferenceEquals(system, systems[i])) {
				if (routeGOs == null || routeGOs.Length == 0) {
					continue;
				}
				int index = Random.Range(0, routeGOs.Length);
				GameObject prefab = routeGOs[index];
				if (prefab == null) {
					continue;
				}
				GameObject route = Instantiate<GameObject>(prefab);
				Vector3 direction = otherPosition - transform.localPosition;
				// The route sits at the midpoint of the link with its up axis pointing along it.
				// Its y scale is the length times 0.027, so a 50-unit link gets 1.35.
				route.transform.position = direction * 0.5f + transform.localPosition;
				route.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);
				Vector3 routeScale = route.transform.localScale;
				routeScale.x = 2f;
				routeScale.y = direction.magnitude * 0.027f;
				route.transform.localScale = routeScale;
				route.transform.parent = parent.transform;
				route.layer = gameObject.layer;
				routes.Add(route);
			}
		}
	}

	public void SetDecorator () {
		if (decorator > 0 && decorator < decoratorMeshes.Length) {
			Mesh mesh = decoratorMeshes[decorator];
			// Meshes whose name contains Homeworld start the spinner and clear the decorator's
			// tag; index 0 and out-of-range values leave the prefab mesh as it is.
			if (mesh.name.Contains("Homeworld") && decoratorSpinner != null) {
				decoratorSpinner.enabled = true;
				decoratorGO.tag = "Untagged";
			}
			decoratorMesh.sharedMesh = mesh;
		}
	}

	public void SetDecoratorMat (Material mat) {
		if (decoratorRenderer != null) {
			decoratorRenderer.sharedMaterial = mat;
		}
	}

	public void SetStarScale () {
		// Scale is clamped to 1..10 before use: scale 5 gives 0.7, scale 0 gives 0.3, and 10 or
		// more gives 1.2.
		float starScale = Mathf.Clamp(scale, 1, 10) * 0.1f + 0.2f;
		Transform starTransform = starRenderer.transform;
		starTransform.localScale = new Vector3(starScale, starScale, starScale);
		Transform territoryTransform = factionTerritory.transform;
		// Territory grows only above scale 60; for example, scale 80 adds 0.2 per axis. The growth
		// is added to the current size, so each call adds it again.
		float territoryGrowth = Mathf.Max(0f, scale * 0.01f - 0.6f);
		territoryTransform.localScale += new Vector3(territoryGrowth, territoryGrowth, territoryGrowth);
	}

	public GameObject LoadAsset (string name, GameObject parent) {
		GameObject asset = Instantiate<GameObject>(Resources.Load(name, typeof(GameObject)) as GameObject);
		asset.transform.position = parent.transform.position;
		asset.transform.parent = parent.transform;
		asset.transform.localScale = Vector3.one;
		return asset;
	}

	public void SetActive () {
		Collider starCollider = GetComponent<Collider>();
		// Inactive stars get a grey label, a fade distance on their own text material instance and
		// a disabled collider, so they cannot be clicked.
		if (active) {
			if (starRenderer != null) {
				starRenderer.sharedMaterial = activeMaterial;
			}
		} else {
			if (starRenderer != null) {
				starRenderer.sharedMaterial = inActiveMaterial;
			}
			txtName.gameObject.GetComponent<Renderer>().enabled = true;
			txtName.color = new Color(0.3f, 0.3f, 0.3f, 1f);
			Renderer textRenderer = txtName.GetComponent<Renderer>();
			textRenderer.material.SetFloat("_Distance", inactiveFadeDistance);
			starCollider.enabled = false;
		}
		Transform ring = transform.FindChild("widget_bigring2");
		if (ring != null) {
			Renderer ringRenderer = ring.gameObject.GetComponent<Renderer>();
			ringRenderer.enabled = active;
		}
	}

	public void SetFaction () {
		Renderer logoRenderer = factionLogo.GetComponent<Renderer>();
		SectorMapStar.FactionAsset asset = null;
		// Linear search by name; with duplicate names the last match wins. With no match the
		// method returns and the star keeps its prefab look.
		for (int i = 0; i < factionAssets.Length; i++) {
			if (factionAssets[i].name == faction) {
				asset = factionAssets[i];
			}
		}
		if (asset == null) {
			return;
		}
		// Only active stars swap to the faction's star mesh.
		if (active) {
			starRenderer.GetComponent<MeshFilter>().sharedMesh = asset.starMesh;
		}
		SetDecoratorMat(asset.decoratorMat);
		factionTerritory.sharedMaterial = asset.territoryMat;
		factionLogo.mesh = asset.logoMesh;
		if (asset.name == "faction_none") {
			logoRenderer.enabled = false;
		}
		// Unclaimed and disputed stars show no territory; other inactive stars get their logo
		// tagged as an inactive faction.
		if (asset.name == "faction_none" || asset.name == "faction_dispute") {
			factionTerritory.enabled = false;
		} else if (!active) {
			factionLogo.tag = "Galaxy_Faction_Inactive";
		}
	}

	public void DisputeFXSetup () {
		// Collapses the territory and hides the logo and decorator so DisputeFX can reveal them;
		// SetFaction then reapplies the current faction's assets.
		factionTerritory.transform.localScale = Vector3.zero;
		Renderer logoRenderer = factionLogo.GetComponent<Renderer>();
		logoRenderer.enabled = false;
		decoratorGO.SetActive(false);
		SetFaction();
	}

	/// <summary>
	/// The particle lives 2 seconds. After 0.2 seconds the logo and decorator reappear, then the
	/// territory grows from zero to 0.5 over 0.8 seconds, reaching 0.25 at 0.4 seconds. Its
	/// renderer is enabled here even when SetFaction disabled it.
	/// </summary>
	public IEnumerator DisputeFX () {
		DisputeFXSetup();
		if (resolutionParticle != null) {
			GameObject rPart = Instantiate<GameObject>(resolutionParticle);
			rPart.transform.SetParent(transform);
			rPart.transform.localPosition = Vector3.zero;
			rPart.transform.rotation = Quaternion.identity;
			Destroy(rPart, 2f);
		}
		Renderer territoryRend = factionTerritory.GetComponent<Renderer>();
		territoryRend.enabled = true;
		Renderer rend = factionLogo.GetComponent<Renderer>();
		yield return new WaitForSeconds(0.2f);
		rend.enabled = true;
		decoratorGO.SetActive(true);
		float duration = 0.8f;
		float timer = 0f;
		Vector3 target = new Vector3(0.5f, 0.5f, 0.5f);
		while (timer < duration) {
			timer += Time.smoothDeltaTime;
			factionTerritory.transform.localScale = Vector3.Lerp(Vector3.zero, target, timer / duration);
			yield return null;
		}
		factionTerritory.transform.localScale = target;
	}

	[System.Serializable]
	public class FactionAsset {
		public string name;
		public Material decoratorMat;
		public Material territoryMat;
		public Mesh logoMesh;
		public Mesh starMesh;
	}
}
