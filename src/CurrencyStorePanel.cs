/*
 * Store panel that opens a named item layout and shows the account's VIP level and progress. The
 * static openers find the one panel and close it if it is active, so that OnEnter runs again with
 * the new layout name. They then open it. OnEnter subscribes to level changes and opens the HUD
 * and layout, and OnExit undoes each of these.
 */
using UnityEngine;

public class CurrencyStorePanel : UIPanel {
  public UnityEngine.UI.Button storeCloseButton;
  public TMPro.TextMeshProUGUI headerText;

  public LayoutInsert storeLayout;

  public TopHudBar topHudBar;
  public TMPro.TextMeshProUGUI vipLevelText;
  public UnityEngine.UI.Slider vipProgressSlider;
  public TMPro.TextMeshProUGUI pointsTxt;
  public CanvasGroup levelProgressGroup;
  public CanvasGroup levelZeroGroup;
  public UnityEngine.UI.Button vipButton;


  public Vector2 gridSize;
  public int gutterSize;
  public string layoutName = "currency";


  public override UIMgr.LayerNames Layer {
    get {
      return UIMgr.LayerNames.Store;
    }
  }

  void Start() {
    // Going to the VIP panel also closes this store.
    vipButton.onClick.AddListener(() => {
      UIMgr.Instance.GotoPanel(typeof(VipPanel));
      Close();
    });

    storeCloseButton.onClick.AddListener(() =>
    {
      UIMgr.Instance.TogglePanel(GetType());
    });
  }

  public static void OpenCurrency() {
    OpenLayout("currency");
  }

  public static void OpenMonthlyCardCurrency() {
    OpenLayout("monthly_card_currency");
  }

  public static void OpenLayout(string layout) {
    var panel = UIMgr.Instance.FindPanel<CurrencyStorePanel>();
    // Closing first makes Open run OnEnter again, so storeLayout picks up the new name.
    if (panel.isActiveAndEnabled) {
      panel.Close();
    }
    panel.layoutName = layout;
    panel.Open();
  }

  protected override void OnEnter() {
    base.OnEnter();

    topHudBar.Open(true);
    UpdateLevelDisplay();
    Account.Instance.OnVipLevelChange += UpdateLevelDisplay;

    storeLayout.Set(layoutName, this.gridSize, this.gutterSize, null, null);
    storeLayout.Open();
  }
  protected override void OnExit() {
    base.OnExit();

    topHudBar.Close();
    Account.Instance.OnVipLevelChange -= UpdateLevelDisplay;

    storeLayout.Close();
  }

  void UpdateLevelDisplay() {
    var level = Account.Instance.vipLevel;
    vipLevelText.text = "Level " + level;

    // Level 0 hides the progress bar and shows a separate group instead.
    if (level == 0) {
      levelProgressGroup.SetVisible(false);
      levelZeroGroup.SetVisible(true);
    } else {
      levelProgressGroup.SetVisible(true);
      levelZeroGroup.SetVisible(false);

      var config = ConfigFromServer.Instance.vip;
      var points = Account.Instance.vipPoints;
      // The last index of pointsForLevel is the top level.
      var maximumVipLevel = config.pointsForLevel.Length - 1;

      // Example: with pointsForLevel [0,100,300,600], level 1 and 180 points, the text reads
      // "180/300" and the slider runs from 100 to 300 at 180.
      if (level < maximumVipLevel) {
        var targetPoints = config.pointsForLevel[level + 1];

        pointsTxt.text = string.Format("{0}/{1}", points, targetPoints);

        vipProgressSlider.maxValue = targetPoints;
        vipProgressSlider.minValue = config.pointsForLevel[level];
        vipProgressSlider.value = points;
      } else {
        pointsTxt.text = points.ToString();

        vipProgressSlider.minValue = 0;
        vipProgressSlider.maxValue = 1;
        vipProgressSlider.value = 1;
      }
    }
  }
}
