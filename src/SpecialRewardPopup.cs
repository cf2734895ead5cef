/*
 * Shows a timed popup for one crew member, ship or generic reward. Each public Show method first
 * resets the stored item, sets the entry position, exit position and hold time, stores the item
 * and calls Open. OnEnter then fills the texts, preview image and rarity visuals, and builds a
 * DOTween sequence: fade and pop in, an optional particle burst, then a hold. When the sequence
 * finishes, Complete plays the exit and closes the panel. Clicking the button ends the sequence at
 * once, which skips straight to the exit.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class SpecialRewardPopup : UIPanel
{
	public TextMeshProUGUI bigText;
	public TextMeshProUGUI smallText;
	public WebSprite previewImg;
	public RarityDisplay rarityDisplay;
	public Image bgImg;
	public Image sparkleImage;
	public Material[] rarityMaterials;
	public RectTransform highlight;
	public RectTransform rect;
	public CanvasGroup group;
	public Button btn;
	public ParticleSystem jackpotParticle;

	private Crew _crew;
	private Ship _ship;
	private Reward _reward;
	private string _smallTextKeyOverride;
	private bool _playJackpot;
	private Sequence _sequence;

	private Vector3 _startPos = Vector3.zero;
	private Vector3 _exitPos = Vector3.zero;
	/// <summary>
	/// Defaults used only until the first Show call replaces them through Init.
	/// </summary>
	private float _displayTime = 2f;
	private float _aniTime = 0.66f;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Confirmations; } }

	public static SpecialRewardPopup Get()
	{
		return UIMgr.Instance.FindPanel<SpecialRewardPopup>();
	}

	/// <summary>
	/// Kill(true) completes the sequence before killing it, so OnComplete still fires and Complete
	/// runs the exit right away.
	/// </summary>
	void Start()
	{
		// click and kill the sequence
		if(btn != null) {
			btn.onClick.AddListener(delegate {
				if(_sequence != null) {
					_sequence.Kill(true);
				}
			});
		}
	}

	void Update()
	{
		// Turns one degree per frame, so the spin speed depends on the frame rate.
		if(Shown) {
			highlight.Rotate(0, 0, 1);
		}
	}

	protected override void OnEnter()
	{
		// Crew wins over ship, and ship over reward. Init clears all three, so only the item from
		// the latest Show call is set.
		if(_crew != null) {
			rarityDisplay.gameObject.SetActive(true);
			bigText.text = _crew.shortName;
			smallText.text = LanguageManager.Get("RewardCrew");
			previewImg.ImageRef = _crew.portrait;
			rarityDisplay.SetRarity(_crew.maxRarity, _crew.maxRarity);
			SetRarity(_crew.maxRarity);
		} else if(_ship != null) {
			// The ship branch never calls SetRarity, so the background keeps the material set by
			// an earlier popup.
			rarityDisplay.gameObject.SetActive(false);
			bigText.text = LanguageManager.Get("RewardShip");
			smallText.text = _ship.name;
			previewImg.ImageRef = _ship.icon;
		} else if(_reward != null) {
			// A rarity of -1 hides the rarity display and leaves the background material
			// unchanged.
			if (_reward.rarity == -1) {
				rarityDisplay.gameObject.SetActive(false);
			}
			else {
				rarityDisplay.gameObject.SetActive(true);
				switch (_reward.type) {
				case Reward.Type.crew:
					// Crew rewards pass 1 as the first value while ships pass the rarity twice.
					// Other reward types leave the display's values untouched, but SetRarity below
					// still runs.
					rarityDisplay.SetRarity(1, _reward.rarity);
					break;
				case Reward.Type.ship:
					rarityDisplay.SetRarity(_reward.rarity, _reward.rarity);
					break;
				}

				SetRarity(_reward.rarity);
			}
			bigText.text = _reward.name;
			// A non-empty override key wins. Otherwise crew and ship types get their default keys,
			// and any other type ends with empty small text.
			string key = _smallTextKeyOverride;
			if (string.IsNullOrEmpty(key)) {
				switch (_reward.type) {
					case Reward.Type.crew: key = "RewardCrew"; break;
					case Reward.Type.ship: key = "RewardShip"; break;
				}
			}
			smallText.text = string.IsNullOrEmpty(key) ? string.Empty : LanguageManager.Get(key);
			switch (_reward.type) {
				case Reward.Type.crew:
					previewImg.ImageRef = _reward.portrait;
					break;
				default:
					previewImg.ImageRef = _reward.icon;
					break;
			}
		}

		// set the group to not visible first
		group.SetVisible(false);
		group.DOVisible(true, _aniTime);

		// start our position somewhere off to the side
		rect.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		// The start is set as an anchored position, while both the entry and exit moves target
		// world positions.
		rect.anchoredPosition = _startPos;

		// pop this sucker in somewhere around the middle
		_sequence = DOTween.Sequence();
		_sequence.Append(rect.DOMove(Vector3.zero, _aniTime).SetEase(Ease.OutBack));
		// Inserted at time 0, so scaling runs alongside the move. The callback appended next fires
		// after both, at _aniTime.
		_sequence.Insert(0f, rect.DOScale(1f, _aniTime).SetEase(Ease.OutBack));
		_sequence.AppendCallback(delegate { 
			if(_playJackpot) {
				jackpotParticle.Play();
			} 
		});

		// hold
		_sequence.AppendInterval(_displayTime);

		// complete
		_sequence.OnComplete(Complete);
	}

	private void Complete()
	{
		// Cleared so that a later button click finds no sequence. The exit tweens are not stored,
		// so a click cannot cut them short.
		_sequence = null;
		// roll away and hide
		group.DOVisible(false, _aniTime * 0.5f).SetDelay(_aniTime * 0.5f);
		rect.DOMove(_exitPos, _aniTime, false).SetEase(Ease.InBack).OnComplete(delegate { 
			Close(); 
		});
		rect.DOScale(0.01f, _aniTime).SetEase(Ease.InBack);
	}

	public void SetRarity(int r)
	{
		// Rarity is 1-based. For example, r = 3 with five materials picks index 2. Values of 0,
		// negative or above the material count fall back to index 0, and an empty array leaves the
		// background as it is. RarityColors is read at the same index.
		if (r <= rarityMaterials.Length && r > 0) {
			bgImg.material = rarityMaterials[r - 1];
			if (sparkleImage != null) {
				sparkleImage.color = UIConfig.UIColor.RarityColors[r - 1];
			}
		} else if (rarityMaterials.Length > 0) {
			bgImg.material = rarityMaterials[0];
			if (sparkleImage != null) {
				sparkleImage.color = UIConfig.UIColor.RarityColors[0];
			}
		}
	}

	public void ShowCrew(Crew c, Vector3 startPos, Vector3 exitPos, float displayTime)
	{
		Init(startPos, exitPos, displayTime);
		_crew = c;
		Open();
	}

	public void ShowShip(Ship s, Vector3 startPos, Vector3 exitPos, float displayTime)
	{
		Init(startPos, exitPos, displayTime);
		_ship = s;
		Open();
	}

	public void ShowReward(Reward r, Vector3 startPos, Vector3 exitPos, float displayTime, string smallTextKeyOverride = null, bool playJackpot = false)
	{
		Init(startPos, exitPos, displayTime);
		_reward = r;
		_smallTextKeyOverride = smallTextKeyOverride;
		_playJackpot = playJackpot;
		Open();
	}

	private void Init(Vector3 startPos, Vector3 exitPos, float displayTime) 
	{
		// Clears the previous item so it cannot override the new one through the crew, ship,
		// reward priority in OnEnter.
		ResetInternalValues();
		_startPos = startPos;
		_exitPos = exitPos;
		_displayTime = displayTime;
	}

	private void ResetInternalValues()
	{
		_crew = null;
		_ship = null;
		_reward = null;
		_playJackpot = false;
	}
}
