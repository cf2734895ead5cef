/*
 * Runs the sector map. It builds star nodes, faction territory meshes and UI markers from the
 * character's navigation map. Each LateUpdate it rescales or hides tagged objects by camera
 * distance, passes pointer input to a MapCameraInputController, and keeps the camera rig inside
 * the computed sector bounds. The static instance is set in Awake. The Builder from Open() uses it
 * to call OpenWithZoom, which sets open and then runs ZoomAndCenterOn, a DOTween sequence that
 * blocks manual input until it completes. Start subscribes marker rebuilds to character and nav
 * map events, and OnDestroy removes them. A new destination closes the map and runs a local-travel
 * or warp coroutine, each ending in OnDestinationReached.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

/// <summary>
/// A single scene component that other code reaches through the static instance. Most of its work
/// is rebuilding map content whenever account data raises a change event.
/// </summary>
public class SectorMapPanel : MonoBehaviour
{
    /// <summary>
    /// Subtracted from the target x in NextCallToAction for every call-to-action type except
    /// NO_TYPE and shuttle, which are centered exactly.
    /// </summary>
    public static float MARKER_OFFSET_X = 9f;

	/// <summary>
	/// Moved by SetNode and GotoNode; both skip the move and log a warning when this is null.
	/// </summary>
	public Transform ship;
	/// <summary>
	/// Created in Awake as the parent of every SectorMapStar, and emptied at the start of each
	/// UpdateNavMap.
	/// </summary>
	GameObject nodeRoot;
	[HideInInspector]
	public GameObject disputeCloudRoot;

	public delegate void NodePressedHandler(string id);
    /// <summary>
    /// The map camera. Panning moves its grandparent (the rig), and the input controller is built
    /// around that rig.
    /// </summary>
    public Camera cam;

    [Header("Canvas Settings")]
    public Canvas MissionCanvas;
    /// <summary>
    /// Shuttle marker prefab; CreateShuttleMarker expects SectorMapBillboard and
    /// ShuttleStatusMarker components on it.
    /// </summary>
    public GameObject sectorMapMissionNew;

    public GameObject sectorMapStarPrefab;

	public Material lineMaterial;
	public Material sectorMaterial;
	public Material sectorLineMaterial;

	/// <summary>
	/// x is the minimum zoom and y the maximum, as passed to the input controller; ZoomAndCenterOn
	/// also uses their difference to size the zoom bounce.
	/// </summary>
	public Vector2 zoomRange = new Vector2(1.5f, 15);

	public GameObject sectorLabelPrefab;
	public GameObject factionTerritoryLabelPrefab;
    public Button closeBtn;
    [Header("Dispute Settings")]
    public DisputeInfoPrefab disputeInfoPrefab;
    public GameObject disputeCloudPrefab;
    public MainStoryMissionInfoPrefab mainStoryMissionPrefab;

    [Header("Event Settings")]
    public EventInfoPrefab eventInfoPrefab;

    [Header("Scaling Elements")]
	public ScalingElement[] scalingElements;


	[Header("Alpha Elements")]
	public AlphaElement[] alphaElements;

    [Header("Camera on Rails Settings")]
    public float railsCameraZoomLevel = 1.5f;
    /// <summary>
    /// Seconds added per 1024 units of travel when ZoomAndCenterOn works out its own duration.
    /// </summary>
    public float railsCameraZoomTime = 2.5f;
    /// <summary>
    /// Multiplies the bounce zoom level in ZoomAndCenterOn; larger values push the bounce threshold
    /// higher.
    /// </summary>
    public float railsZoomBounceDamper = 2.0f;

	/// <summary>
	/// True while a ZoomAndCenterOn sequence runs; LateUpdate skips manual input until the
	/// sequence's OnComplete clears it.
	/// </summary>
	private bool cameraOnRails = false;
    MapCameraInputController cameraInputController;
    /// <summary>
    /// Set from ProcessInput's result, so a pan or pinch keeps receiving input after the pointer
    /// passes over UI.
    /// </summary>
    private bool isPanningOrZooming;
    /// <summary>
    /// Set when a press begins over UI, so dragging off the UI never turns into a map pan; cleared
    /// on release.
    /// </summary>
    private bool touchStartedOnUI;
    /// <summary>
    /// x holds the minimum and y the maximum, for horizontal and vertical map coordinates
    /// respectively; filled by GenerateFactionMeshes.
    /// </summary>
    private Vector2 sectorBoundsH, sectorBoundsV;

    [Header("Call to Action Settings")]
    public MapCallToActionPrefab callToActionPrefab;

    /// <summary>
    /// Holds the route geometry that SectorMapStar.Setup creates; rebuilt and static-batched in
    /// UpdateNavMap.
    /// </summary>
    private GameObject routeParent = null;

    /// <summary>
    /// Star renderers of active nodes are moved here; inactive ones go to inActiveParent.
    /// </summary>
    private GameObject activeParent = null;
    private GameObject inActiveParent = null;
    
    [HideInInspector]
    public LockMapCommand.MapLock mapLock;

	[System.Serializable]
	public class ScalingElement
	{
        public string elementTag;
        public float MinScale;
        public float MaxScale;
        public float YOffset;
        public float YMin;
        public float Distance;
        public Vector2 AlphaRange;
		[HideInInspector]
		public GameObject[] array;
	}

	[System.Serializable]
	public class AlphaElement
	{
		public string elementTag;
        public Vector2 AlphaRange;
		[HideInInspector]
		public GameObject[] array;
	}

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points to this object; Builder and
    /// BeginResolutionFX depend on it.
    /// </summary>
    public static SectorMapPanel instance;

    public delegate void DestinationReachedHandler();
    /// <summary>
    /// Invoked by OnTravelEnd at the end of both DoLocalTravel and DoWarp.
    /// </summary>
    public DestinationReachedHandler OnDestinationReached;

    public SectorMapPanel.NodePressedHandler OnNodePressed;

    /// <summary>
    /// Replaced in Awake by a copy of enabledPOIMaterial with _ColorOverride set to 1.
    /// </summary>
    public Material disabledPOIMaterial;
    public Material enabledPOIMaterial;

    /// <summary>
    /// Fluent settings for OpenWithZoom. The defaults mean: a from point of zero keeps the rig
    /// where opening puts it, initial zoom 0.9, a toZoom of -1 falls back to railsCameraZoomLevel,
    /// a 1 second move and a 0.5 second delay.
    /// </summary>
    public class Builder
    {
        private Action _callback;
        private Vector2 _fromPoint = Vector2.zero;
        private Vector2 _toPoint = Vector2.zero;
        private float _initialZoom = 0.9f;
        private float _toZoom = -1;
        private float _time = 1;
        private float _delay = 0.5f;

        public Builder FromPoint( Vector2 fromPoint )
        {
            _fromPoint = fromPoint;
            return this;
        }

        /// <summary>
        /// Uses the midpoint of the sector bounds; for example, horizontal bounds (-13, 253) give x
        /// 120. If the midpoint is exactly (0,0), OpenWithZoom treats it as no start point.
        /// </summary>
        public Builder FromCenter()
        {
            if ( SectorMapPanel.instance != null ) {
                _fromPoint = new Vector2( ( instance.sectorBoundsH.x + instance.sectorBoundsH.y ) / 2, ( instance.sectorBoundsV.x + instance.sectorBoundsV.y ) / 2 );
            }
            return this;
        }

        public Builder ToPoint( Vector2 toPoint )
        {
            _toPoint = toPoint;
            return this;
        }

        public Builder Time( float time )
        {
            _time = time;
            return this;
        }

        public Builder OnComplete( Action callback )
        {
            _callback = callback;
            return this;
        }

        public Builder Delay( float delay )
        {
            _delay = delay;
            return this;
        }

        /// <summary>
        /// Applied only when the map was closed when Show ran.
        /// </summary>
        public Builder InitialZoom ( float percentZoomedOut )
        {
            _initialZoom = percentZoomedOut;
            return this;
        }

        /// <summary>
        /// Converts the value at once through the live instance's input controller, so instance
        /// must exist and Start must already have run.
        /// </summary>
        public Builder ToZoom ( float percentZoomedOut )
        {
            _toZoom = instance.cameraInputController.PercentZoomedOutToZoomValue( percentZoomedOut );
            return this;
        }

        /// <summary>
        /// Does nothing when no SectorMapPanel exists.
        /// </summary>
        public void Show()
        {
            if ( instance == null )
                return;

            instance.OpenWithZoom( _toPoint, _fromPoint, _initialZoom, _toZoom, _time, _delay, _callback );
        }
    }

    /// <summary>
    /// Entry point for Builder chains, e.g. Open().ToPoint(p).Time(2).Show().
    /// </summary>
    public static Builder Open()
    {
        return new Builder();
    }

    bool _open = false;

    /// <summary>
    /// Setting the current value again returns early, so the rendering stack is pushed or popped
    /// once per actual change.
    /// </summary>
    public bool open
    {
      get { return _open; }

      set {
             if ( value == _open ) {
                 return;
             }

             _open = value;

             if ( value ) {
                 SectorMapUIPanel p = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
                 p.Open();
                 CallToActionManager.instance.ResetCurrentIndex();

                 // Opening always resets the rig and zoom to the server-configured defaults;
                 // OpenWithZoom applies its own start point after this.
                 cam.transform.parent.parent.position = ConfigFromServer.Instance.default_galaxy_map_position;
                 cameraInputController.PercentZoomedOut = ConfigFromServer.Instance.default_galaxy_map_zoom;

                 // By the end of the 0.5 second fade-out the map may have been closed again; in
                 // that case the fader stops drawing instead of pushing Map mode.
                 SceneFader.FadeOut( 0.5f, Color.black, Ease.InOutQuad, () => {
                    if ( open ) {
                        RenderingStack.Push( RenderingStack.Mode.Map );
                        SceneFader.FadeIn( 0.5f, Color.black, Ease.InOutQuad );
                    } else {
                        SceneFader.StopDrawing();
                    }
                 } );

                 MissionCanvas.GetComponent<CanvasGroup>().SetVisible( true );

                 HUD hud = UIMgr.Instance.FindPanel<HUD>();
                 if ( hud != null ) {
                   hud.ShowMapMode();
                 }
             } else {
                 // Closing pops Map mode at once with no fade, and also closes the shuttle bay
                 // panel.
                 RenderingStack.Pop( RenderingStack.Mode.Map );
                 SectorMapUIPanel p = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
                 p.Close();
                 ShuttleBayPanel s = UIMgr.Instance.FindPanel<ShuttleBayPanel>();
                 s.Close();
                 MissionCanvas.GetComponent<CanvasGroup>().SetVisible( false );

                 HUD hud = UIMgr.Instance.FindPanel<HUD>();
                 if ( hud != null ) {
                   hud.ShowSystemMode();
                 }
             }
         }
    }


   /// <summary>
   /// Sets zoom and then the rig position; z is forced to 0, the plane the input controller works
   /// on.
   /// </summary>
   public void InitZoom( Vector2 position, float zoom )
   {
      cameraInputController.PercentZoomedOut = zoom;
       cam.transform.parent.parent.position = new Vector3( position.x, position.y, 0 );
   }

    /// <summary>
    /// The start point and initial zoom apply only when this call is what opens the map. If the map
    /// is already open, the camera tweens from where it is. In every case ZoomAndCenterOn then
    /// moves to toPoint.
    /// </summary>
    void OpenWithZoom( Vector2 toPoint, Vector2 fromPoint, float initialZoom, float toZoom, float time, float delay, Action callback )
    {
        if ( !open ) {
            open = true;

            if ( fromPoint != Vector2.zero ) {
                cam.transform.parent.parent.position = fromPoint;
            }

            cameraInputController.PercentZoomedOut = initialZoom;
        }

        ZoomAndCenterOn ( toPoint, toZoom, time, delay, callback );
    }

	/// <summary>
	/// Must run before any Builder use or Start, since it sets instance and creates the roots that
	/// UpdateNavMap and CreateDisputes fill.
	/// </summary>
	void Awake()
    {
		instance = this;

        // Places the camera behind and slightly above its parent, facing it; the rig above that
        // parent is what moves.
        cam.transform.localPosition = new Vector3(0f, 0.75f, -15);
        cam.transform.LookAt(cam.transform.parent.position);

		nodeRoot = new GameObject("nodes");
		nodeRoot.transform.parent = transform;

		disputeCloudRoot = new GameObject("dispute_clouds");
		disputeCloudRoot.transform.parent = transform;

        MissionCanvas.GetComponent<CanvasGroup>().SetVisible( false );

		// Cloned so that setting _ColorOverride leaves the enabled material as it is.
		disabledPOIMaterial = new UnityEngine.Material( enabledPOIMaterial );
		disabledPOIMaterial.SetFloat( "_ColorOverride", 1 );
	}

	/// <summary>
	/// Runs only in SectorMap view mode. The order is per-element scaling and alpha, optional
	/// manual input, then clamping the rig.
	/// </summary>
	void LateUpdate()
    {
        if( !GameInit.exists || GameInit.instance.currentViewMode != GameInit.ViewMode.SectorMap) {
            return;
        }

		ScaleElementArray();
        AlphaElements();

		// Manual input is skipped while a zoom tween runs or a map lock is set.
		if ( !cameraOnRails && mapLock == null ) {
            bool touchingUI = RaycastClickable.IsPointerOverUI();
            bool inputDown = ( Input.GetMouseButton( 0 ) || Input.touchCount > 0 );

            // A press that lands on UI while no gesture is in progress is marked as UI-owned. Any
            // frame with no press resets both flags.
            if ( inputDown && !isPanningOrZooming && touchingUI )
            {
                touchStartedOnUI = true;
            } else if ( !inputDown ) {
                touchStartedOnUI = false;
                isPanningOrZooming = false;
            }

            // Input reaches the controller when the pointer is off UI or a gesture is already in
            // progress, and never for a press that began on UI.
            if ( !touchingUI || isPanningOrZooming ) {
                if ( !touchStartedOnUI ) {
                    isPanningOrZooming = cameraInputController.ProcessInput();
                }
            }

            cameraInputController.Update();
        }

        // The clamp also applies while tweens run. With bounds (7, 253), a tween target x of 300
        // is held at 253.
        Vector3 pos = cam.transform.parent.parent.position;
        pos.x = Mathf.Clamp( pos.x, sectorBoundsH.x, sectorBoundsH.y );
        pos.y = Mathf.Clamp( pos.y, sectorBoundsV.x, sectorBoundsV.y );
        cam.transform.parent.parent.position = pos;
	}

	/// <summary>
	/// Start calls this with false to hide everything under the panel until the map is needed.
	/// </summary>
	public void ToggleChildren(bool bActive)
	{
		for(int i=0; i<transform.childCount; ++i)
		{
			GameObject go = transform.GetChild(i).gameObject;
            go.SetActive(bActive);
		}
	}

	/// <summary>
	/// SectorMap.Generate must run first, since GenerateFactionMeshes reads
	/// SectorMap.factionTerritory.
	/// </summary>
	void GenerateSectorGfx()
	{
		SectorMap.Generate();

		GenerateFactionMeshes();
	}

	/// <summary>
	/// Builds one combined, initially hidden mesh per faction from its nodes, and computes the
	/// sector bounds as it goes.
	/// </summary>
	void GenerateFactionMeshes()
	{
		// Sentinels: the huge minimum and very negative maximum are replaced by the first node
		// that counts toward the bounds.
		sectorBoundsH = new Vector2( 9999999, -100000000 );
        sectorBoundsV = new Vector2( 9999999, -100000000 );

		int b = 0;
		GameObject factionMeshesParent = new GameObject("factions");
		factionMeshesParent.transform.parent = transform;
		factionMeshesParent.transform.localPosition = new Vector3(0, 0, 0);

		int layerIndex = LayerMask.NameToLayer("Galaxy");
		foreach(string factionName in SectorMap.factionTerritory.Keys)
		{
			SectorMap.Faction faction = SectorMap.factionTerritory[factionName];

			GameObject go = new GameObject("faction_" + factionName);
			MeshFilter meshFilter = go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.transform.parent = factionMeshesParent.transform;

			Mesh combinedMesh = new Mesh();
	
			CombineInstance[] combines = new CombineInstance[faction.nodes.Count];
			for(int n=0; n<faction.nodes.Count; ++n)
			{
                // Only nodes whose owner has a non-empty displayName widen the bounds, but every
                // node still contributes its mesh.
                if ( !string.IsNullOrEmpty( faction.nodes[ n ].owner.displayName ) ) {
                    // grab the map location and see if it needs to extend our bounds.
                    Vector2 mapLoc = faction.nodes[ n ].mapLoc;
                    sectorBoundsH.x = Mathf.Min( sectorBoundsH.x, mapLoc.x );
                    sectorBoundsH.y = Mathf.Max( sectorBoundsH.y, mapLoc.x );
                    sectorBoundsV.x = Mathf.Min( sectorBoundsV.x, mapLoc.y );
                    sectorBoundsV.y = Mathf.Max( sectorBoundsV.y, mapLoc.y );
                }
			    combines[n].mesh = faction.nodes[n].ComputeMesh();
			}
			
			// With useMatrices false, each node mesh must already be in map coordinates; all nodes
			// merge into one submesh.
			combinedMesh.CombineMeshes(combines, true, false);	// only uses mesh, not transform
            foreach (CombineInstance instance in combines)
            {
                // The per-node meshes are destroyed once their data is merged into combinedMesh.
                Destroy(instance.mesh);
            }
            
			meshFilter.mesh = combinedMesh;	// probably should serialize this as a file instead of creating at runtime
			
			Renderer r = go.GetComponent<Renderer>();
			// Reading r.material gives this renderer its own material instance. Queue 2900 draws
			// it just before the 3000 transparent queue.
			r.material = sectorMaterial;
			r.material.renderQueue = 2900;
			++b;

			go.layer = layerIndex;
            // The faction mesh is built and placed on the Galaxy layer but left disabled.
            go.GetComponent<MeshRenderer>().enabled = false;
        }
        // Pads the bounds by 3 units on each side; nodes spanning x 10 to 250 give bounds (7,
        // 253).
        sectorBoundsH.x -= 3;
        sectorBoundsV.x -= 3; // adjust bounds to account for spread of celestial bodies
        sectorBoundsH.y += 3;
        sectorBoundsV.y += 3;
    }

	/// <summary>
	/// The label text is the uppercased id, centered. It is parented under label with its world
	/// position kept, and only the root object is moved to the Galaxy layer.
	/// </summary>
	public GameObject InstantiateLabel(GameObject label, GameObject prefab, string id, Vector3 pos)
	{
		GameObject labelParent = (GameObject)GameObject.Instantiate(prefab);
		labelParent.transform.position = pos;

		TextMesh textMesh = labelParent.GetComponentInChildren<TextMesh>();

		if(textMesh != null)
		{
			textMesh.text = id.ToUpper();
			textMesh.anchor = TextAnchor.MiddleCenter;
			textMesh.alignment = TextAlignment.Center;
		}

		labelParent.transform.SetParent( label.transform );

		int layerIndex = LayerMask.NameToLayer("Galaxy");
		labelParent.layer = layerIndex;

		return labelParent;
	}

    /// <summary>
    /// Parallel lists: factionParent[j] is the holder for faction factionParentList[j].
    /// </summary>
    List<GameObject> factionParent = new List<GameObject>();
    List<string> factionParentList = new List<string>();

    /// <summary>
    /// Tears down and rebuilds every star, route and faction holder. It then refreshes the tag
    /// caches and rebuilds all markers.
    /// </summary>
    public void UpdateNavMap()
	{
        factionParentList.Clear();

		if(factionParent != null)
		{
			for(int i=0; i<factionParent.Count; ++i)
			{
				// DestroyImmediate removes the old objects now. Plain Destroy waits until the end
				// of the frame, so the later tag searches in this call would still find the old
				// objects.
				DestroyImmediate(factionParent[i]);
			}
		}
		factionParent.Clear();

		if(routeParent != null)
		{
			DestroyImmediate(routeParent);
		}
		routeParent = new GameObject("routes");
		routeParent.transform.parent = transform;
		routeParent.transform.Reset();



		if(activeParent != null)
		{
			DestroyImmediate(activeParent);
		}
		activeParent = new GameObject("activeStars");
		activeParent.transform.parent = transform;
		activeParent.transform.Reset();

		if(inActiveParent != null)
		{
			DestroyImmediate(inActiveParent);
		}
		inActiveParent = new GameObject("inActiveStars");
		inActiveParent.transform.parent = transform;
		inActiveParent.transform.Reset();
		
		CallToActionManager.instance.ResetCurrentIndex();

		nodeRoot.transform.ClearChildren();
		int layerIndex = LayerMask.NameToLayer("Galaxy");

		// Each known system gets a SectorMapStar and a back-reference in starMapObj.
		// UpdateMapSystemInterfaces and DisputeResolutionFX rely on that reference.
		List<NavMap.System> systems = Account.Instance.character.navMap.GetKnownSystems();
		for(int i=0; i<systems.Count; ++i)
		{
			GameObject go = (GameObject)GameObject.Instantiate(sectorMapStarPrefab);
			SectorMapStar node = go.GetComponent<SectorMapStar>();
			systems[i].starMapObj = node;
			node.Setup(nodeRoot.transform, layerIndex, systems[i], systems, cam, routeParent);

            if (node.active)
            {
                node.starRenderer.transform.SetParent(activeParent.transform);
            } else
            {
                node.starRenderer.transform.SetParent(inActiveParent.transform);
            }

            // The first star seen for a faction creates its holder, named with the 1-based count,
            // e.g. factionParent3 for the third faction. Decorators move under a holder only when
            // tagged Galaxy_Widget.
            if (!factionParentList.Contains(node.faction))
            {
                factionParentList.Add(node.faction);

                GameObject holder = new GameObject();
                int index = factionParentList.Count;
                holder.name = "factionParent" + index;
                holder.transform.parent = transform;
                holder.transform.localPosition = Vector3.zero;
                factionParent.Add(holder);
                if (node.decoratorGO.tag == "Galaxy_Widget")
                {
                    node.decoratorGO.transform.SetParent(holder.transform);
                }
            } else
            {
                // A faction already seen is matched by index to find its holder.
                for(int j= 0; j < factionParent.Count; j++)
                {                  
                    if(factionParentList[j] == node.faction)
                    {
                        if (node.decoratorGO.tag == "Galaxy_Widget")
                        {
                            node.decoratorGO.transform.SetParent(factionParent[j].transform);
                        }
                    }
                }
                
            }
        }


        
        // The routes are statically batched, so route objects must not be moved after this.
        StaticBatchingUtility.Combine(routeParent);
        
        // The tag searches run after the rebuild so the arrays hold the new objects.
        FindScalingElements();
        FindAlphaElements();
        CreateAllMapMarkers();
	}

	/// <summary>
	/// Caches tagged objects per element. The caches are refreshed by UpdateNavMap, or by the
	/// per-frame methods when an array is null.
	/// </summary>
	public void FindScalingElements()
	{
        if (scalingElements.Length > 0)
        {
            for (int i = 0; i < scalingElements.Length; i++)
            {
                scalingElements[i].array = GameObject.FindGameObjectsWithTag(scalingElements[i].elementTag);
            }
        }
	}
    public void FindAlphaElements()
    {
        if (alphaElements.Length > 0)
        {
            for (int i = 0; i < alphaElements.Length; i++)
            {
                alphaElements[i].array = GameObject.FindGameObjectsWithTag(alphaElements[i].elementTag);
            }
        }
    }

    /// <summary>
    /// Rebuilds the POI interface of every star, then all markers.
    /// </summary>
    public void OnAcceptedMissionsChanged()
    {
        UpdateMapSystemInterfaces();
        CreateAllMapMarkers();
    }

    /// <summary>
    /// Needs starMapObj on each known system, which only UpdateNavMap assigns.
    /// </summary>
    public void UpdateMapSystemInterfaces()
    {
        var systems = Account.Instance.character.navMap.GetKnownSystems();
        for ( int i = 0; i < systems.Count; ++i) {
            var system = systems[i];
            SectorMapStar node = system.starMapObj;
            node.SetPOIInterface();
        }
    }

    /// <summary>
    /// Clears the canvas and recreates every marker type. SetSortedCallsToAction runs before
    /// CreateMapCallsToAction so prioritizedByLocation is current.
    /// </summary>
    public void CreateAllMapMarkers()
    {
        MissionCanvas.transform.ClearChildren();
        CreateDisputes();
        CreateMainStoryMissionMarkers();
        CreateEvents();
        CreateShuttleMarkers();
        CallToActionManager.instance.SetSortedCallsToAction();
        CreateMapCallsToAction();
    }

    /// <summary>
    /// One cloud is placed per system of each dispute found in the nav map. Systems that are not
    /// found are skipped, but the dispute marker is still created.
    /// </summary>
    public void CreateDisputes()
    {
        var disputes = Account.Instance.character.GetKnownDisputes();
        disputeCloudRoot.transform.ClearChildren();

        for ( int j = 0; j < disputes.Count; ++j ) {
            Dispute dispute = disputes[ j ];

            for ( int i = 0; i < dispute.systems.Count; ++i ) {
                NavMap.System system = Account.Instance.character.navMap.FindSystem( disputes[ j ].systems[ i ] );

                if ( system != null  ) {
                    CreateDisputeCloud( new Vector3( system.x, system.y, 0 ) );
                }
            }

            CreateDisputeMarker( dispute );
        }

        // Create Dispute History markers
        for(int i=0;i< Account.Instance.character.disputeHistories.Count;++i)
       {
            var history = Account.Instance.character.disputeHistories[i];
            if (history.completed && !history.exclude_from_timeline) {
                CreateDisputeHistoryMarker(history);
            }
        }
        // END - Create Dispute History markers

    }

    /// <summary>
    /// Skips missions tied to a dispute, missions without an episode title, and completed missions
    /// excluded from the timeline. A completed mission that is not excluded still gets a marker.
    /// </summary>
    public void CreateMainStoryMissionMarkers()
    {
        var missions = Account.Instance.character.accepted_missions;
        for(int i = 0;i< missions.Count;++i)
       {
            if ( missions[i].dispute_id != 0 ) 
            {
                continue;
            }

            if (missions[i].episode_title == null)
            {
                continue;
            }

            if ( missions[i].state == Mission.State.Completed && missions[i].exclude_from_timeline ) 
            {
                continue;
            }

            CreateMainStoryMissionMarker(missions[i]);
        }
    }

    public void CreateEvents()
    {
        var events = Account.Instance.character.events;
        for ( int i = 0; i < events.Count; ++i )
        {
            CreateEventMarker( events[ i ] );
        }
    }


    /// <summary>
    /// Only items with an external type get a marker; NO_TYPE items remain reachable through
    /// NextCallToAction.
    /// </summary>
    void CreateMapCallsToAction()
    {        
        foreach ( NavMapCallToAction callToActionItem in CallToActionManager.instance.prioritizedByLocation ) {
            if ( callToActionItem.externalType != NavMapCallToAction.ExternalType.NO_TYPE ) {
                MapCallToActionPrefab mapCallToActionIn = Instantiate( callToActionPrefab );
                mapCallToActionIn.transform.SetParent( MissionCanvas.transform, false );
                mapCallToActionIn.transform.localPosition = Vector3.zero;
                mapCallToActionIn.Init( new Vector2( callToActionItem.position.x, callToActionItem.position.y ), callToActionItem.state, cam, cameraInputController );

            }
        }
    }

    /// <summary>
    /// Does nothing without a prefab. pos is local to disputeCloudRoot, and the material's _Alpha
    /// fades from 0 to 1 over one second.
    /// </summary>
    public void CreateDisputeCloud( Vector3 pos )
    {
        int layerIndex = LayerMask.NameToLayer( "Galaxy" );

        if(disputeCloudPrefab != null)
        {
            var sDisputeCloud = Instantiate( disputeCloudPrefab );
            sDisputeCloud.transform.SetParent(disputeCloudRoot.transform, false);
            sDisputeCloud.transform.localPosition = pos;
            var mr = sDisputeCloud.GetComponent<Renderer>();
            mr.material.SetFloat( "_Alpha", 0 );
            sDisputeCloud.layer = layerIndex;
            mr.material.DOFloat( 1, "_Alpha", 1 );
        }
    }

    /// <summary>
    /// SetParent with false keeps the prefab's local layout under the canvas; the marker places
    /// itself from cam and the input controller.
    /// </summary>
    public void CreateDisputeMarker(Dispute dispute)
    {
        var m = Instantiate( disputeInfoPrefab );
        m.transform.SetParent( MissionCanvas.transform, false );
        m.Init( dispute, cam, cameraInputController );
    }

    public void CreateDisputeHistoryMarker( Dispute.History history )
    {
        var m = Instantiate( disputeInfoPrefab );
        m.transform.SetParent( MissionCanvas.transform, false );
        m.Init( history, cam, cameraInputController );
    }

    public void CreateEventMarker( GameEvent evt )
    {
        var m = Instantiate( eventInfoPrefab );
        m.transform.SetParent( MissionCanvas.transform, false );
        m.Init( evt, cam, cameraInputController );
    }

    public void CreateMainStoryMissionMarker( Mission mission )
    {
        var m = Instantiate( mainStoryMissionPrefab );
        m.transform.SetParent( MissionCanvas.transform, false );
        m.Init( mission, cam, cameraInputController );
    }

    /// <summary>
    /// One marker per shuttle of every shuttle adventure; shuttles of the same adventure share the
    /// adventure's position.
    /// </summary>
    public void CreateShuttleMarkers()
    {
        for ( int i = 0; i < Account.Instance.character.shuttle_adventures.Count; ++i ) 
        {
            ShuttleAdventure adventure = Account.Instance.character.shuttle_adventures[i];
            for ( int j = 0; j < adventure.shuttles.Count; ++j ) 
            {
                Shuttle shuttle = adventure.shuttles[j];
                CreateShuttleMarker( shuttle );
            }
        }
    }

    /// <summary>
    /// The billboard is positioned from the shuttle's adventure coordinates, and the status marker
    /// is filled and activated.
    /// </summary>
    GameObject CreateShuttleMarker( Shuttle shuttle )
    {
        GameObject ssmItem = Instantiate( sectorMapMissionNew );
        ssmItem.transform.SetParent( MissionCanvas.transform, false );
        SectorMapBillboard sectorMapBillboard = ssmItem.GetComponent<SectorMapBillboard>();
        sectorMapBillboard.UpdatePosition( new Vector2( shuttle.shuttleAdventure.x, shuttle.shuttleAdventure.y ), cam, cameraInputController );
        ShuttleStatusMarker ssInfo = ssmItem.GetComponent<ShuttleStatusMarker>();
        ssInfo.Set( shuttle );
        ssInfo.gameObject.SetActive(true);
        return ssmItem;
    }

	/// <summary>
	/// Needs Awake to have run. It creates the input controller on the rig (cam's grandparent) over
	/// the z = 0 plane facing -z, builds the map and subscribes to events.
	/// </summary>
	void Start()
	{
        cam.enabled = false;

        if ( cameraInputController == null ) {
            cameraInputController = new MapCameraInputController( cam, cam.transform.parent.parent, new Plane(new Vector3(0,0,-1), 0), zoomRange.x, zoomRange.y );
        }

        RaycastClickableMgr.instance.OnClicked += OnRaycastClick;

        // Kept so OnDestinationChanged can tell travel within the current system from a warp.
        currentLocation = Account.Instance.character.location;

        // UpdateNavMap runs before GenerateSectorGfx, so the bounds are filled only after the
        // first markers are built.
        UpdateNavMap();
        GenerateSectorGfx();

		NavMap map = Account.Instance.character.navMap;
		if(map != null)
		{
			map.OnSystemsChanged += UpdateNavMap;
			map.OnPlacesChanged += UpdateNavMap;
		} else{
			Debug.LogError("SectorMapPanel: Unable to assign navigation map handlers");
		}

		Account.Instance.character.DisputesChanged += CreateAllMapMarkers;
        Account.Instance.character.DisputeHistoriesChanged += CreateAllMapMarkers;
		Account.Instance.character.DisputeCompleted += OnDisputeCompleted;
        Account.Instance.character.EventsChanged += CreateAllMapMarkers;
        Account.Instance.character.ShuttlesChanged += CreateAllMapMarkers;
        // MissionsChanged has two handlers, and both rebuild all markers.
        Account.Instance.character.MissionsChanged += OnAcceptedMissionsChanged;
        Account.Instance.character.MissionsChanged += UpdateCallsToAction;
        Account.Instance.character.FreestandingQuestsChanged += UpdateCallsToAction;

        // Puts the ship and camera on the current system before destination changes are handled.
        SetNode(Account.Instance.character.location);

        Account.Instance.character.DestinationChanged += OnDestinationChanged;

        SectorMapUIPanel p = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
        p.closeBtn.onClick.AddListener( () => open = false  );
        p.nextPOIBtn.onClick.AddListener( NextCallToAction );

        // The panel starts with all of its children hidden.
        ToggleChildren(false);
	}

    /// <summary>
    /// Mirrors every subscription made in Start. The click manager is checked with exists first.
    /// </summary>
    void OnDestroy()
    {
        if ( RaycastClickableMgr.exists ) {
            RaycastClickableMgr.instance.OnClicked -= OnRaycastClick;
        }

        NavMap map = Account.Instance.character.navMap;
        if ( map != null ) {
            map.OnSystemsChanged -= UpdateNavMap;
            map.OnPlacesChanged -= UpdateNavMap;
        }

        Account.Instance.character.DisputesChanged -= CreateAllMapMarkers;
        Account.Instance.character.DisputeHistoriesChanged -= CreateAllMapMarkers;
        Account.Instance.character.DisputeCompleted -= OnDisputeCompleted;
        Account.Instance.character.EventsChanged -= CreateAllMapMarkers;
        Account.Instance.character.ShuttlesChanged -= CreateAllMapMarkers;
        Account.Instance.character.MissionsChanged -= OnAcceptedMissionsChanged;
        Account.Instance.character.MissionsChanged -= UpdateCallsToAction; 
        Account.Instance.character.FreestandingQuestsChanged -= UpdateCallsToAction;
        Account.Instance.character.DestinationChanged -= OnDestinationChanged;

        if ( instance == this ) {
            instance = null;
        }
    }

    /// <summary>
    /// Handles only clicks raycast from this map camera. Stars zoom to their local position, and
    /// places are clicked through the MapPlaces on their parent; either is skipped when the map
    /// lock covers it.
    /// </summary>
    private void OnRaycastClick( RaycastClickable obj )
    {
        if ( RaycastClickable.raycastCamera == cam ) {
            if ( obj.filterName == "map_system" ) {
                SectorMapStar system = obj.gameObject.GetComponent<SectorMapStar>();

                if ( system != null ) {
                    // If a mission lock is active, make sure the system isn't locked
                    if ( mapLock == null || !mapLock.StarLocked( system.system.symbol ) ) {
                        ZoomAndCenterOn (system.transform.localPosition);
                    }
                }
            }
            else if (obj.filterName == "map_place") {
                MapPlaces place = obj.gameObject.transform.parent.GetComponent< MapPlaces >();

                if ( place != null ) {
                    // If a mission lock is active, make sure the poi isn't locked
                    if ( mapLock == null || !mapLock.PoiLocked( place.place.symbol ) ) {
                        place.Click();
                    }
                }
            }
        }
    }

	/// <summary>
	/// Example: Distance 100 and a camera 50 units away give t 0.5; with MinScale 1 and MaxScale 3
	/// the scale is 2, and the height is the parent's y plus the midpoint of YMin and YOffset. The
	/// renderer is enabled only within AlphaRange.
	/// </summary>
	public void ScaleElementArray()
	{
        if (cam == null)
        {
            return;
        }

        if (scalingElements == null)
        {
            return;
        }
        for (int i = 0; i < scalingElements.Length; i++)
        {
            ScalingElement element = scalingElements[i];

            // A null array triggers a search for every element; that element is updated from the
            // next frame on.
            if (element.array == null)
            {
                FindScalingElements();
            }
            else
            {
                for (int index = 0; index < element.array.Length; index++)
                {
                    GameObject go = element.array[index];
                    if (go != null)
                    {

                        var renderer = go.GetComponent<Renderer>();
                        var distance = Vector3.Distance(cam.transform.position, go.transform.position);
                        var distanceClamped = Mathf.Clamp01(distance / element.Distance);
                        var scaleLerp = Mathf.Lerp(element.MinScale, element.MaxScale, distanceClamped);
                        go.transform.localScale = new Vector3(scaleLerp, scaleLerp, scaleLerp);

                        // x and z follow the parent, and only the height changes, so every tagged
                        // object needs a parent.
                        var newPos = new Vector3(go.transform.parent.transform.position.x, Mathf.Lerp(go.transform.parent.position.y + element.YMin, go.transform.parent.position.y + element.YOffset, distanceClamped), go.transform.parent.transform.position.z);
                        go.transform.position = newPos;
 
                        if (renderer != null)
                        {
                            if (distance < element.AlphaRange.x || distance > element.AlphaRange.y)
                            {
                                renderer.enabled = false;
                            } else
                            {
                                renderer.enabled = true;
                            }
                        } else
                        {
                            // Reached only when no Renderer is found; the SpriteRenderer gets the
                            // same distance window.
                            SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
                            if (spriteRenderer != null)
                            {
                                if (distance < element.AlphaRange.x || distance > element.AlphaRange.y)
                                {
                                    spriteRenderer.enabled = false;
                                }
                                else
                                {
                                    spriteRenderer.enabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Same distance window as ScaleElementArray, with no scaling or height change.
	/// </summary>
	public void AlphaElements()
	{
        if (cam == null)
        {
            return;
        }

        if (alphaElements == null)
        {
            return;
        }
        for (int i = 0; i < alphaElements.Length; i++)
        {
            AlphaElement element = alphaElements[i];
            if (element.array == null)
            {
                FindAlphaElements();
            }
            else
            {
                for (int index = 0; index < element.array.Length; index++)
                {
                    GameObject go = element.array[index];
                    if (go != null)
                    {
                        var renderer = go.GetComponent<Renderer>();
                        var distance = Vector3.Distance(cam.transform.position, go.transform.position);
                        {
                            if (distance < element.AlphaRange.x || distance > element.AlphaRange.y)
                            {
                                renderer.enabled = false;
                            }
                            else
                            {
                                renderer.enabled = true;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Tweens the rig to point and the zoom to zoomTarget, both starting after delay. Example:
    /// zoomRange (1.5, 15), a damper of 2 and a 512 unit move give d 0.5 and clamp 13.5. A time of
    /// 0 becomes 0.5 + 2.5 × 0.5 = 1.75 seconds. Completion clears cameraOnRails and then runs the
    /// callback.
    /// </summary>
    void ZoomAndCenterOn(Vector2 point, float zoomTarget = -1, float time = 0, float delay = 0, System.Action callback = null)
    {
        cameraOnRails = true;
        float distance = Vector2.Distance( cam.transform.parent.parent.position, point ) / 1024f;
        float clamp = ( zoomRange.y - zoomRange.x ) * distance * railsZoomBounceDamper;

        if ( time == 0 ) {
            time = ( 0.5f + railsCameraZoomTime * distance );
        }

        var moveSeq = DOTween.Sequence();
        moveSeq.Insert( delay, DOTween.To( () => (Vector2)cam.transform.parent.parent.position, (Vector2 x) => cam.transform.parent.parent.position = x, point, time )
                    .SetEase( Ease.InOutSine ) );

        var zoomSeq = DOTween.Sequence();

        if ( zoomTarget == -1 ) {
            zoomTarget = railsCameraZoomLevel;
        }

        // If the current zoom is above clamp, it tweens straight to the target. Otherwise it goes
        // to clamp in half the time and then to the target in the other half, giving a bounce that
        // grows with distance.
        if ( cameraInputController.CurrentZoom > clamp ) {
            zoomSeq.Append(DOTween.To(() => cameraInputController.CurrentZoom, x => cameraInputController.SetZoom(x), zoomTarget, time)
                .SetEase(Ease.InOutSine));
        } else {
            zoomSeq.Append(DOTween.To(() => cameraInputController.CurrentZoom, x => cameraInputController.SetZoom(x), clamp, time/2)
                .SetEase(Ease.Linear));
            zoomSeq.Append(DOTween.To(() => cameraInputController.CurrentZoom, x => cameraInputController.SetZoom(x), zoomTarget, time / 2)
                .SetEase(Ease.OutQuad));
        }

        moveSeq.Insert( delay, zoomSeq );

        moveSeq.OnComplete(
            () => { cameraOnRails = false; if ( callback != null ) { callback(); } }
            );
    }

    /// <summary>
    /// Moves to the next call to action from CallToActionManager, if there is one; the time is left
    /// to ZoomAndCenterOn.
    /// </summary>
    void NextCallToAction()
    {
        NavMapCallToAction nextCallToAction = CallToActionManager.instance.LocateCallToAction( CallToActionManager.Direction.Next );
        
        if ( nextCallToAction != null ) {
            if ( nextCallToAction.externalType == NavMapCallToAction.ExternalType.NO_TYPE ||
                nextCallToAction.externalType == NavMapCallToAction.ExternalType.shuttle ) {
                ZoomAndCenterOn( new Vector2( nextCallToAction.position.x, nextCallToAction.position.y ));
            } else {
                ZoomAndCenterOn( new Vector2( nextCallToAction.position.x - SectorMapPanel.MARKER_OFFSET_X, nextCallToAction.position.y ) );
            }
        } 
    }

    /// <summary>
    /// Rebuilds the markers, then lets the UI panel refresh its call-to-action notification.
    /// </summary>
    private void UpdateCallsToAction()
    {
        CreateAllMapMarkers();

        SectorMapUIPanel p = UIMgr.Instance.FindPanel<SectorMapUIPanel>();
        p.RefreshCallToActionNotification();
    }

    /// <summary>
    /// Waits for the next deserialized response and reads it as an EphemeralQuestResponse. With
    /// rewards, the FX start from the popup's callback; without them they start at once.
    /// </summary>
    public void OnDisputeCompleted( Dispute dispute )
    {
        NetMsg.AfterDeserialize( ( NetMsg.Response response ) => {
            var result = new Rewards.EphemeralQuestResponse();
            response.DeserializeInto( result );

            Rewards rewards = result.rewards;

            if ( result.HasRewards() ) {
                DisputeResolutionPopup.Show(dispute, rewards, () => {
                    BeginResolutionFX( dispute );
                } );
            } else {
                BeginResolutionFX( dispute );
            }
        } );  
    }

	/// <summary>
	/// Goes through instance, so it opens the map and runs the coroutine on the live panel.
	/// </summary>
	public void BeginResolutionFX(Dispute dispute)
   {
        instance.open = true;
        instance.StartCoroutine( DisputeResolutionFX( dispute ) );
    }

    /// <summary>
    /// Each system gets a zoom to a point offset by (+8, -5), 0.5 seconds later its star's
    /// DisputeFX, then a 1 second wait. Three systems take 4.5 seconds before the final zoom to the
    /// dispute marker.
    /// </summary>
    public IEnumerator DisputeResolutionFX ( Dispute dispute )
    {
        var sys = dispute.systems;   // Get the list of systems in the completed dispute
        List<NavMap.System> sysList = new List<NavMap.System>();

        for ( int i = 0; i< sys.Count; i++ ) {
            var s = Account.Instance.character.navMap.FindSystem( sys[ i ] );

            if ( s != null ) {
                sysList.Add( s );
            }
        }

        for ( int i = 0; i < sysList.Count; i++ ) {
        
            var test = sysList[ i ];          

            ZoomAndCenterOn(new Vector2(test.x + 8, test.y - 5), 0.5f);
            yield return new WaitForSeconds( 0.5f );
                   
            test.starMapObj.StartCoroutine( test.starMapObj.DisputeFX() );

            yield return new WaitForSeconds( 1 );
          
        }

        ZoomAndCenterOn(new Vector2(dispute.marker.x, dispute.marker.y), 0.5f);

        yield break;
    }


    /// <summary>
    /// Places the ship on the system without a tween and sets the camera controller there at 50%
    /// zoomed in. The controller part is skipped if it does not exist yet.
    /// </summary>
    void SetNode(Location loc)
    {
        var sys = Account.Instance.character.navMap.FindSystem(loc.system);
        if (sys != null && ship != null)
        {
            var pos = new Vector3(sys.x, sys.y, 0);
            ship.position = pos;
            if ( cameraInputController != null ) {
                cameraInputController.SetPosition( pos.x, pos.y, pos.z );
                cameraInputController.PercentZoomedIn = 0.5f;
            }
        }
        else
        {
            Debug.LogWarning("Could not find node " + loc.system);
        }
    }

    /// <summary>
    /// Stops any tweens on the camera's parent and the ship, leaving them where they are, then
    /// moves the ship to the system over time seconds.
    /// </summary>
    public void GotoNode(Location loc, float time = 1.0f)
    {
        var sys = Account.Instance.character.navMap.FindSystem(loc.system);
        if (sys != null && ship != null)
        {
            // the idea is to pull the ship to this location.
            DOTween.Kill(cam.transform.parent, false);
            DOTween.Kill(ship, false);

            DOTween.To( () => ship.position, x => ship.position = x, new Vector3( sys.x, sys.y, 0 ), time );
        }
        else
        {
            Debug.LogWarning("Could not find node " + loc.system);
        }
    }

    Location currentLocation = null;

    /// <summary>
    /// With a destination in the current system, it runs DoLocalTravel. Otherwise it moves the ship
    /// for 5 seconds, closes the panel layer and warps. Both paths close the map, make the
    /// destination the location and clear the destination before their coroutine starts.
    /// </summary>
    void OnDestinationChanged()
    {
        if (Account.Instance.character.destination != null)
        {
            var dest = Account.Instance.character.destination;
            if (currentLocation.system == dest.system)
            {
                open = false;
                currentLocation = dest;
                Account.Instance.character.location = dest;
                Account.Instance.character.destination = null;

                StartCoroutine(DoLocalTravel(dest));
            }
            else
            {
                GotoNode(dest, 5.0f);

                open = false;

                UIMgr.Instance.CloseLayer(UIMgr.LayerNames.Panel);

                currentLocation = dest;
                Account.Instance.character.location = dest;
                Account.Instance.character.destination = null;

                StartCoroutine(DoWarp(dest));
            }
        }
    }

	/// <summary>
	/// Runs OnDestinationReached if any handler is attached.
	/// </summary>
	public void OnTravelEnd()
	{
		if(OnDestinationReached != null)
		{
			OnDestinationReached();
		}
	}

    /// <summary>
    /// Flies the ship out, fades to black, loads the destination scene, then fades back and flies
    /// the ship in. inSubspaceTravel stays true throughout.
    /// </summary>
    IEnumerator DoLocalTravel(Location dest)
    {
        TelveVia.SpaceShip.instance.inSubspaceTravel = true;

        // Start ship animation
        // At the moment of complete black, we swap ship parents
        TelveVia.FeatureSetup setup = TelveVia.FeatureSetup.currentSetup;
        float time = 0;
        if(setup != null)
        {
            // The fly_out clip plays only when the current anchor has an animation director. A
            // missing or empty clip leaves time at 0.
            AnimationAssistantDirector aad = setup.currentAnchor != null ? setup.currentAnchor.aad : null;
            if(aad != null)
            {
                TelveVia.SpaceShip.instance.transform.SetParent(setup.currentAnchor.ship, true);
                string clip = aad.RandomClipFromDesignation("fly_out");
                if(string.IsNullOrEmpty(clip))
                {
                    time = 0;
                } else
                {
                    time = aad.PlayClip("fly_out", clip, 1f, WrapMode.ClampForever, false);
               }
            }
        }
        // Without a usable clip, it waits 1 second and uses the ship's own travel move instead.
        if(time <= 0)
        {
            time = 1.0f;
            TelveVia.SpaceShip.instance.MoveShipForTravel(true);
        }

        // The 0.75 second fade ends when the clip ends; a 2 second clip waits 1.25 seconds first.
        yield return new WaitForSeconds(Mathf.Max(0.0f, time - 0.75f));

         Color flashColor = Color.black;
        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.75f, flashColor, 0, 1, true));


        // The ship is unparented while the screen is black, so the scene load does not leave it
        // under the old anchor.
        TelveVia.SpaceShip.instance.transform.SetParent(null, true);
        
        yield return StartCoroutine(GameInit.instance.LoadScene(dest, true));
       
        TelveVia.SpaceShip.instance.Goto(-1);

        setup = TelveVia.FeatureSetup.currentSetup;

        // Waits one frame at a time until the loaded scene provides a FeatureSetup.
        while (setup == null)
        {
            yield return null;
            setup = TelveVia.FeatureSetup.currentSetup;
        }

        setup.GetFirstShipParent(true);

        TravelAnchor anchor = setup.currentAnchor;

        // Plays fly_in from the new anchor. Without an anchor, the ship's own travel move is used.
        if (anchor != null && setup.currentAnchor != null)
        {
            TelveVia.SpaceShip.instance.transform.SetParent(anchor.ship, true);
            string clip = anchor.aad.RandomClipFromDesignation("fly_in");
            if (string.IsNullOrEmpty(clip))
            {
                time = 0;
            } else
            {
                time = anchor.aad.PlayClip("fly_in", clip, 1f, WrapMode.ClampForever, false);
            }
        } else
        {
            TelveVia.SpaceShip.instance.MoveShipForTravel(false);
        }

        // A time of 0 or less becomes 1 second of waiting after the fade-in.
        if (time <= 0)
        {
            time = 1.0f;
            TelveVia.SpaceShip.instance.MoveShipForTravel(false);
        }

        // The fade-in runs first and then the clip's duration is waited out, so the arrival plays
        // on screen.
        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.75f, flashColor, 1, 0, false, Ease.InOutQuad));
        yield return new WaitForSeconds(time);

        // The ship faces the postcard camera if one exists, otherwise the first slot's item.
        if (setup.postcardCamera != null)
        {

            TelveVia.SpaceShip.instance.LookAt(setup.postcardCamera, 0.5f);
        } else
        {
            TelveVia.SpaceShip.instance.LookAt(setup.slots[0].item, 0.5f);
        }

        TelveVia.SpaceShip.instance.transform.SetParent(null, true);

        TelveVia.SpaceShip.instance.inSubspaceTravel = false;

        OnTravelEnd();
    }

    /// <summary>
    /// Timeline: 1 second, a 0.35 second flash in and out into warp mode, then the scene load. Next
    /// come a 5 second rotation and background blend, a 0.25 second flash in, restoration of stars,
    /// skybox and layer, the arrival message, and a 0.25 second fade out.
    /// </summary>
    IEnumerator DoWarp(Location dest)
    {
        TelveVia.SpaceShip.instance.inWarp = true;
        TelveVia.SpaceShip.instance.MoveShipForTravel(true);

        yield return Yielders.Seconds(1.0f);


        GameObject sun = SunLight.instance.gameObject;
        Light light = sun.GetComponent<Light>();

        // A disabled copy of the sun light, switched on after the first flash and destroyed at the
        // end of the warp.
        GameObject tempSun = new GameObject("temp sun");
        Light tempLight = tempSun.AddComponent<Light>();
        tempLight.color = light.color;
        tempLight.intensity = light.intensity;
        tempLight.range = light.range;
        tempLight.transform.position = light.transform.position;
        tempLight.transform.rotation = light.transform.rotation;
        tempLight.type = light.type;
        tempLight.enabled = false;

        Color background = SpaceCamera.instance.cam.backgroundColor;
        var ship = TelveVia.SpaceShip.instance;
        Quaternion shipStartRot = ship.transform.rotation;

        Color flashColor = new Color(0.9f, 0.95f, 1f);

        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.35f, flashColor, 0, 1));

        // turn off stars, show background color for warp
        SpaceCamera.instance.SetWarp(true);
        // The ship is moved to layer 27 for the warp and back to layer 17 afterwards.
        ship.transform.SetLayerRecursive(27);

        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.35f, flashColor, 1, 0, false, Ease.InOutQuad));
        tempLight.enabled = true;

       
        yield return StartCoroutine(GameInit.instance.LoadScene(dest, true));

        // The skybox is removed for the 5 second transition so the tweened background color shows;
        // it is restored after the final flash.
        Material skybox = RenderSettings.skybox;
        RenderSettings.skybox = null;

        float fakeTransTime = 5.0f;

        ship.Goto(-1);
        Quaternion end = Quaternion.identity;
    
        if (ship.shipParent != null)
        {
            end = ship.shipParent.rotation;
        }

        // The ship is reset to its rotation from before the load, then rotated over 5 seconds to
        // its new parent's rotation, or to identity if it has no parent.
        ship.transform.rotation = shipStartRot;

        ship.transform.DORotate(end.eulerAngles, fakeTransTime).SetEase(Ease.InOutQuad);
        
        
        // The loaded scene's background color is read, the old one is restored, and the camera
        // then tweens to the new color over the same 5 seconds.
        Color newBackground = SpaceCamera.instance.cam.backgroundColor;
        SpaceCamera.instance.cam.backgroundColor = background;
        SpaceCamera.instance.cam.DOColor(newBackground, fakeTransTime);
        
  
        yield return new WaitForSeconds(fakeTransTime);

        // turn stars back on

        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.25f, flashColor, 0, 1, false, Ease.InOutQuad));
        UnityEngine.Object.DestroyImmediate(tempSun);
        SpaceCamera.instance.SetWarp(false);

        RenderSettings.skybox = skybox;

        ship.transform.SetLayerRecursive(17);

        TelveVia.SpaceShip.instance.inWarp = false;
        TelveVia.SpaceShip.instance.MoveShipForTravel(false);
        // Sends the arrival for the destination place, with the standard error panel as the
        // failure handler.
        MissionMessages.Arrive(dest.place, null, ErrorPanel.DoStandardError);

        yield return StartCoroutine(SceneFader.instance.FadeCoroutine(0.25f, flashColor, 1, 0, false, Ease.InOutQuad));

        OnTravelEnd();
    }
}
