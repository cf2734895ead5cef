/*
 * Shows a battle ActionState as a button that, besides its icon and bonus stat, sets materials,
 * bar colours and three optional particle effects from the action's mode. Awake creates the
 * particle instances and caches the stat's Image. Set binds the state and passes its bonus to the
 * stat. Update polls the mode every frame and puts every visual into the matching look. Each
 * particle effect is played or stopped only when its current play state differs, so repeated
 * frames in the same mode do not restart it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShipBattleActionButton : MonoBehaviour
{
    public Image frameImg;
    public Button button;
    public BattleStat stat;
    /// <summary>
    /// The Image on the stat's object, fetched in Awake and tinted together with the cooldown bar.
    /// </summary>
    Image statImg;
    public WebSprite actionImg;
	public WebSprite crewImg;
    public UIPulse activePulse;
    public CanvasGroup outlineGroup;
    public CanvasGroup overlayGroup;

    [Header("Cooldown Bar")]
    public Image cooldownImage;
    public Color activeBarColor = new Color(0.92f, 0.64f, 0.04f);
    public Color chargingBarColor;

    [Header("Material Pointers")]
    public Material normalMaterial;
    public Material highlightMaterial;
    public Material selectedMaterial;

    [Header("Particle FX")]
    public GameObject readyParticlePrefab;
    ParticleSystem readyParticle;
    public GameObject chargingParticlePrefab;
    ParticleSystem chargingParticle;
    public GameObject activeParticlePrefab;
    ParticleSystem activeParticle;

    private NewShipBattle.ActionState _action;

    public NewShipBattle.UnitAction Action { get { return _action.Action; } }

	public void Awake()
	{
        SetupParticles();
        statImg = stat.GetComponent<Image>();
	}

    /// <summary>
    /// Each prefab is instantiated at most once: a null prefab leaves that effect off, and an
    /// existing instance stops a repeat call from making another. Each instance is parented at the
    /// button's origin and put on the button's layer.
    /// </summary>
    public void SetupParticles()
    {
        if (readyParticlePrefab != null && readyParticle == null)
        {
            GameObject slamShip = GameObject.Instantiate(readyParticlePrefab);
            slamShip.transform.SetParent(transform);
            slamShip.transform.localPosition = Vector3.zero;
            slamShip.layer = gameObject.layer;
            readyParticle = slamShip.GetComponent<ParticleSystem>();
        }

        if (chargingParticlePrefab != null && chargingParticle == null)
        {
            GameObject slamShip = GameObject.Instantiate(chargingParticlePrefab);
            slamShip.transform.SetParent(transform);
            slamShip.transform.localPosition = Vector3.zero;
            slamShip.layer = gameObject.layer;
            chargingParticle = slamShip.GetComponent<ParticleSystem>();
        }

        if (activeParticlePrefab != null && activeParticle == null)
        {
            GameObject slamShip = GameObject.Instantiate(activeParticlePrefab);
            slamShip.transform.SetParent(transform);
            slamShip.transform.localPosition = Vector3.zero;
            slamShip.layer = gameObject.layer;
            activeParticle = slamShip.GetComponent<ParticleSystem>();
        }
    }

    public void Set(NewShipBattle.ActionState action, Ship ship)
    {
        _action = action;

        // A null action only clears the binding, so Update then does nothing while the icons and
        // stat keep their earlier content.
        if (_action != null)
        {
            // Passes true in the position where ShipBattleActionDisplay.Set passes its
            // showCombinedStat argument.
            stat.Set(action.Action.bonusType, action.Action.bonusAmount, true, ship);
            actionImg.gameObject.SetActive(!action.Action.isCrew);
            crewImg.gameObject.SetActive(action.Action.isCrew);

            if (action.Action.isCrew)
            {
                crewImg.ImageRef = action.Action.icon;
            }
            else
            {
                actionImg.ImageRef = action.Action.icon;
            }
        }
    }

    /// <summary>
    /// Writes the property only when the value changes, instead of reassigning it every frame.
    /// </summary>
    void SetInteractable(bool interactable)
    {
        if(button.interactable != interactable)
        {
            button.interactable = interactable;
        }
    }

    public void Update()
    {
        if (_action == null)
        {
            return;
        }
        // Ready keeps this default of 1, which shows a full bar.
        float scale = 1f;
        switch (_action.Mode)
        {
        case NewShipBattle.ActionMode.Active:
            frameImg.material = highlightMaterial;
            cooldownImage.color = activeBarColor;
            statImg.color = activeBarColor;
            // The remaining fraction is clamped to at least 0.001, so the bar never reaches zero
            // scale; a remaining fraction of 0.0004 is drawn as 0.001.
            scale = (_action.PercentTimeRemaining >= 0.001f) ? _action.PercentTimeRemaining : 0.001f;
            cooldownImage.transform.localScale = new Vector3(scale, 1f);
            SetInteractable(false);
            activePulse.gameObject.SetActive(true);
            activePulse.StartPulse();
            overlayGroup.SetVisible(true);
            // While active, only the active effect runs.
            if(activeParticle != null && activeParticle.isStopped)
            {
                activeParticle.Play();
            }
            if(chargingParticle != null && chargingParticle.isPlaying)
            {
                chargingParticle.Stop();
            }
            if(readyParticle != null && readyParticle.isPlaying)
            {
                readyParticle.Stop();
            }
        break;
        // Ready uses the same highlight material and colours as Active, but with a full bar, a
        // clickable button, and the pulse and overlay hidden.
        case NewShipBattle.ActionMode.Ready:
            frameImg.material = highlightMaterial;
            cooldownImage.color = activeBarColor;
            statImg.color = activeBarColor;
            cooldownImage.transform.localScale = new Vector3(scale, 1f);
            SetInteractable(true);
            activePulse.StopPulse(true);
            activePulse.gameObject.SetActive(false);
            overlayGroup.SetVisible(false);
            if(activeParticle != null && activeParticle.isPlaying)
            {
                activeParticle.Stop();
            }
            if(chargingParticle != null && chargingParticle.isPlaying)
            {
                chargingParticle.Stop();
            }
            if(readyParticle != null && readyParticle.isStopped)
            {
                readyParticle.Play();
            }
        break;
        case NewShipBattle.ActionMode.CoolingDown:
            frameImg.material = normalMaterial;
            cooldownImage.color = chargingBarColor;
            statImg.color = chargingBarColor;
            // The bar fills as the cooldown passes; with 30% remaining the scale is 0.7, and at
            // the very start the clamp holds it at 0.001.
            scale = (1f - _action.PercentTimeRemaining) >= 0.001f ? (1f - _action.PercentTimeRemaining) : 0.001f;
            cooldownImage.transform.localScale = new Vector3(scale, 1f);
            SetInteractable(false);
            activePulse.StopPulse(true);
            activePulse.gameObject.SetActive(false);
            overlayGroup.SetVisible(true);
            if(activeParticle != null && activeParticle.isPlaying)
            {
                activeParticle.Stop();
            }
            // During cooldown, only the charging effect runs.
            if(chargingParticle != null && chargingParticle.isStopped)
            {
                chargingParticle.Play();
            }
            if(readyParticle != null && readyParticle.isPlaying)
            {
                readyParticle.Stop();
            }
        break;
        }
    }
}
