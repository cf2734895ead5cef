/*
 * Drives the look and sound of one ship in a Unity scene. Start creates the audio sources,
 * collects room and widget renderers, records the rest rotation of each weapon muzzle and prepares
 * the shield material; Update then drives engine colours, shield hit fading and the facing of the
 * name label. Visual states come from swapping each hull's material (normal, blueprint, cloak) and
 * tweening shader floats with DOTween, and coroutines put the normal hull material back
 * afterwards. Shots run from CreateBackgroundShots or FireWeapon through QueueShot and Fire, which
 * launch pooled projectiles whose FireContext callbacks show the impact on the target. SetStatusFX
 * switches cloak, engine, shield, weapon and boarded effects through setters that act only when
 * the value changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using Object = UnityEngine.Object;


namespace TelveVia
{
    /// <summary>
    /// Public fields are serialized and set on the prefab. Arrays such as lodRenderers, weapons,
    /// engines, warpParticles and the shipHulls inside each lodRenderer are looped over without
    /// null checks in several methods, so they need to be assigned, even if empty.
    /// </summary>
    public class SpaceShipModel : MonoBehaviour
    {
    #region type / lod definitions

        /// <summary>
        /// Size category stored in shipSize and set per prefab.
        /// </summary>
        public enum ShipSize
        {
            Small,
            Standard,
            Large
        }

        [System.Serializable]
        public class shipHull
        {
            public Renderer hullRenderer;
            public Material hullMat;
            public Material blueprintMat;
            public Material cloakMat;
        }

        [System.Serializable]
        public class lodRenderer
        {
            public SpaceShipModel.shipHull[] shipHulls;
            public Renderer[] impulseRenderer;
            public Renderer[] lightsRenderer;

            /// <summary>
            /// Destroys the three hull materials with DestroyImmediate and then drops the arrays.
            /// After this the entry has a null shipHulls and can't be used by the loops elsewhere
            /// in this class.
            /// </summary>
            public void Clear()
            {
                for(int i = 0; i < shipHulls.Length; ++i ) {
                    GameObject.DestroyImmediate(shipHulls[i].hullMat);
                    GameObject.DestroyImmediate(shipHulls[i].blueprintMat);
                    GameObject.DestroyImmediate(shipHulls[i].cloakMat);
                }
                shipHulls = null;
                impulseRenderer = null;
                lightsRenderer = null;
            }

        }

        [System.Serializable]
        public class WeaponMuzzle
        {
            public Transform muzzle;
            [HideInInspector]
            public Quaternion muzzleOrot;
            [HideInInspector]
            public int weaponIndex;
        }

        [System.Serializable]
        public class Weapon
        {
            public BattleWeaponType weaponType;
            public Projectile bullet;

            public SpaceShipModel.WeaponMuzzle[] weaponMuzzles;
            public float firingAngle;

            /// <summary>
            /// Only drops references. The projectile prefab itself isn't destroyed here.
            /// </summary>
            public void Clear()
            {
                bullet = null;
                weaponMuzzles = null;
            }
        }

        public class WeaponShot
        {
            public float timeStamp;
            public BattleWeaponType weaponType;
            public WeaponHit hit;
        }

        private class FireContext
        {
            internal SpaceShipModel.WeaponMuzzle weaponMuzzle;
            internal SpaceShipModel.Weapon curWeapon;
            internal SpaceShipModel target;
            internal WeaponHit weaponHit;
            internal Transform targetTrans;
            internal GameObject muzzFlash;
            internal GameObject bulletGo;
            internal SpaceShipModel self;

            /// <summary>
            /// Runs when the projectile reaches its destination. It informs listeners and then
            /// picks the impact visuals from the damage numbers in weaponHit.
            /// </summary>
            public void OnBeginHit()
            {
                GameObject hitFx = null;
                // The target's event fires before any visuals. This lets a handler such as
                // OpponentBackgroundDeath start the death sequence at the moment of impact.
                if (target.OnHitByWeapon != null)
                {
                    target.OnHitByWeapon(curWeapon.weaponType, weaponHit, target);
                }
                // The bullet's hit effect plays only for hull-only hits: any shield damage skips
                // it, and the shield ripple below is shown instead.
                if (curWeapon.bullet.hit != null && weaponHit.shieldDamage == 0 && weaponHit.hullDamage > 0)
                {
                    if (weaponHit.critical)
                    {
                        // The effect is spawned at the impact point and parented to the target, so
                        // it moves with the ship. Crit sounds play through the target's
                        // weaponAudio, not the shooter's.
                        hitFx = ObjectPool.Spawn(curWeapon.bullet.critHit, targetTrans.position, weaponMuzzle.muzzle.rotation, SpaceShipModel.kPoolName);
                        hitFx.transform.SetParent(target.transform);
                        if (curWeapon.bullet.soundCrit != null)
                        {
                            target.weaponAudio.PlayOneShot(curWeapon.bullet.soundCrit);
                        }
                    }
                    else
                    {
                        hitFx = ObjectPool.Spawn(curWeapon.bullet.hit, targetTrans.position, weaponMuzzle.muzzle.rotation, SpaceShipModel.kPoolName);
                        hitFx.transform.SetParent(target.transform);
                        if (curWeapon.bullet.soundHit != null)
                        {
                            target.weaponAudio.PlayOneShot(curWeapon.bullet.soundHit);
                        }
                    }
                }
                // Shield damage takes precedence over hull sparks. OnHit writes a full-strength
                // hit into one of the target's shield slots, and FadeMask then decays it.
                if (weaponHit.shieldDamage > 0)
                {
                    target.OnHit(targetTrans.position, 1f);
                }
                else if (weaponHit.hullDamage > 0 && target.shipHitFX != null)
                {
                    // Random.Range with ints excludes the upper bound, so the index is valid for
                    // any non-empty shipHitFX. An empty array would still pass the null check.
                    int index = UnityEngine.Random.Range(0, target.shipHitFX.Length);
                    GameObject shipHit = ObjectPool.Spawn(target.shipHitFX[index], targetTrans.position, weaponMuzzle.muzzle.rotation, SpaceShipModel.kPoolName);
                    shipHit.transform.SetParent(target.transform);
                    // The recycle timer runs as a coroutine on the firing ship (self), not on the
                    // target, so how long it lives depends on that ship's coroutines.
                    self.StartCoroutine(self.DespawnAfterDelay(shipHit, 12f));
                }
                if (hitFx != null)
                {
                    self.StartCoroutine(self.DespawnAfterDelay(hitFx, 1f));
                }
            }

            /// <summary>
            /// Runs once the projectile is done. The bullet was parented to targetTrans in Fire, so
            /// it goes back to the pool before that temporary transform is destroyed.
            /// </summary>
            public void OnFinished()
            {
                ObjectPool.RecycleInstance(bulletGo);
                Object.Destroy(targetTrans.gameObject);
                if (muzzFlash != null)
                {
                    ObjectPool.RecycleInstance(muzzFlash);
                }
                // Putting the muzzle back to its calibrated rotation is what frees it for another
                // shot, because CheckFiringAngle rejects any muzzle that is not at muzzleOrot.
                weaponMuzzle.muzzle.localRotation = weaponMuzzle.muzzleOrot;
            }
        }

        [System.Serializable]
        public class Sounds
        {
            public AudioClip warpBegin;
            public AudioClip warpEnd;
            public AudioClip impulseDriveIdle;
            public AudioClip impulseDriveFullSpeed;

            public void Clear()
            {
                warpBegin = null;
                warpEnd = null;
                impulseDriveIdle = null;
                impulseDriveFullSpeed = null;
            }
        }

        [System.Serializable]
        public class shipEngine
        {
            public Transform trans;
            public GameObject myParticle;
            [HideInInspector]
            public GameObject myParticleInstance;

            public void Clear()
            {
                myParticle = null;
                trans = null;
            }
        }


    #endregion

    #region general vars

        private const float fadeDuration = 1.0f;
        /// <summary>
        /// _Cutoff values for room and widget materials. kStartCutoff is the value set before those
        /// renderers are shown and the one tweened back to before they are turned off; kEndCutoff
        /// is the revealed value Start applies directly.
        /// </summary>
        private const float kStartCutoff = 1.0f;
        private const float kEndCutoff = 0.020f;
        /// <summary>
        /// Pool name used for almost every ObjectPool call in this class; BeginBattle reserves
        /// instances under it.
        /// </summary>
        public static string kPoolName = "combat";

        public ShipSize shipSize = ShipSize.Standard;
        public Transform nameLabel;

        /// <summary>
        /// Created on the first hull collider by CreateNameLabel and compared against in
        /// OnRaycastClick.
        /// </summary>
        public RaycastClickable clickHandler;
        private AudioSource audioSource;
        private AudioSource impulseIdle;
        private AudioSource impulseFull;

        [Header("AnimationAssistantDirector")]
        public AnimationAssistantDirector animAD;

        [Header("HullColliders")]
        public MeshCollider[] hullCollider;

        [Header("Rendering")]
        [Tooltip("Ship Zoom Extents; X = min, Y = Max")]
        public Vector2 shipZoom = new Vector2(0.6f, 6f);
        public lodRenderer[] lodRenderers;
        /// <summary>
        /// Filled by GetRooms during Start. Until then rooms and widgets are null, which is why
        /// ShowRooms only stores the flag before initialization.
        /// </summary>
        private SpaceShipRoom[] rooms;
        private List<Renderer> widgets;
        private bool _initialized;
        /// <summary>
        /// ShowRooms may set this before Start runs; Start then applies it directly, without a
        /// tween.
        /// </summary>
        private bool _showRooms;
        /// <summary>
        /// True while the blueprint view is shown. ToggleBlueprint reads it to pick a direction and
        /// then flips it.
        /// </summary>
        private bool _doFade;
        /// <summary>
        /// Read only by RoomsOn, which enables rooms only when no Ship has been assigned.
        /// </summary>
        private Ship _ship;
        /// <summary>
        /// -1 means no inspectable player, so clicks on the hull do nothing.
        /// </summary>
        private int playerId = -1;
        /// <summary>
        /// Blocks a second inspect request while one is pending. Both the success and the error
        /// callback clear it.
        /// </summary>
        private bool isInspecting;

        private bool _inWarp;
        public float playSpeed { get; set; }
        /// <summary>
        /// The setter acts only on a real change. Entering warp plays the "warpstart" clip, starts
        /// every warp particle system and plays warpBegin; leaving warp does the reverse with
        /// "warpend" and warpEnd. It uses audioSource, so it needs Start to have run.
        /// </summary>
        public bool inWarp
        {
            get
            {
                return _inWarp;
            }
            set
            {
                if(value == _inWarp) {
                    return;
                }
                _inWarp = value;

                if (value)
                {
                    if (animAD != null)
                    {
                        animAD.PlayClip("travel", "warpstart", 1.0f, WrapMode.ClampForever, false);
                    }
                    for(int i = 0; i < warpParticles.Length; ++i ) {
                        warpParticles[i].Play();
                    }
                    if(sounds.warpBegin != null) {
                        audioSource.PlayOneShot(sounds.warpBegin);
                    }
                }
                else
                {
                    if (animAD != null)
                    {
                        animAD.PlayClip("travel", "warpend", 1.0f, WrapMode.ClampForever, false);
                    }
                    for(int i = 0; i < warpParticles.Length; ++i ) {
                        warpParticles[i].Stop();
                    }
                    if (sounds.warpEnd != null)
                    {
                        audioSource.PlayOneShot(sounds.warpEnd);
                    }
                }
            }
        }

        private string nameLabelBundle;

        /// <summary>
        /// The order matters. Audio sources come first because the warp setter and ImpulseFX use
        /// them. Muzzles are calibrated before any shot can be checked against muzzleOrot. Rooms
        /// are gathered before they are shown or hidden, and the shield is set up last.
        /// </summary>
        void Start() {
            // The first source comes from FindOrCreate, while the other three are always added as
            // new components, so each engine loop and the weapon sounds get their own source.
            audioSource = this.FindOrCreate<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.outputAudioMixerGroup = SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.instance.groups.ship_combat;

            impulseIdle = gameObject.AddComponent<AudioSource>();
            impulseIdle.playOnAwake = false;
            impulseIdle.outputAudioMixerGroup = SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.instance.groups.ship_combat;

            impulseFull = gameObject.AddComponent<AudioSource>();
            impulseFull.playOnAwake = false;
            impulseFull.outputAudioMixerGroup = SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.instance.groups.ship_combat;

            // weaponAudio plays fire sounds in Fire and impact sounds when this ship is the target
            // in FireContext.
            weaponAudio = gameObject.AddComponent<AudioSource>();
            weaponAudio.playOnAwake = false;
            weaponAudio.outputAudioMixerGroup = SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.instance.groups.ship_combat;

            if (animAD == null)
            {
                animAD = GetComponentInChildren<AnimationAssistantDirector>();
            }
            // Must run before any shot is fired. Otherwise muzzleOrot and weaponIndex hold
            // defaults, and CheckFiringAngle and Fire would misjudge the muzzles.
            CalibrateWeaponMuzzles();

            _initialized = true;
            GetRooms();
            FindRigidbodys();
            // A room view requested before Start is applied instantly: blueprint materials at
            // _Blueprint 1, cutoffs at kEndCutoff, and _doFade set to true so the next
            // ToggleBlueprint fades the view out.
            if(_showRooms) {
                RoomsOn();
                WidgetsOn();
                BlueprintSwitch();
                _doFade = true;
                FadeRooms(kEndCutoff);
                FadeWidgets(kEndCutoff);
            }
            else {
                RoomsOff();
                WidgetsOff();
            }

            // The engine loops are set up only when the mixer exists. Both loop at full 3D blend
            // with a max distance of 8, and ImpulseFX later drives their volume and pitch.
            if(SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.exists) {
                AudioMixerGroup g = SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>.instance.groups.ship_engines;
                if(sounds.impulseDriveIdle != null) {
                    impulseIdle.clip = sounds.impulseDriveIdle;
                    impulseIdle.loop = true;
                    impulseIdle.spatialBlend = 1f;
                    impulseIdle.Play();
                    impulseIdle.maxDistance = 8;
                    impulseIdle.outputAudioMixerGroup = g;
                }
                if (sounds.impulseDriveFullSpeed != null)
                {
                    impulseFull.clip = sounds.impulseDriveFullSpeed;
                    impulseFull.loop = true;
                    impulseFull.spatialBlend = 1f;
                    impulseFull.maxDistance = 8;
                    impulseFull.Play();
                    impulseFull.outputAudioMixerGroup = g;
                }
            }

            StartShieldSetup();
        }

        void OnDestroy() {
            // Stops pending coroutines first, so that none of them touches the references being
            // nulled below.
            StopAllCoroutines();

            nameLabel = null;
            // Unloads the image bundle that CreateNameLabel recorded; the exists check avoids
            // creating a manager during teardown.
            if (!String.IsNullOrEmpty(nameLabelBundle) && SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.exists)
            {
                SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.UnloadAssetBundle(nameLabelBundle);
                nameLabelBundle = null;
            }

            audioSource = null;
            impulseIdle = null;
            impulseFull = null;

            sounds.Clear();
            sounds = null;
            animAD = null;
            warpParticles = null;
            cloakParticles = null;
            hullCollider = null;
            for(int i = 0; i < lodRenderers.Length; ++i) {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    lodRenderers[i].shipHulls[j].hullMat = null;
                    lodRenderers[i].shipHulls[j].cloakMat = null;
                    lodRenderers[i].shipHulls[j].blueprintMat = null;
                }
                lodRenderers[i].Clear();
            }
            rooms = null;
            widgets = null;
            CombatClear();
            EngineClear();
            DeathClear();
            RepairClear();
            ShieldClear();
            // Unsubscribes from the click manager only if this ship subscribed, which happens when
            // it added a clickHandler.
            if (clickHandler != null && SingletonMonoBehaviour<RaycastClickableMgr, CreateOnRequest>.exists)
            {
                SingletonMonoBehaviour<RaycastClickableMgr, CreateOnRequest>.instance.OnClicked -=
                    OnRaycastClick;
                clickHandler = null;
            }
        }

        /// <summary>
        /// Coroutine. It builds the label from the Resources prefab under parent, sets its text,
        /// sets up click inspection, and then may load the player's image from an asset bundle onto
        /// the decal, fading its _Alpha from 0 to 1 over 0.75 seconds.
        /// </summary>
        public IEnumerator CreateNameLabel(Transform parent, string name, ImageRef image, int playerId = -1) {
            string assetName = string.Empty;
            string assetBundleName = string.Empty;
            if(image != null)
            {
                // With a null image both names stay empty, so the bundle load below is skipped and
                // the decal stays at alpha 0.
                GetAssetBundleNames(image, out assetName, out assetBundleName);
            }
            // Remembered so that OnDestroy can unload the bundle.
            nameLabelBundle = assetBundleName;
            var constLabel = Instantiate<GameObject>(Resources.Load<GameObject>("Space/ships/ship_label"));
            constLabel.transform.parent = parent;
            constLabel.transform.Reset();
            var constName = constLabel.GetComponentInChildren<TextMeshPro>();
            constName.text = name;
            this.playerId = playerId;
            // A click handler is added only once, only on the first hull collider, and only when
            // there is one; its creation also subscribes OnRaycastClick to the manager.
            if(clickHandler == null && hullCollider != null && hullCollider.Length > 0) {
                clickHandler = hullCollider[0].gameObject.AddComponent<RaycastClickable>();
                SingletonMonoBehaviour<RaycastClickableMgr, CreateOnRequest>.instance.OnClicked += OnRaycastClick;
            }
            // Expects the label prefab's second child to be the decal with a MeshRenderer.
            var decalObj = constLabel.transform.GetChild(1).gameObject;
            var mr = decalObj.GetComponent<MeshRenderer>();
            // The decal starts invisible. It becomes visible only if the texture loads, so a
            // failed or empty load leaves it hidden.
            mr.material.SetFloat("_Alpha", 0.0f);
            if(!String.IsNullOrEmpty(assetBundleName) && !string.IsNullOrEmpty(assetName))
            {
                // The asset is loaded asynchronously and the operation is polled once per frame
                // until it completes.
                AssetBundleLoadAssetOperation rQ =
                    SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetAsync(
                        assetBundleName, assetName);
                while (!rQ.IsDone())
                {
                    yield return null;
                }

                Texture2D tex = AssetBundleManager.ConvertObject<Texture2D>(rQ.GetAsset());
                if(tex != null) {
                    mr.material.SetTexture("_MainTex", tex);
                    mr.material.DOFloat(1.0f, "_Alpha", 0.75f);
                }

                // Moves the decal left by half the text width; for example, a bounds extent of 0.8
                // puts it at local x -0.8, next to the start of the centred name.
                float halfWidth = constName.bounds.extents.x;
                decalObj.transform.localPosition = new Vector3(-halfWidth, 0, 0);
            }
        }

        private void OnRaycastClick(RaycastClickable obj)
        {
            // The manager raises OnClicked for every clickable, so the sender is compared with
            // this ship's own handler. A pending request or playerId -1 ignores the click.
            if(obj == clickHandler && playerId != -1 && !isInspecting) {
                isInspecting = true;
                LoginMessages.PlayerInspect(playerId, success => {
                    var playerPublic = new PlayerPublic();
                    success.DeserializeInto("player", playerPublic);
                    UIMgr.Instance.FindPanel<PlayerInspectorPanel>().Set(playerPublic);
                    isInspecting = false;
                }, error => {
                    isInspecting = false;
                });
            }
        }

        /// <summary>
        /// Works out bundle and asset names from an ImageRef. Without atlas info, a file
        /// "/ui/icons/ship.png" is cut at its first "." to "/ui/icons/ship", giving the asset
        /// "ship"; the leading slash is dropped and slashes become underscores, giving the bundle
        /// "images_ui_icons_ship". The first character is read directly, so file has to be
        /// non-empty.
        /// </summary>
        private void GetAssetBundleNames(ImageRef imageRef, out string assetName, out string assetBundleName)
        {
            if (String.IsNullOrEmpty(imageRef.spriteAtlasInfo))
            {
                assetBundleName = imageRef.file;
                if (assetBundleName.Contains("."))
                {
                    assetBundleName = assetBundleName.Substring(0, assetBundleName.IndexOf("."));
                }
                assetName = assetBundleName;
                if (assetName.Contains(("/")))
                {
                    assetName = assetName.Substring(assetName.LastIndexOf("/") + 1);
                }
                if (assetBundleName[0] == '/')
                {
                    assetBundleName = assetBundleName.Substring(1);
                }
                assetBundleName = assetBundleName.Replace("/", "_");
                assetBundleName = "images_" + assetBundleName;
            }
            else
            {
                // With atlas info, the same string serves as both bundle and asset name.
                assetName = imageRef.spriteAtlasInfo;
                assetBundleName = imageRef.spriteAtlasInfo;
            }
        }

        /// <summary>
        /// Finds rooms and the renderers tagged "Ship_Widgets" under the ship.
        /// GetComponentsInChildren without includeInactive covers active objects only.
        /// </summary>
        private void GetRooms() {
            rooms = GetComponentsInChildren<SpaceShipRoom>();
            Renderer[] temprend = GetComponentsInChildren<Renderer>();
            widgets = new List<Renderer>();
            for (int i = 0; i < temprend.Length; ++i) {
                Renderer r = temprend[i];
                if (r.gameObject.tag == "Ship_Widgets") {
                    widgets.Add(r);
                }
            }
        }

        public void SetShip(Ship ship) {
            _ship = ship;
        }

        /// <summary>
        /// Hides only the room renderers and leaves the SpaceShipRoom components as they are; every
        /// room object needs a Renderer.
        /// </summary>
        private void RoomsOff() {
            for (int i = 0; i < rooms.Length; ++i) {
                rooms[i].GetComponent<Renderer>().enabled = false;
            }
        }

        /// <summary>
        /// Rooms are shown and enabled only when no Ship is set; once SetShip has given one, this
        /// call switches them off instead.
        /// </summary>
        private void RoomsOn() {
            for (int i = 0; i < rooms.Length; ++i) {
                SpaceShipRoom r = rooms[i];
                bool state = _ship == null;
                r.enabled = state;
                r.GetComponent<Renderer>().enabled = state;
            }
        }

        /// <summary>
        /// Linear search by modelLookup that returns the first match, or null. It needs rooms, so
        /// it works only after Start.
        /// </summary>
        public SpaceShipRoom RoomForLookup(string lookup)
        {
            for (int i = 0; i < rooms.Length; ++i)
            {
                SpaceShipRoom r = rooms[i];
                if (r.modelLookup == lookup)
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// A repeated value does nothing, and before Start the flag is only stored. Showing
        /// switches rooms, widgets and blueprint materials on first. In both directions cutoffs are
        /// reset and ToggleBlueprint runs, and ToggleBlueprint picks its direction from _doFade
        /// rather than from showRooms.
        /// </summary>
        public void ShowRooms(bool showRooms) {
            if(showRooms == _showRooms) {
                return;
            }
            _showRooms = showRooms;
            if(!_initialized) {
                return;
            }

            if(showRooms) {
                RoomsOn();
                WidgetsOn();
                BlueprintOn();
            }
            WidgetsPrepFade();
            ToggleBlueprint();

        }

        public void WidgetsOff() {
            for (int i = 0; i < widgets.Count; ++i) {
                Renderer r = widgets[i];
                r.enabled = false;
            }
        }

        /// <summary>
        /// The cutoff is set to kStartCutoff before enabling, so widgets appear at the hidden end
        /// of the fade and are then tweened in.
        /// </summary>
        public void WidgetsOn() {
            for (int i = 0; i < widgets.Count; ++i) {
                Renderer r = widgets[i];
                r.material.SetFloat("_Cutoff", kStartCutoff);
                r.enabled = true;
            }
        }

        private void BlueprintOff() {
            SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.enabled = false;
            for(int i = 0; i < lodRenderers.Length; ++i) {
                for(int j = 0; j < lodRenderers[i].shipHulls.Length; ++j) {
                    lodRenderers[i].shipHulls[j].hullRenderer.material = lodRenderers[i].shipHulls[j].hullMat;
                }
            }
        }

        /// <summary>
        /// Also switches on the SpaceCamera screen overlay, so a SpaceCamera instance must exist.
        /// </summary>
        private void BlueprintOn()
        {
            SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.enabled = true;
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    lodRenderers[i].shipHulls[j].hullRenderer.material = lodRenderers[i].shipHulls[j].blueprintMat;
                }
            }
        }

        /// <summary>
        /// Immediate blueprint look with no tween and no overlay change; Start uses it when rooms
        /// were requested before initialization.
        /// </summary>
        public void BlueprintSwitch() {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    lodRenderers[i].shipHulls[j].hullRenderer.material = lodRenderers[i].shipHulls[j].blueprintMat;
                    // Renderer.material returns a per-renderer instance, so this float affects
                    // only this ship's copy, not other ships that share the asset.
                    lodRenderers[i].shipHulls[j].hullRenderer.material.SetFloat("_Blueprint", 1f);
                }
                if (lodRenderers[i].impulseRenderer != null && lodRenderers[i].impulseRenderer.Length > 0)
                {
                    for (int j = 0; j < lodRenderers[i].impulseRenderer.Length; ++j)
                    {
                        lodRenderers[i].impulseRenderer[j].material.SetFloat("_Blueprint", 1f);
                    }
                }
                if (lodRenderers[i].lightsRenderer != null && lodRenderers[i].lightsRenderer.Length > 0)
                {
                    for (int j = 0; j < lodRenderers[i].lightsRenderer.Length; ++j)
                    {
                        lodRenderers[i].lightsRenderer[j].material.SetFloat("_Blueprint", 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Resets room and widget cutoffs to kStartCutoff so ToggleBlueprint's tweens start from a
        /// known value.
        /// </summary>
        private void WidgetsPrepFade() {
            for (int i = 0; i < widgets.Count; ++i) {
                Renderer r = widgets[i];
                r.material.SetFloat("_Cutoff", kStartCutoff);
            }
            for (int i = 0; i < rooms.Length; ++i) {
                Renderer r = rooms[i].GetComponent<Renderer>();
                r.material.SetFloat("_Cutoff", kStartCutoff);
            }
        }

        private void FadeWidgets(float target) {
            for (int i = 0; i < widgets.Count; ++i) {
                Renderer r = widgets[i];
                r.material.SetFloat("_Cutoff", target);
            }
        }

        private void FadeRooms(float target) {
            for (int i = 0; i < rooms.Length; ++i) {
                Renderer r = rooms[i].GetComponent<Renderer>();
                r.material.SetFloat("_Cutoff", target);
            }
        }

        /// <summary>
        /// Engine colours update only in combat. The shield mask is decayed every frame while a
        /// shield exists, and the label turns toward the camera.
        /// </summary>
        void Update() {
            if(inCombat) {
                UpdateEngines();
            }

            if(shield != null)
            {
                FadeMask();
            }

            if(nameLabel != null) {
                if(SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.exists) {
                    Transform cameraTransform = SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.transform;
                    var camPos = cameraTransform.position;
                    // The look direction runs from the ship's position, not the label's, to the
                    // camera, so the label's forward axis points at the camera.
                    nameLabel.transform.rotation = Quaternion.LookRotation((camPos - transform.position).normalized);
                }
            }
        }

        /// <summary>
        /// Two directions chosen by _doFade, each tweening over 1 second. Revealing turns on the
        /// overlay and raises its intensity to 1, assigns blueprint materials, tweens _Blueprint to
        /// 1 and tweens room and widget cutoffs to 0.1. Hiding reverses the tweens, and after 1
        /// second ResetMaterial puts hullMat back while ResetWidgets switches the renderers and
        /// overlay off.
        /// </summary>
        public void ToggleBlueprint() {
            if(!_doFade) {
                SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.enabled = true;
                DOTween.To(() => SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.intensity,
                        x => SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.intensity = x, 1f, 1f);
                for(int i = 0; i < lodRenderers.Length; ++i) {
                    for(int j = 0; j < lodRenderers[i].shipHulls.Length; ++j) {
                        lodRenderers[i].shipHulls[j].hullRenderer.material = lodRenderers[i].shipHulls[j].blueprintMat;
                        lodRenderers[i].shipHulls[j].hullRenderer.material.DOFloat(1f, "_Blueprint", 1f);
                    }
                    if (lodRenderers[i].impulseRenderer != null && lodRenderers[i].impulseRenderer.Length > 0)
                    {
                        for (int j = 0; j < lodRenderers[i].impulseRenderer.Length; ++j)
                        {
                            lodRenderers[i].impulseRenderer[j].material.DOFloat(1f, "_Blueprint", 1f);
                        }
                    }
                    if (lodRenderers[i].lightsRenderer != null && lodRenderers[i].lightsRenderer.Length > 0)
                    {
                        for (int j = 0; j < lodRenderers[i].lightsRenderer.Length; ++j)
                        {
                            lodRenderers[i].lightsRenderer[j].material.DOFloat(1f, "_Blueprint", 1f);
                        }
                    }
                }
                for (int i = 0; i < widgets.Count; ++i) {
                    Renderer r = widgets[i];
                    // The reveal target here is 0.1, while Start's instant reveal uses kEndCutoff.
                    r.material.DOFloat(0.1f, "_Cutoff", 1f);
                }
                for (int i = 0; i < rooms.Length; ++i) {
                    Renderer r = rooms[i].GetComponent<Renderer>();
                    r.material.DOFloat(0.1f, "_Cutoff", 1f);
                }
                _doFade = true;
            }
            else {
                for(int i = 0; i < lodRenderers.Length; ++i) {
                    for(int j = 0; j < lodRenderers[i].shipHulls.Length; ++j) {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.DOFloat(0f, "_Blueprint", 1f);
                    }
                    if (lodRenderers[i].impulseRenderer != null && lodRenderers[i].impulseRenderer.Length > 0)
                    {
                        for (int j = 0; j < lodRenderers[i].impulseRenderer.Length; ++j)
                        {
                            lodRenderers[i].impulseRenderer[j].material.DOFloat(0f, "_Blueprint", 1f);
                        }
                    }
                    if (lodRenderers[i].lightsRenderer != null && lodRenderers[i].lightsRenderer.Length > 0)
                    {
                        for (int j = 0; j < lodRenderers[i].lightsRenderer.Length; ++j)
                        {
                            lodRenderers[i].lightsRenderer[j].material.DOFloat(0f, "_Blueprint", 1f);
                        }
                    }
                }
                for (int i = 0; i < rooms.Length; ++i) {
                    Renderer r = rooms[i].GetComponent<Renderer>();
                    r.material.DOFloat(kStartCutoff, "_Cutoff", 1f);
                }
                for (int i = 0; i < widgets.Count; ++i) {
                    Renderer r = widgets[i];
                    r.material.DOFloat(kStartCutoff, "_Cutoff", 1f);
                }
                DOTween.To(() => SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.intensity,
                        x => SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.intensity = x, 0f, 1f);
                // The 1 second waits match the tween durations above, so materials and renderers
                // switch only after the fade has finished.
                StartCoroutine(ResetMaterial(1.0f));
                StartCoroutine(ResetWidgets(1.0f));
                _doFade = false;
            }
        }

        /// <summary>
        /// Final step of hiding the blueprint: turns off widget and room renderers and the camera
        /// overlay.
        /// </summary>
        private IEnumerator ResetWidgets(float timer) {
            yield return new WaitForSeconds(timer);
            WidgetsOff();
            RoomsOff();
            SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>.instance.screenOverlay.enabled = false;
        }



        private const string kModelPrefix = "model_";
        private const string kProxyPrefix = "proxy_";

        /// <summary>
        /// Non-players, or any ship when the variant level isn't Full, use a "proxy_" bundle if one
        /// exists: "model_cruiser" becomes "proxy_cruiser", falling back to "model_cruiser" when no
        /// proxy exists. Replace changes every occurrence of the prefix.
        /// </summary>
        private static string GetModelName(string name, bool isPlayer)
        {
            string bundleName = name;

            // TEST IF PROXY EXISTS
            if (!isPlayer || AssetBundleManager.variantLevel != ClientSettings.VariantLevel.Full)
            {
                // TRY REPLACE A PROXY
                bundleName = bundleName.Replace(kModelPrefix, kProxyPrefix);
                bool proxyExists = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>
                    .instance.AssetBundleExists(bundleName);
                // IF NO PROXY, USE MODEL INSTEAD
                if (!proxyExists)
                {
                    bundleName = name;
                }
            }
            return bundleName;
        }

        /// <summary>
        /// Resolves the same bundle name as LoadModel for the same arguments, so the load and the
        /// unload match. It does nothing when no manager exists.
        /// </summary>
        public static void UnloadModel(string name, bool isPlayer = false)
        {
            if (SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.exists)
            {
                string bundleName = GetModelName(name, isPlayer);
                SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.UnloadAssetBundle(bundleName);
            }
        }

        /// <summary>
        /// Uses the bundle name as the asset name too, so each model bundle holds an asset with its
        /// own name.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadModel(string name, bool isPlayer = false)
        {
            string bundleName = GetModelName(name, isPlayer);
            return SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>
                .instance.LoadAssetAsync(bundleName, bundleName);
        }

        /// <summary>
        /// Instantiates a fresh copy rather than a pooled one, centred on the ship with world
        /// rotation reset, and destroys it after 2 seconds.
        /// </summary>
        public void PlayScanFX()
        {
            if(scanFX != null) {
                GameObject g = (GameObject)Object.Instantiate(scanFX);
                g.transform.SetParent(transform);
                g.transform.localPosition = Vector3.zero;
                g.transform.rotation = Quaternion.identity;
                Object.Destroy(g, 2f);
            }
        }

        #endregion

        #region boarded states etc

        [Header("Scanning FX")]
        public GameObject scanFX;

        private bool _boardedState;
        /// <summary>
        /// Acts only on a false-to-true change, by starting CreateBoardedExplosions. That coroutine
        /// ends on its first check after the flag clears.
        /// </summary>
        private bool boardedState
        {
            get
            {
                return _boardedState;
            }
            set
            {
                if (_boardedState == value)
                {
                    return;
                }
                _boardedState = value;

                if (value)
                {
                    StartCoroutine(CreateBoardedExplosions());
                }
            }
        }

        /// <summary>
        /// Loops while _boardedState is true, waiting a random 0 to 1 seconds each pass.
        /// </summary>
        private IEnumerator CreateBoardedExplosions()
        {
            while (_boardedState)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 1.0f));
            }
            yield break;
        }

        #endregion

        #region cloaking


        [Header("Cloak FX")]
        public ParticleSystem cloakParticles;
        public GameObject cloakContainer;
        /// <summary>
        /// Duration in seconds of each _Cloak tween, and the delay before CloakFade puts the normal
        /// hull material back after uncloaking.
        /// </summary>
        private float cloakTimer = 1.5f;

        private bool _cloakState;

        /// <summary>
        /// Vertex positions and normals of all hull collider meshes, stored back to back in each
        /// mesh's local space. They are built on first use by CacheVertexData.
        /// </summary>
        private Vector3[] meshVertexCache;
        private Vector3[] meshNormalCache;

        /// <summary>
        /// Two passes: first sum the vertex counts, then copy each mesh at a running offset.
        /// Colliders of 100 and 50 vertices give 150-entry arrays, with the second mesh starting at
        /// index 100. Mesh.vertices and normals return new arrays on each access.
        /// </summary>
        private void CacheVertexData()
        {
            int totalVertexCount = 0;
            for(int assetBundleName = 0; assetBundleName < hullCollider.Length; ++assetBundleName)
            {
                totalVertexCount += hullCollider[assetBundleName].sharedMesh.vertexCount;
            }

            meshVertexCache = new Vector3[totalVertexCount];
            meshNormalCache = new Vector3[totalVertexCount];

            int offsetIndex = 0;
            for(int i = 0; i < hullCollider.Length; ++i)
            {
                MeshCollider meshCollider = hullCollider[i];

                System.Array.Copy(meshCollider.sharedMesh.vertices, 0, meshVertexCache, offsetIndex, meshCollider.sharedMesh.vertexCount);
                System.Array.Copy(meshCollider.sharedMesh.normals, 0, meshNormalCache, offsetIndex, meshCollider.sharedMesh.vertexCount);
                offsetIndex += meshCollider.sharedMesh.vertexCount;
            }
        }

        /// <summary>
        /// v = 0 means "pick at random", so index 0 can't be asked for explicitly. An index at or
        /// past the cache length returns Vector3.zero; an empty cache gives Range(0, 0) = 0 and so
        /// also returns zero.
        /// </summary>
        public Vector3 CollisionPointOnMesh(int v = 0)
        {
            if(meshVertexCache == null) {
                CacheVertexData();
            }

            if (v == 0) {
                v = UnityEngine.Random.Range(0, meshVertexCache.Length);
            }

            var targetMetaPoint = Vector3.zero;
            if(meshVertexCache.Length > v) {
                targetMetaPoint = meshVertexCache[v];
            }

            return targetMetaPoint;
        }

        /// <summary>
        /// Same random rule for v = 0. Any other v is used as an index directly, so callers must
        /// keep it below the cache length.
        /// </summary>
        public Vector3 CollisionNormalOnMesh(int v = 0)
        {
            if (meshVertexCache == null)
            {
                CacheVertexData();
            }
            if (v == 0)
            {
                v = UnityEngine.Random.Range(0, meshNormalCache.Length);
            }


            Vector3 result = meshNormalCache[v];
            return result;
        }

        /// <summary>
        /// Drops the cloakMat references only; the material currently on each renderer is left
        /// alone.
        /// </summary>
        public void CloakCleanup()
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    if (lodRenderers[i].shipHulls[j].cloakMat != null)
                    {
                        lodRenderers[i].shipHulls[j].cloakMat = null;
                    }
                }
            }
        }

        private bool cloakState
        {
            get
            {
                return _cloakState;
            }
            set
            {
                if (_cloakState == value)
                {
                    return;
                }
                _cloakState = value;
                float target = value? 1f : 0f;
                CloakFade(target);
            }
        }

        //fades cloak  1 = cloaked, 0 = full
        public void CloakFade(float target)
        {
            EnableAllRenderers();
            float init = 1;
            if (target > 0.5f)
            {
                init = 0f;
            }

            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                lodRenderer lr = lodRenderers[i];
                for (int j = 0; j < lr.shipHulls.Length; ++j)
                {
                    lr.shipHulls[j].hullRenderer.material = lr.shipHulls[j].cloakMat;
                    lr.shipHulls[j].hullRenderer.material.SetFloat("_Cloak", init);
                    lr.shipHulls[j].hullRenderer.material.DOFloat(target, "_Cloak", cloakTimer);
                }
                if (lr.impulseRenderer != null)
                {
                    for (int j = 0; j < lr.impulseRenderer.Length; ++j)
                    {
                        if (lr.impulseRenderer[j] != null)
                        {
                            lr.impulseRenderer[j].material.SetFloat("_Cloak", init);
                            lr.impulseRenderer[j].material.DOFloat(target, "_Cloak", cloakTimer);
                        }
                    }
                }
                if (lr.lightsRenderer != null)
                {
                    for (int j = 0; j < lr.lightsRenderer.Length; ++j)
                    {
                        if (lr.lightsRenderer[j] != null)
                        {
                            lr.lightsRenderer[j].material.SetFloat("_Cloak", init);
                            lr.lightsRenderer[j].material.DOFloat(target, "_Cloak", cloakTimer);
                        }
                    }
                }
                // When uncloaking, ResetMaterial puts hullMat back after cloakTimer. It is started
                // once per lodRenderers entry, and each run restores all hulls.
                if (target <= 0.5f)
                {
                    StartCoroutine(ResetMaterial(cloakTimer));
                }
            }

            // The cloak particle container defaults to the particles' parent. ResetMaterial
            // deactivates it again.
            if (cloakParticles != null)
            {
                if (cloakContainer == null)
                {
                    cloakContainer = cloakParticles.transform.parent.gameObject;
                }
                cloakContainer.SetActive(true);
                cloakParticles.Play();
            }
        }

        /// <summary>
        /// Instant version of CloakFade: no tween, no renderer enabling and no material restore.
        /// Respawn uses it to start fully cloaked.
        /// </summary>
        public void SetCloak(float target)
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                lodRenderer lr = lodRenderers[i];
                for (int j = 0; j < lr.shipHulls.Length; ++j)
                {
                    lr.shipHulls[j].hullRenderer.material = lr.shipHulls[j].cloakMat;
                    lr.shipHulls[j].hullRenderer.material.SetFloat("_Cloak", target);
                }
                if (lr.impulseRenderer != null)
                {
                    for (int j = 0; j < lr.impulseRenderer.Length; ++j)
                    {
                        if (lr.impulseRenderer[j] != null)
                        {
                            lr.impulseRenderer[j].material.SetFloat("_Cloak", target);
                        }
                    }
                }
                if (lr.lightsRenderer != null)
                {
                    for (int j = 0; j < lr.lightsRenderer.Length; ++j)
                    {
                        if (lr.lightsRenderer[j] != null)
                        {
                            lr.lightsRenderer[j].material.SetFloat("_Cloak", target);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by ToggleBlueprint and CloakFade. After the delay it assigns hullMat to every
        /// hull and hides the cloak container; _Blueprint and _Cloak on impulse and light materials
        /// keep their tweened values.
        /// </summary>
        private IEnumerator ResetMaterial(float timer)
        {
            yield return new WaitForSeconds(timer);
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    lodRenderers[i].shipHulls[j].hullRenderer.material = lodRenderers[i].shipHulls[j].hullMat;
                }
            }
            if(cloakContainer != null) {
                cloakContainer.SetActive(false);
            }
        }

        #endregion

        #region weapons

        [Header("Weapons")]
        public Weapon[] weapons;

        public LayerMask layerHull;
        /// <summary>
        /// Only layerShield is used for raycasts here, in ConvertHullToShield.
        /// </summary>
        public LayerMask layerShield;
        [HideInInspector]
        private List<GameObject> fizzles = new List<GameObject>();
        public GameObject[] shipHitFX;

        /// <summary>
        /// OnHitByWeapon fires on the ship that is hit, from FireContext. OnFireWeapon fires on the
        /// shooter in Fire, with whether the shot hits.
        /// </summary>
        public event Action<BattleWeaponType, WeaponHit, SpaceShipModel> OnHitByWeapon;
        public event Action<BattleWeaponType, bool> OnFireWeapon;

        /// <summary>
        /// Setting the events to null drops all subscribers. After this, weapons is null, so any
        /// later firing or calibration would have no weapons to loop over.
        /// </summary>
        public void CombatClear()
        {
            OnHitByWeapon = null;
            OnFireWeapon = null;
            weaponAudio = null;

            for (int i = 0; i < weapons.Length; ++i)
            {
                weapons[i].Clear();
            }
            weapons = null;

            fizzles = null;
            shipHitFX = null;
        }

        public AudioSource weaponAudio { get; private set; }

        /// <summary>
        /// Records each muzzle's current local rotation as its rest pose, together with its
        /// weapon's array index. The order of weapons must not change afterwards, because Fire
        /// indexes weapons with weaponIndex.
        /// </summary>
        public void CalibrateWeaponMuzzles()
        {
            for (int i = 0; i < weapons.Length; ++i)
            {
                if (weapons[i] != null)
                {
                    for (int j = 0; j < weapons[i].weaponMuzzles.Length; ++j)
                    {
                        WeaponMuzzle wm = weapons[i].weaponMuzzles[j];
                        if (wm != null && wm.muzzle != null)
                        {
                            wm.muzzleOrot = wm.muzzle.localRotation;
                            wm.weaponIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each property receives true when its flag is set in status. Each setter acts only on a
        /// change, so sending the same status again does nothing.
        /// </summary>
        public void SetStatusFX(ShipBattle.UnitStatus status)
        {
            cloakState = (status & ShipBattle.UnitStatus.Cloak) != 0;
            criticalEngineState = (status & ShipBattle.UnitStatus.EnginesOffline) != 0;
            shieldState = (status & ShipBattle.UnitStatus.ShieldsOffline) != 0;
            weaponState = (status & ShipBattle.UnitStatus.WeaponsOffline) != 0;
            boardedState = (status & ShipBattle.UnitStatus.Boarded) != 0;
        }

        /// <summary>
        /// StopAllCoroutines stops every coroutine on this component: queued shots, Fire waits,
        /// despawn timers, material restores and shield power transitions.
        /// </summary>
        public void BeginShot()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Builds the vertex cache used for aim points, then reserves one pooled instance of each
        /// projectile, impact, muzzle-flash and ship-hit effect, and pre-spawns the shield power
        /// effects, all under kPoolName.
        /// </summary>
        public void BeginBattle()
        {
            if (meshVertexCache == null)
            {
                CacheVertexData();
            }
            for (int i = 0; i < weapons.Length; ++i)
            {
                if (weapons[i] != null)
                {
                    Weapon w = weapons[i];
                    if (w.bullet != null)
                    {
                        ObjectPool.ReserveMore(w.bullet.gameObject, 1, kPoolName);
                        if (w.bullet.fizzle != null)
                        {
                            ObjectPool.ReserveMore(w.bullet.fizzle, 1, kPoolName);
                        }
                        if (w.bullet.hit != null)
                        {
                            ObjectPool.ReserveMore(w.bullet.hit, 1, kPoolName);
                        }
                        if (w.bullet.muzzleFlash != null)
                        {
                            ObjectPool.ReserveMore(w.bullet.muzzleFlash, 1, kPoolName);
                        }
                        if (w.bullet.critHit != null)
                        {
                            ObjectPool.ReserveMore(w.bullet.critHit, 1, kPoolName);
                        }
                    }
                }
            }
            if (shipHitFX != null)
            {
                for (int i = 0; i < shipHitFX.Length; ++i)
                {
                    ObjectPool.ReserveMore(shipHitFX[i], 1, kPoolName);
                }
            }
            if (shieldPowerOffParticle != null)
            {
                ObjectPool.PreSpawn(shieldPowerOffParticle, 1, kPoolName);
            }
            if (shieldPowerOnParticle != null)
            {
                ObjectPool.PreSpawn(shieldPowerOnParticle, 1, kPoolName);
            }
        }

        /// <summary>
        /// Random.Range(1, 3) gives 1 or 2 hits and Range(0, 2) gives 0 or 1 miss; a winner fires
        /// exactly one hit. With 3 shots the interval is 0.333, and shot 2 fires at 0.667 plus up
        /// to 40% more (0.267), so every shot lands within about one second. Hits carry 1 hull
        /// damage and 0 or 1 shield damage.
        /// </summary>
        public void CreateBackgroundShots(SpaceShipModel opponent, float clipDur, bool iWin, bool someoneDies)
        {
            int hits = UnityEngine.Random.Range(1, 3);
            int misses = UnityEngine.Random.Range(0, 2);
            if (iWin)
            {
                hits = 1;
                misses = 0;
            }
            int totalShots = hits + misses;
            float interval = 1f / totalShots;
            for (int i = 0; i < totalShots; ++i)
            {
                WeaponShot shot = new WeaponShot();
                if (i < hits)
                {
                    shot.hit = new WeaponHit();
                    shot.hit.hullDamage = 1;
                    shot.hit.shieldDamage = UnityEngine.Random.Range(0, 2);
                }
                else
                {
                    shot.hit = new WeaponHit();
                    shot.hit.hullDamage = 0;
                    shot.hit.shieldDamage = 0;
                }
                shot.timeStamp = i * interval + UnityEngine.Random.Range(0f, i * interval * 0.4f);
                // A uniform draw above 0.3 picks Phaser, so about 70% of background shots are
                // phasers and the rest torpedoes.
                shot.weaponType = UnityEngine.Random.Range(0f, 1f) > 0.3 ? BattleWeaponType.Phaser : BattleWeaponType.Torpedo;
                StartCoroutine(QueueShot(shot, opponent));
            }
            // When this ship wins, the opponent's first weapon hit triggers its death.
            if (iWin)
            {
                opponent.OnHitByWeapon += OpponentBackgroundDeath;
            }
        }

        /// <summary>
        /// Unsubscribes before calling Death, so only the first hit starts a death sequence.
        /// </summary>
        private void OpponentBackgroundDeath(BattleWeaponType arg1, WeaponHit arg2, SpaceShipModel model)
        {
            model.OnHitByWeapon -= OpponentBackgroundDeath;
            model.Death(7f);
        }

        /// <summary>
        /// Waits timeStamp seconds, then fires only if the target still exists (Unity's null check)
        /// and isn't dead.
        /// </summary>
        public IEnumerator QueueShot(WeaponShot shot, SpaceShipModel target)
        {
            yield return new WaitForSeconds(shot.timeStamp);
            if (target != null && !target.isDead)
            {
                FireWeapon(target, shot);
            }
        }

        /// <summary>
        /// The random collider index only checks that a mesh is present; the point itself comes
        /// from the vertex cache of all hull colliders and is transformed by the ship's transform.
        /// Without a usable MeshFilter it falls back to the ship's pivot. hullCollider needs at
        /// least one element.
        /// </summary>
        public Vector3 FindTargetPoint(SpaceShipModel target)
        {
            int index = UnityEngine.Random.Range(0, target.hullCollider.Length);
            MeshFilter meshFilter = null;
            if (target.hullCollider[index] != null && target.hullCollider[index].gameObject != null)
            {
                meshFilter = target.hullCollider[index].gameObject.GetComponent<MeshFilter>();
            }
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return target.transform.position;
            }
            Vector3 localPoint = target.CollisionPointOnMesh(0);
            Vector3 worldPoint = target.transform.TransformPoint(localPoint);
            return worldPoint;
        }

        public void FireWeapon(SpaceShipModel target, WeaponShot shot)
        {
            Vector3 targetPoint = target.transform.position;
            if (target.hullCollider != null)
            {
                targetPoint = FindTargetPoint(target);
            }
            WeaponMuzzle chosenMuzzle = null;
            int candidates = 0;
            bool hasWeaponType = false;
            // Reservoir sampling: the k-th valid muzzle replaces the choice with probability 1/k,
            // so each valid muzzle is equally likely. With 3 valid muzzles, the third wins 1/3 of
            // the time and the second survives with 1/2 × 2/3 = 1/3.
            for (int i = 0; i < weapons.Length; ++i)
            {
                Weapon w = weapons[i];
                if ((w.weaponType & shot.weaponType) != 0)
                {
                    hasWeaponType = true;
                    for (int j = 0; j < w.weaponMuzzles.Length; ++j)
                    {
                        WeaponMuzzle wm = w.weaponMuzzles[j];
                        if (wm != null && CheckFiringAngle(w, wm, targetPoint, target))
                        {
                            candidates++;
                            if (UnityEngine.Random.Range(0, candidates) == 0)
                            {
                                chosenMuzzle = wm;
                            }
                        }
                    }
                }
            }
            // If the ship has no weapon of this type, the shot is dropped. If it has one but no
            // muzzle is at rest and in arc, the shot is queued again 0.01 seconds later, and this
            // repeats until a muzzle frees up or the target dies.
            if (chosenMuzzle == null)
            {
                if (!hasWeaponType)
                {
                    return;
                }
                shot.timeStamp = 0.01f;
                StartCoroutine(QueueShot(shot, target));
                return;
            }
            if (shot.hit != null)
            {
                // Shots that do shield damage aim at the shield surface in front of the hull point
                // rather than at the hull.
                if (shot.hit.shieldDamage > 0)
                {
                    StartCoroutine(Fire(chosenMuzzle, target, ConvertHullToShield(chosenMuzzle, targetPoint, target), shot.hit));
                }
                else
                {
                    StartCoroutine(Fire(chosenMuzzle, target, targetPoint, shot.hit));
                }
            }
            else
            {
                StartCoroutine(Fire(chosenMuzzle, target, targetPoint, shot.hit));
            }
        }

        /// <summary>
        /// A muzzle still turned toward an earlier target counts as busy and is rejected. Otherwise
        /// the target must lie strictly within the firingAngle cone around the muzzle's forward
        /// axis.
        /// </summary>
        public bool CheckFiringAngle(Weapon weap, WeaponMuzzle weapon, Vector3 targetPoint, SpaceShipModel enemy)
        {
            if (weapon.muzzle.localRotation != weapon.muzzleOrot)
            {
                return false;
            }
            if (Vector3.Dot(weapon.muzzle.forward, (targetPoint - weapon.muzzle.position).normalized) > weap.firingAngle)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts up to 1000 units from the muzzle toward the hull point against layerShield. The
        /// shield hit point is used only when the first shield struck belongs to this enemy;
        /// otherwise the hull point is kept.
        /// </summary>
        public Vector3 ConvertHullToShield(WeaponMuzzle weapon, Vector3 targetPoint, SpaceShipModel enemy)
        {
            RaycastHit hitInfo;
            Ray ray = new Ray(weapon.muzzle.position, Vector3.Normalize(targetPoint - weapon.muzzle.position));
            if (Physics.Raycast(ray, out hitInfo, 1000f, layerShield))
            {
                return hitInfo.collider == enemy.shieldCollider ? hitInfo.point : targetPoint;
            }
            return targetPoint;
        }

        /// <summary>
        /// Validates the inputs, builds a temporary destination transform, reports the shot, aims
        /// the muzzle and shows the flash, waits the bullet's fireDelay, then spawns the projectile
        /// and hands its callbacks to a FireContext. The coroutine ends there, and the projectile
        /// drives the rest.
        /// </summary>
        public IEnumerator Fire(WeaponMuzzle weaponMuzzle, SpaceShipModel target, Vector3 targetPoint, WeaponHit weaponHit)
        {
            if (isDead)
            {
                yield break;
            }
            if (weaponMuzzle == null || target == null || weaponHit == null || weaponMuzzle.muzzle == null)
            {
                Debug.LogError("Cannot fire when weapon, target, hit data, or muzzle is null");
                yield break;
            }
            // weaponIndex was set by CalibrateWeaponMuzzles, so the muzzle must come from a
            // calibrated weapon.
            Weapon curWeapon = weapons[weaponMuzzle.weaponIndex];
            if (curWeapon == null || curWeapon.bullet == null)
            {
                Debug.LogError("Current Weapon or bullet is null");
                yield break;
            }
            // The destination is an empty GameObject. FireContext.OnFinished destroys it.
            Transform targetTrans = new GameObject().transform;
            bool hit = weaponHit.hullDamage > 0 || weaponHit.shieldDamage > 0;
            if (hit)
            {
                // A hit is placed on the target point and parented to the target's parent, so the
                // target needs a parent transform.
                targetTrans.position = targetPoint;
                targetTrans.parent = target.transform.parent.transform;
            }
            else
            {
                // A miss is pushed 25% further out from the ship's centre: a point 2 units from
                // the centre moves to 2.5 units, so the shot passes the hull.
                Vector3 dir = targetPoint - target.transform.position;
                targetTrans.position = targetPoint + 0.25f * dir;
            }
            if (OnFireWeapon != null)
            {
                OnFireWeapon(curWeapon.weaponType, hit);
            }
            // Turning the muzzle marks it busy for CheckFiringAngle until OnFinished restores
            // muzzleOrot.
            weaponMuzzle.muzzle.rotation = Quaternion.LookRotation(targetTrans.position - weaponMuzzle.muzzle.position, weaponMuzzle.muzzle.up);
            GameObject muzzFlash = null;
            if (curWeapon.bullet.muzzleFlash != null)
            {
                muzzFlash = ObjectPool.Spawn(curWeapon.bullet.muzzleFlash, kPoolName);
                muzzFlash.transform.position = weaponMuzzle.muzzle.position;
                muzzFlash.transform.rotation = weaponMuzzle.muzzle.rotation;
                muzzFlash.transform.SetParent(weaponMuzzle.muzzle.transform);
            }
            yield return new WaitForSeconds(curWeapon.bullet.fireDelay);
            GameObject bulletGo = ObjectPool.Spawn(curWeapon.bullet.gameObject, weaponMuzzle.muzzle.position, weaponMuzzle.muzzle.rotation, kPoolName);
            Projectile bullet = bulletGo.GetComponent<Projectile>();
            // The bullet is a child of the destination transform, which is why OnFinished recycles
            // it before destroying that transform.
            bullet.transform.SetParent(targetTrans.transform);
            bullet.source = weaponMuzzle.muzzle;
            bullet.destination = targetTrans;
            if (curWeapon.bullet != null && curWeapon.bullet.soundFire != null && weaponAudio != null)
            {
                weaponAudio.PlayOneShot(curWeapon.bullet.soundFire);
            }
            FireContext context = new FireContext
            {
                weaponMuzzle = weaponMuzzle,
                curWeapon = curWeapon,
                target = target,
                weaponHit = weaponHit,
                targetTrans = targetTrans,
                muzzFlash = muzzFlash,
                bulletGo = bulletGo,
                self = this
            };
            bullet.OnBeginHit = context.OnBeginHit;
            bullet.OnFinished = context.OnFinished;
        }

        /// <summary>
        /// Recycles after t seconds unless the object was destroyed in the meantime.
        /// </summary>
        private IEnumerator DespawnAfterDelay(GameObject g, float t)
        {
            yield return new WaitForSeconds(t);
            if (g != null)
            {
                ObjectPool.RecycleInstance(g);
            }
        }

        private bool _weaponState;
        /// <summary>
        /// On change, true recycles and forgets all held fizzles, while false spawns one fizzle at
        /// every non-null muzzle of weapons whose bullet has one, parented to the ship. Each weapon
        /// needs a bullet assigned.
        /// </summary>
        public bool weaponState
        {
            get
            {
                return _weaponState;
            }
            set
            {
                if (_weaponState == value)
                {
                    return;
                }
                _weaponState = value;
                if (value)
                {
                    for (int i = 0; i < fizzles.Count; ++i)
                    {
                        ObjectPool.RecycleInstance(fizzles[i]);
                    }
                    fizzles.Clear();
                }
                else
                {
                    for (int i = 0; i < weapons.Length; ++i)
                    {
                        Weapon w = weapons[i];
                        if (w.bullet.fizzle != null)
                        {
                            for (int j = 0; j < w.weaponMuzzles.Length; ++j)
                            {
                                if (w.weaponMuzzles[j] != null)
                                {
                                    GameObject fizzle = ObjectPool.Spawn(weapons[i].bullet.fizzle, SpaceShipModel.kPoolName);
                                    fizzles.Add(fizzle);
                                    fizzle.transform.position = w.weaponMuzzles[j].muzzle.position;
                                    fizzle.transform.rotation = w.weaponMuzzles[j].muzzle.rotation;
                                    fizzle.transform.parent = transform;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region impulse & warp engines

        [Header("Impulse Drive FX")]
        public float modelSpeed;
        /// <summary>
        /// Endpoints for impulse colours: ImpulseFX lerps between them and AnimateImpulse tweens to
        /// one of them.
        /// </summary>
        public Color impulseInertColor;
        public Color impulseFullColor;

        [Header("Warp Drive FX")]
        public Color warpInertColor;
        public Color warpFullColor;
        public Color warpMaxColor = Color.white;
        public ParticleSystem[] warpParticles;
        public GameObject warpFlashParticles;

        public Sounds sounds;
        public shipEngine[] engines;

        public void EngineClear()
        {
            for (int i = 0; i < engines.Length; ++i)
            {
                engines[i].Clear();
            }
            engines = null;
        }

        [HideInInspector]
        public bool inCombat = false;

        private bool _criticalEngineState;
        private bool criticalEngineState
        {
            get
            {
                return _criticalEngineState;
            }
            set
            {
                if (_criticalEngineState == value)
                {
                    return;
                }
                _criticalEngineState = value;
                if (engines != null)
                {

                    if (value)
                    {
                        for (int i = 0; i < engines.Length; ++i)
                        {
                            GameObject particle = engines[i].myParticleInstance = ObjectPool.Spawn(engines[i].myParticle, SpaceShipModel.kPoolName);
                            particle.transform.position = engines[i].trans.position;
                            particle.transform.rotation = engines[i].trans.rotation;
                            particle.transform.SetParent(engines[i].trans);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < engines.Length; ++i)
                        {
                            if (engines[i].myParticleInstance != null)
                            {
                                ObjectPool.RecycleInstance(engines[i].myParticleInstance);
                            }
                        }
                        for (int i = 0; i < lodRenderers.Length; ++i)
                        {
                            for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                            {
                                lodRenderers[i].shipHulls[j].hullRenderer.material.DOColor(warpFullColor, "_WarpColor", 2f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each combat frame first sets impulse to full. With engines critical, fast simplex noise
        /// then overrides that value to make it flicker, and a second noise stream drives the warp
        /// colour. Color.Lerp clamps t to 0 to 1, so negative noise shows the inert colour.
        /// </summary>
        public void UpdateEngines()
        {
            ImpulseFX(1f);
            if(_criticalEngineState) {
                float lerpVal = SimplexNoise.Noise.Generate(Time.time * 95f);
                float warpNoise = SimplexNoise.Noise.Generate((Time.time * 50) + 1.4f);

                // foreach lodRenderer
                for (int i = 0; i < lodRenderers.Length; ++i)
                {
                    //if the impulse renderer isn't null, then do something
                    if (lodRenderers[i].impulseRenderer != null && lodRenderers[i].impulseRenderer.Length > 0)
                    {
                        // ImpulseFX and WarpFX each loop over all lodRenderers themselves; here
                        // they run once for each entry that qualifies.
                        ImpulseFX(lerpVal);
                    }

                    if (lodRenderers[i].shipHulls != null)
                    {
                        WarpFX(warpNoise);
                    }
                }
            }
        }

        /// <summary>
        /// lerpValue 0 gives the inert colour and 1 the full colour, applied to impulse renderers
        /// and to rim-shader hulls. With 1, impulseFull's volume is set to 1.5 and impulseIdle's
        /// pitch rises from 1 to 1.5. Start must have created both sources.
        /// </summary>
        public void ImpulseFX(float lerpValue)
        {
            // Start impulse FX
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                lodRenderer lr = lodRenderers[i];
                if (lr.impulseRenderer != null && lodRenderers[i].impulseRenderer.Length > 0)
                {
                    for (int j = 0; j < lr.impulseRenderer.Length; ++j)
                    {
                        Renderer imRend = lr.impulseRenderer[j];
                        if (imRend && imRend.material != null)
                        {
                            imRend.material.SetColor("_InnerColor", Color.Lerp(impulseInertColor, impulseFullColor, lerpValue));
                        }
                    }
                }
                // End impulse FX
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    // Only materials whose shader has this exact name get the impulse colour;
                    // other hull materials, such as blueprint or cloak ones, are skipped.
                    if (lodRenderers[i].shipHulls[j].hullRenderer.material.shader.name == "3.0_StarshipSurfShader_Rim")
                    {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.SetColor("_ImpulseColor", Color.Lerp(impulseInertColor, impulseFullColor, lerpValue));
                    }
                }

            }


            impulseFull.volume = lerpValue * 1.5f;
            impulseIdle.pitch = 1f + (lerpValue * .5f);
        }

        /// <summary>
        /// Sets _WarpColor on rim-shader hulls only, lerped from inert to full by lerpValue.
        /// </summary>
        public void WarpFX(float lerpValue)
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {

                // Start Warp FX
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    if (lodRenderers[i].shipHulls[j].hullRenderer.material.shader.name == "3.0_StarshipSurfShader_Rim")
                    {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.SetColor("_WarpColor", Color.Lerp(warpInertColor, warpFullColor, lerpValue));
                    }
                }
                // End Warp FX
            }
        }

        /// <summary>
        /// Animation event handler: intParameter 0 tweens rim hulls to the inert colour, 1 to full
        /// and 2 to max, over floatParameter seconds; other values do nothing. Case 2 also
        /// schedules a warp flash after the same delay, once for every rim hull.
        /// </summary>
        public void AnimateWarp(AnimationEvent evt)
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    bool isRim = false;
                    if (lodRenderers[i].shipHulls[j].hullRenderer.material.shader.name == "3.0_StarshipSurfShader_Rim")
                    {
                        isRim = true;
                    }
                    if (evt.intParameter == 0 && isRim)
                    {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.DOColor(warpInertColor, "_WarpColor", evt.floatParameter);
                    }
                    else if (evt.intParameter == 1 && isRim)
                    {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.DOColor(warpFullColor, "_WarpColor", evt.floatParameter);
                    }
                    else if (evt.intParameter == 2 && isRim)
                    {
                        lodRenderers[i].shipHulls[j].hullRenderer.material.DOColor(warpMaxColor, "_WarpColor", evt.floatParameter);
                        if (warpFlashParticles != null)
                        {
                            StartCoroutine(WarpFlashFx(evt.floatParameter));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates the flash after the delay at the ship's position and scale, parented to the
        /// ship, and destroys it after 3 seconds.
        /// </summary>
        private IEnumerator WarpFlashFx(float delay)
        {
            yield return new WaitForSeconds(delay);
            GameObject go = (GameObject)Object.Instantiate(warpFlashParticles);
            go.transform.position = transform.position;
            go.transform.parent = transform;
            go.transform.rotation = Quaternion.identity;
            go.transform.localScale = transform.localScale;
            if (go != null)
            {
                Object.Destroy(go, 3f);
            }
        }

        /// <summary>
        /// intParameter above 0 tweens toward the full colour and 0 or below toward the inert
        /// colour, on impulse _MainColor and every hull's _ImpulseColor, with no shader-name check.
        /// </summary>
        public void AnimateImpulse(AnimationEvent evt)
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                lodRenderer lr = lodRenderers[i];
                if (lr.impulseRenderer != null)
                {
                    for (int j = 0; j < lr.impulseRenderer.Length; ++j)
                    {
                        Renderer imRend = lr.impulseRenderer[j];
                        if (imRend && imRend.material != null)
                        {
                            if (evt.intParameter > 0)
                            {
                                imRend.material.DOColor(impulseFullColor, "_MainColor", evt.floatParameter);
                            }
                            else
                            {
                                imRend.material.DOColor(impulseInertColor, "_MainColor", evt.floatParameter);
                            }
                        }
                    }
                }

                for (int j = 0; j < lr.shipHulls.Length; ++j)
                {
                    if (evt.intParameter > 0)
                    {
                        lr.shipHulls[j].hullRenderer.material.DOColor(impulseFullColor, "_ImpulseColor", evt.floatParameter);
                    }
                    else
                    {
                        lr.shipHulls[j].hullRenderer.material.DOColor(impulseInertColor, "_ImpulseColor", evt.floatParameter);
                    }
                }
            }
        }

        #endregion

        #region Death FX

        [Header("Ship Destruction")]
        public bool isDead = false;
        public GameObject[] deathParticle;
        public GameObject burnoutParticle;
        public GameObject disabledParticle;
        public GameObject[] fracturedShip;
        private GameObject[] fracInstance;
        public GameObject[] respawnParticle;
        /// <summary>
        /// Rigidbodies found in the fractured instances, with their world positions at collection
        /// time (used by HideBodies) and their renderers and instanced materials.
        /// </summary>
        private List<Rigidbody> bodies = new List<Rigidbody>();
        private List<Vector3> bodyPos = new List<Vector3>();
        private List<Material> bodyMats = new List<Material>();
        private List<Renderer> bodyRends = new List<Renderer>();

        /// <summary>
        /// Destroys the material copies collected from Renderer.materials, which are per-renderer
        /// instances, and drops the lists.
        /// </summary>
        public void DeathClear()
        {
            deathParticle = null;
            disabledParticle = null;
            respawnParticle = null;
            fracturedShip = null;
            bodies = null;
            for (int i = 0; i < bodyMats.Count; ++i)
            {
                Object.DestroyImmediate(bodyMats[i]);
            }
            bodyMats = null;
            bodyRends = null;
        }

        public void Death(float force = 7f)
        {
            StartCoroutine(Boom(force));
        }

        /// <summary>
        /// Appends to the lists and doesn't clear them first; UnloadBodies empties them. Start
        /// calls it while fracInstance is still null, so the real collection happens in Boom.
        /// </summary>
        public void FindRigidbodys()
        {
            if (fracInstance != null)
            {
                for (int i = 0; i < fracInstance.Length; ++i)
                {
                    if (fracInstance[i] != null)
                    {
                        Rigidbody[] rbs = fracInstance[i].GetComponentsInChildren<Rigidbody>();
                        for (int j = 0; j < rbs.Length; j++)
                        {
                            bodies.Add(rbs[j]);
                            bodyPos.Add(rbs[j].transform.position);
                            Renderer rend = rbs[j].gameObject.GetComponent<Renderer>();
                            if (rend != null)
                            {
                                bodyMats.AddRange((Material[])rend.materials);
                                bodyRends.Add(rend);
                            }
                        }
                    }
                }
            }
        }

        private void EnableBodies(bool state)
        {
            if (bodies.Count > 0)
            {
                for (int i = 0; i < bodies.Count; ++i)
                {
                    if (state)
                    {
                        bodies[i].WakeUp();
                    }
                    else
                    {
                        bodies[i].Sleep();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the ship dead at once. With fracture prefabs, it creates them at the ship's pose,
        /// shows them, tweens their _Progress to 1 over 6 seconds, hides the ship and plays death
        /// particles, then 1.3 seconds later applies an impulse explosion (radius 2) and random
        /// torque. Without fractures it only hides the ship and plays particles. After another 7.25
        /// seconds the fragments are hidden and _Progress reset to 0.
        /// </summary>
        private IEnumerator Boom(float force = 6f)
        {
            isDead = true;
            if (fracturedShip != null && fracturedShip.Length > 0)
            {
                fracInstance = new GameObject[fracturedShip.Length];
                for (int i = 0; i < fracturedShip.Length; ++i)
                {
                    GameObject go = (GameObject)Object.Instantiate(fracturedShip[i]);
                    go.transform.position = transform.position;
                    go.transform.rotation = transform.rotation;
                    go.transform.SetParent(transform);

                    fracInstance[i] = go;
                }
            }
            FindRigidbodys();
            if (fracInstance != null && fracInstance.Length > 0)
            {
                for (int i = 0; i < bodyRends.Count; i++)
                {
                    bodyRends[i].enabled = true;
                }
                for (int i = 0; i < bodyMats.Count; i++)
                {
                    bodyMats[i].DOFloat(1f, "_Progress", 6f);
                }
                DisableAllRenderers();
                DeathParticles();
                yield return Yielders.Seconds(1.3f);
                for (int i = 0; i < bodies.Count; i++)
                {
                    bodies[i].AddExplosionForce(force, transform.position, 2f, 0.0f, ForceMode.Impulse);
                    bodies[i].AddTorque(UnityEngine.Random.rotation.eulerAngles, ForceMode.Force);
                }
            }
            else
            {
                DisableAllRenderers();
                DeathParticles();
            }
            yield return Yielders.Seconds(7.25f); //fadeout time
            if (bodies != null)
            {
                for (int i = 0; i < bodyRends.Count; i++)
                {
                    bodyRends[i].enabled = false;
                }
                for (int i = 0; i < bodyMats.Count; i++)
                {
                    bodyMats[i].SetFloat("_Progress", 0f);
                }
            }
        }

        /// <summary>
        /// For each non-null deathParticle entry it spawns the effect at the ship's pose, and
        /// inside the same loop also spawns burnoutParticle if set, so burnout appears once per
        /// entry. Both are removed after 8 seconds.
        /// </summary>
        public void DeathParticles()
        {
            if (deathParticle != null && deathParticle.Length > 0)
            {
                for (int i = 0; i < deathParticle.Length; ++i)
                {
                    if (deathParticle[i] != null)
                    {
                        GameObject go = ObjectPool.Spawn(deathParticle[i], kPoolName);
                        go.transform.position = transform.position;
                        go.transform.SetParent(transform);
                        go.transform.rotation = transform.rotation;
                        Destroy(go, 8f);
                    }
                    if (burnoutParticle != null)
                    {
                        GameObject go = ObjectPool.Spawn(burnoutParticle, kPoolName);
                        go.transform.position = transform.position;
                        go.transform.SetParent(transform);
                        go.transform.rotation = transform.rotation;
                        Destroy(go, 8f);
                    }
                }
            }
        }

        /// <summary>
        /// A looping burnout stays parented to the ship with no timer; a non-looping one is
        /// destroyed after 8 seconds.
        /// </summary>
        public void BurnoutParticle(bool loop)
        {
            if (burnoutParticle != null)
            {
                GameObject go = (GameObject)Object.Instantiate(burnoutParticle);
                go.transform.SetParent(transform);

                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                ps.loop = loop;
                if (!loop)
                {
                    Object.Destroy(go, 8f);
                }
            }
        }

        //function that does nothing other than set the renderers
        public void SetRenderers(bool state)
        {
            for (int i = 0; i < lodRenderers.Length; ++i)
            {
                for (int j = 0; j < lodRenderers[i].shipHulls.Length; ++j)
                {
                    lodRenderers[i].shipHulls[j].hullRenderer.enabled = state;
                }
                if (lodRenderers[i].impulseRenderer != null)
                {
                    for (int j = 0; j < lodRenderers[i].impulseRenderer.Length; ++j)
                    {
                        if (lodRenderers[i].impulseRenderer[j] != null)
                        {
                            lodRenderers[i].impulseRenderer[j].enabled = state;
                        }
                    }
                }
                if (lodRenderers[i].lightsRenderer != null)
                {
                    for (int j = 0; j < lodRenderers[i].lightsRenderer.Length; ++j)
                    {
                        if (lodRenderers[i].lightsRenderer[j] != null)
                        {
                            lodRenderers[i].lightsRenderer[j].enabled = state;
                        }
                    }
                }
            }
            if (shieldRenderer != null)
            {
                shieldRenderer.enabled = state;
            }
        }

        public void DisableAllRenderers()
        {
            SetRenderers(false);
        }

        public void EnableAllRenderers()
        {
            SetRenderers(true);
        }

        /// <summary>
        /// Spawned with a null pool name rather than kPoolName, and removed after 6 seconds.
        /// </summary>
        public void Disable()
        {
            if (disabledParticle != null)
            {
                GameObject go = ObjectPool.Spawn(disabledParticle, null);
                go.transform.position = transform.position;
                go.transform.rotation = transform.rotation;
                go.transform.parent = transform;
                Destroy(go, 6f);
            }
            return;
        }

        /// <summary>
        /// Going fully cloaked before the renderers are shown keeps the ship from popping in.
        /// CloakFade(0) then tweens _Cloak from 1 to 0 over cloakTimer and puts hullMat back
        /// afterwards.
        /// </summary>
        public void Respawn()
        {
            SetCloak(1f);

            EnableAllRenderers();

            CloakFade(0f);
            if (respawnParticle != null)
            {
                for (int i = 0; i < respawnParticle.Length; ++i)
                {
                    GameObject go = ObjectPool.Spawn(respawnParticle[i], kPoolName);
                    go.transform.position = transform.position;
                    go.transform.SetParent(transform);
                    go.transform.rotation = transform.rotation;
                    Destroy(go, 8f);
                }
            }
            return;
        }

        /// <summary>
        /// With no flags set, every status setter receives false and undoes whatever effect it had
        /// turned on.
        /// </summary>
        public void RemoveStatus()
        {
            ShipBattle.UnitStatus status = ShipBattle.UnitStatus.None;
            SetStatusFX(status);
        }

        /// <summary>
        /// Returns pieces to their recorded positions with zero velocity, hides them and puts their
        /// bodies to sleep before UnloadBodies destroys them.
        /// </summary>
        public void HideBodies()
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].velocity = Vector3.zero;
                bodies[i].transform.position = bodyPos[i];
            }
            for (int i = 0; i < bodyRends.Count; i++)
            {
                bodyRends[i].enabled = false;
            }
            EnableBodies(false);
            UnloadBodies();
        }

        //this should assist in preventing losses of rigidbodies while being collected/destroyed
        public void UnloadBodies()
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody R = bodies[i];
                bodies.Remove(R);
                Object.DestroyImmediate(R);
            }
            // Empty lists let the next Boom and FindRigidbodys start fresh.
            bodies.Clear();
            bodyPos.Clear();
            bodyRends.Clear();
            bodyMats.Clear();

            // The fragment GameObjects are destroyed immediately, and fracInstance is nulled so
            // FindRigidbodys finds nothing until the next Boom.
            if (fracInstance != null)
            {
                for (int i = 0; i < fracInstance.Length; i++)
                {
                    GameObject go = fracInstance[i];
                    Object.DestroyImmediate(go);
                }
            }
            fracInstance = null;
        }

        #endregion

        #region Repair

        [Header("Repair FX")]
        public GameObject hullRepairFx;
        public GameObject shieldRepairFx;
        private GameObject hrFX;
        private GameObject srFX;
        private bool _hullRepairState;
        private bool _shieldRepairState;
        public void RepairClear()
        {
            hullRepairFx = null;
            shieldRepairFx = null;
            hrFX = null;
            srFX = null;
        }

        private bool hullRepairState
        {
            get
            {
                return _hullRepairState;
            }
            set
            {
                if (_hullRepairState == value)
                {
                    return;
                }
                _hullRepairState = value;
                if (value)
                {
                    if (hrFX == null)
                    {
                        hrFX = ObjectPool.Spawn(hullRepairFx, SpaceShipModel.kPoolName);
                        hrFX.transform.position = transform.position;
                        hrFX.transform.rotation = transform.rotation;
                        hrFX.transform.parent = transform;
                    }
                }
                else
                {
                    if (hrFX != null)
                    {
                        ObjectPool.RecycleInstance(hrFX);
                    }
                }
            }
        }

        private bool shieldRepairState
        {
            get
            {
                return _shieldRepairState;
            }
            set
            {
                if (_shieldRepairState == value)
                {
                    return;
                }
                _shieldRepairState = value;
                if (srFX == null)
                {
                    srFX = ObjectPool.Spawn(shieldRepairFx, SpaceShipModel.kPoolName);
                    srFX.transform.position = transform.position;
                    srFX.transform.rotation = transform.rotation;
                    srFX.transform.parent = transform;
                }
                else
                {
                    if (srFX != null)
                    {
                        ObjectPool.RecycleInstance(srFX);
                    }
                }
            }
        }

        #endregion

        #region Shield

        [Header("Shield FX")]
        public GameObject shield;
        private MeshFilter shieldMesh;
        private MeshCollider shieldCollider;
        private Renderer shieldRenderer;
        private Material mat;

        public GameObject shieldPowerOnParticle;
        public GameObject shieldPowerOffParticle;

        /// <summary>
        /// Number of shield hit slots, matching the shader properties _Pos_0 to _Pos_3; OnHit fills
        /// them in turn.
        /// </summary>
        private int interpolators = 4;

        private int[] shaderPropsID;
        /// <summary>
        /// CPU copies of the slot vectors: xyz is the hit point in shield-local space and w is the
        /// strength that FadeMask decays.
        /// </summary>
        private Vector4[] shaderProps;

        private int curProp;
        private bool anyHits;

        [Header("Shield settings:")]
        public float DecaySpeed = 2;

        /// <summary>
        /// mat is the per-renderer copy created by StartShieldSetup, so it is destroyed here rather
        /// than left behind.
        /// </summary>
        public void ShieldClear()
        {
            shield = null;
            shieldMesh = null;
            shieldCollider = null;
            if (mat != null)
            {
                Object.DestroyImmediate(mat);
            }
            mat = null;
            shieldPowerOnParticle = null;
            shieldPowerOffParticle = null;
        }

        /// <summary>
        /// Needs the shield object to carry a MeshFilter, a MeshCollider and a Renderer. Reading
        /// renderer.material makes a private copy, so hit ripples affect only this ship.
        /// </summary>
        private void StartShieldSetup()
        {
            if (shield != null)
            {
                shieldMesh = shield.gameObject.GetComponent<MeshFilter>();
                shieldCollider = shield.gameObject.GetComponent<MeshCollider>();
                shieldRenderer = shield.gameObject.GetComponent<Renderer>();
                mat = shieldRenderer.material;

                shaderPropsID = new int[interpolators];
                for (int i = 0; i < interpolators; i++)
                {
                    shaderPropsID[i] = Shader.PropertyToID("_Pos_" + i);
                }

                shaderProps = new Vector4[interpolators];
            }
        }

        /// <summary>
        /// Stores the hit in shield-local space at full strength in the next slot, wrapping after
        /// the last one: with 4 slots, the fifth hit overwrites slot 0. Requires a shield and a
        /// completed StartShieldSetup.
        /// </summary>
        public void OnHit(Vector3 hitPoint, float hitAlpha)
        {
            Vector3 v = shieldMesh.transform.InverseTransformPoint(hitPoint);
            Vector4 vec4 = new Vector4(v.x, v.y, v.z, 1);
            shaderProps[curProp] = vec4;
            mat.SetVector(shaderPropsID[curProp], vec4);
            curProp++;
            if (curProp == interpolators)
            {
                curProp = 0;
            }
        }

        private IEnumerator FadeProp(Vector4 target, int i)
        {
            Vector4 result = target;
            float startTime = Time.time;
            float timer = (Time.time - startTime) / DecaySpeed;
            float alpha = Mathf.Lerp(1f, 0, timer);
            while (timer < 1f)
            {
                result.w = alpha;
            }
            mat.SetVector(shaderPropsID[i], result);
            yield break;
        }

        /// <summary>
        /// Outside combat the shield renderer is hidden. In combat it is switched on and each
        /// slot's w drops by DecaySpeed × deltaTime, clamped at 0; at 60 fps and the default speed
        /// that is about 0.033 per frame.
        /// </summary>
        private void FadeMask()
        {
            if (!inCombat)
            {
                if(shieldRenderer != null) {
                    shieldRenderer.enabled = false;
                }
                return;
            }
            shieldRenderer.enabled = true;
            for (int i = 0; i < interpolators; ++i)
            {
                Vector4 vec4 = shaderProps[i];
                vec4.w = Mathf.Clamp01(vec4.w - DecaySpeed * Time.deltaTime);
                shaderProps[i] = vec4;
                mat.SetVector(shaderPropsID[i], vec4);
            }
            return;
        }

        private bool _shieldState;
        private bool shieldState
        {
            get
            {
                return _shieldState;
            }
            set
            {
                if (_shieldState == value)
                {
                    return;
                }
                _shieldState = value;
                if (mat != null)
                {
                    if (value)
                    {
                        StartCoroutine(ShieldPowerOff());
                    }
                    else
                    {
                        StartCoroutine(ShieldPowerOn());

                    }
                }
            }
        }

        /// <summary>
        /// Timeline of about 0.7 seconds: about 0.2 seconds of noise flicker on _Fill, a 0.2 second
        /// hold, a tween to 1 over 0.2 seconds, a tween to 0 over 0.1 seconds, then _Fill is set to
        /// 0, the renderer hidden and the power-on particle recycled.
        /// </summary>
        private IEnumerator ShieldPowerOn()
        {
            shieldRenderer.enabled = true;
            GameObject shieldParticleInstance = null;
            if (shieldPowerOnParticle != null)
            {
                shieldParticleInstance = ObjectPool.Spawn(shieldPowerOnParticle, SpaceShipModel.kPoolName);
                shieldParticleInstance.transform.position = transform.position;
                shieldParticleInstance.transform.localRotation = Quaternion.identity;
                shieldParticleInstance.transform.parent = transform;
            }
            float timer = 0f;
            while (timer < 0.2f)
            {
                timer += Time.smoothDeltaTime;
                float flicker = SimplexNoise.Noise.Generate(Time.time * 20f);
                mat.SetFloat("_Fill", flicker);
                yield return null;
            }
            yield return Yielders.Seconds(0.2f);
            mat.DOFloat(1f, "_Fill", 0.2f);
            yield return Yielders.Seconds(0.2f);
            mat.DOFloat(0f, "_Fill", 0.1f);
            yield return Yielders.Seconds(0.1f);
            mat.SetFloat("_Fill", 0f);
            shieldRenderer.enabled = false;
            if (shieldParticleInstance != null)
            {
                ObjectPool.RecycleInstance(shieldParticleInstance);
            }
        }

        /// <summary>
        /// Raises _Fill to 0.6 over 0.2 seconds, flickers it with faster noise for about 1 second,
        /// then clears and hides the shield. Only after that does it spawn the power-off particle,
        /// which is recycled 0.8 seconds later.
        /// </summary>
        private IEnumerator ShieldPowerOff()
        {
            shieldRenderer.enabled = true;

            mat.DOFloat(.6f, "_Fill", 0.2f);
            yield return Yielders.Seconds(0.2f);
            float timer = 0f;
            while (timer < 1.0f)
            {
                timer += Time.smoothDeltaTime;
                float flicker = SimplexNoise.Noise.Generate(Time.time * 35f);
                mat.SetFloat("_Fill", flicker);
                yield return null;
            }
            mat.SetFloat("_Fill", 0f);
            shieldRenderer.enabled = false;

            if (shieldPowerOffParticle != null)
            {
                GameObject go = ObjectPool.Spawn(shieldPowerOffParticle, SpaceShipModel.kPoolName);
                go.transform.position = transform.position;
                go.transform.localRotation = Quaternion.identity;
                go.transform.parent = transform;
                yield return Yielders.Seconds(0.8f);
                ObjectPool.RecycleInstance(go);
            }
        }

        #endregion
    }
}
