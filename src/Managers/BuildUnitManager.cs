/*
 * Builds and drives the build and upgrade panels for placing defenders on selected spots.
 * IntializeBuildManager fills a list with one entry per GameDatabase unit. SelectUnit stores the
 * chosen data and index, which SpawnUnit then spends to instantiate, configure and Init a UnitAI
 * on the spot SpotManager has selected. For an already placed unit, SelectCurrentUnitPlaced and
 * SetUnitUpgradeStats fill the stat panels from its Current* values and enable the buttons
 * according to affordability. Other scripts reach the manager through the static Instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildUnitManager : MonoBehaviour
{

    public static BuildUnitManager Instance { get; private set; }
    /// <summary>
    /// The first instance to wake becomes Instance. Later instances leave it unchanged.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
            return;

        Instance = this;
    }

    /// <summary>
    /// Groups the UI Text fields for a unit's stats so the Inspector can wire them as one block. It
    /// is used for both the catalogue details panel and the placed-unit panel.
    /// </summary>
    [Serializable]
    public class UnitStatsInfo
    {
        public Text UnitName;
        public Text UnitType;
        public Text UnitCost;

        public Text Health;
        public Text Speed;
        public Text ReloadTime;
        public Text Damage;
        public Text Range;
        public Text FireRate;

    }

    [Serializable]
    public class UnitStatsUpgradeInfo
    {
        public Text UnitName;
        public Text UnitType;
        public Image UpgradeIcon;

        public Text Health;
        public Text HealthIncreased;
        public Text Damage;
        public Text DamageIncreased;
        public Text Range;
        public Text RangeIncreased;
        public Text ReloadTime;
        public Text ReloadTimeIncreased;
    }


    [Header("Build Panel")]
    public GameObject SingleUnitPrefab;
    public GameObject UnitStatsPanel;
    public Transform UnitsInfoParent;
    public RectTransform UnitSelectedObj;

    public Button PurchaseUnitButton;
    public Button UpgradeUnitButton;

    [Header("Upgrade Unit")]
    public GameObject UnitCurrentStatsPanel;
    public Image CurrentStatsRank;
    public UnitStatsInfo CurrentStats;
    public GameObject UpgradeUnitPanel;
    public UnitStatsUpgradeInfo UnitUpgradeInfo;

    [Header("Unit Stats")]
    public GameObject UnitDetailsPanel;
    public UnitStatsInfo UnitDetails;

    [Header("Debug")]
    private UnitsDB CurrentData;
    public int tempUpgradeCost;
    public int UnitIndex = -1;

    /// <summary>
    /// Asks the database whether the upgrade after the selected spot's current UpgradeIndex exists
    /// for that unit.
    /// </summary>
    public bool CanUpgradeUnit()
    {
        UnitAI unit = SpotManager.Instance.GetCurrentSelectedSpot().Unit;
        if(GameDatabase.IsUpgradeAvailabe(unit.UnitID,unit.UpgradeIndex+1, unit.UnitData))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The loop index i is passed to each entry, and SpawnUnit later uses it as the UnitID, so IDs
    /// follow the order of GetUnitsDB.
    /// </summary>
    public void IntializeBuildManager()
    {
        UnitDetailsPanel.SetActive(false);
        for (int i = 0; i < GameDatabase.GetUnitsDB().Count; i++)
        {
            GameObject singleUnit = Instantiate(SingleUnitPrefab, UnitsInfoParent);
            singleUnit.transform.localScale = new Vector3(.95f, .95f, .95f);
            singleUnit.GetComponent<SingleUnitInfo>().InitUnitInfo(GameDatabase.GetUnitsDB()[i], i);
        }
    }

    /// <summary>
    /// The selection highlight is detached first because it may be a child of a list entry that is
    /// about to be destroyed.
    /// </summary>
    public void ResetBuildPanel()
    {
        UnitSelectedObj.SetParent(null);
        UnitSelectedObj.gameObject.SetActive(false);
        foreach (Transform item in UnitsInfoParent.transform)
        {
            Destroy(item.gameObject);
        }

        IntializeBuildManager();
    }

    /// <summary>
    /// UnitData and UnitID are assigned before Init, because Init reads the database by UnitID. The
    /// spot's Unit reference and the slot count are updated, and the spot is re-selected so the UI
    /// shows the new occupant.
    /// </summary>
    public void SpawnUnit()
    {
        DAManager.Instance.DecreaseCoins(CurrentData.UnitAttributes.Price);
        GameObject unit = Instantiate(CurrentData.UnitPrefab, SpotManager.Instance.GetCurrentSelectedSpot().transform.position, Quaternion.identity);
        unit.GetComponent<UnitAI>().UnitData = CurrentData;
        unit.GetComponent<UnitAI>().UnitID = UnitIndex;
        unit.GetComponent<UnitAI>().Init();
        SpotManager.Instance.GetCurrentSelectedSpot().Unit = unit.GetComponent<UnitAI>();
        DAManager.Instance.UnitSlots++;
        UIManager.Instance.UpdateSlots();
        SpotManager.Instance.SpotSelected(SpotManager.Instance.CurrenSelectedtIndex,true);
        UnitSelectedObj.gameObject.SetActive(false);
        SelectCurrentUnitPlaced(unit.GetComponent<UnitAI>());
    }

    /// <summary>
    /// Previews the next upgrade without applying it: each shown value is the current stat times
    /// the upgrade multiplier, and the icon index is UpgradeIndex + 1. The button is enabled only
    /// if that upgrade's price is affordable.
    /// </summary>
    public void SetUnitUpgradeStats()
    {
        UnitAI unit = SpotManager.Instance.GetCurrentSelectedSpot().Unit;
        UnitUpgradeInfo.UpgradeIcon.sprite = UIManager.Instance.UpgradeIcons[unit.UpgradeIndex+1];
        UnitUpgradeInfo.Health.text = unit.CurrentHealth.ToString();
        UnitUpgradeInfo.HealthIncreased.text = (unit.CurrentHealth * GameDatabase.UpgradeMultiplierValue()).ToString();
        UnitUpgradeInfo.Damage.text = unit.CurrentDamage.ToString();
        UnitUpgradeInfo.DamageIncreased.text = (unit.CurrentDamage * GameDatabase.UpgradeMultiplierValue()).ToString();
        UnitUpgradeInfo.Range.text = unit.CurrentRange.ToString() + " m";
        UnitUpgradeInfo.RangeIncreased.text = (unit.CurrentRange * GameDatabase.UpgradeMultiplierValue()).ToString()+ " m";
        UnitUpgradeInfo.ReloadTime.text = unit.CurrentReloadTime.ToString("F1")+ " s";
        UnitUpgradeInfo.ReloadTimeIncreased.text = (unit.CurrentReloadTime * (GameDatabase.UpgradeMultiplierValue()/2)).ToString("F1") + " s";

        if (DAManager.Instance.CanPurchase(unit.UnitData.UnitUpgrades[unit.UpgradeIndex + 1].UpgradePrice))
        {
            UpgradeUnitButton.interactable = true;
        }
        else
        {
            UpgradeUnitButton.interactable = false;
        }
    }

    public void SelectCurrentUnitPlaced(UnitAI unit)
    {
        // Both branches give index UpgradeIndex + 1: an unupgraded unit (−1) shows icon 0, and the
        // first upgrade (0) shows icon 1.
        if(unit.UpgradeIndex == -1)
        {
            CurrentStatsRank.sprite = UIManager.Instance.UpgradeIcons[0];
        }
        else
        {
            CurrentStatsRank.sprite = UIManager.Instance.UpgradeIcons[unit.UpgradeIndex+1];
        }

        CurrentStats.UnitName.text = unit.UnitData.UnitName;
        CurrentStats.UnitType.text = unit.UnitType.ToString();
        CurrentStats.Health.text = unit.CurrentHealth.ToString();
        CurrentStats.Damage.text = unit.CurrentDamage.ToString();
        CurrentStats.Speed.text = unit.UnitData.UnitAttributes.Speed.ToString()+" ft/s";
        CurrentStats.ReloadTime.text = unit.CurrentReloadTime.ToString("F1")+" s";
        CurrentStats.Range.text = unit.CurrentRange.ToString("F1") + " m";
        CurrentStats.FireRate.text = unit.UnitData.UnitAttributes.AttackDelay.ToString("F1") + " ft/s";

        UnitCurrentStatsPanel.SetActive(true);
    }

    /// <summary>
    /// The highlight is parented to the pressed button, with offsets that extend it 5 px past each
    /// edge. SetAsFirstSibling draws it behind the button's content. CurrentData and UnitIndex are
    /// saved for SpawnUnit.
    /// </summary>
    public void SelectUnit(Transform btn, UnitsDB unit, int Index)
    {
        CurrentData = unit;
        UnitSelectedObj.SetParent(btn);
        UnitSelectedObj.offsetMin = new Vector2(-5, -5);
        UnitSelectedObj.offsetMax = new Vector2(5, 5);
        UnitSelectedObj.gameObject.SetActive(true);
        UnitSelectedObj.SetAsFirstSibling();

        UnitDetails.UnitName.text = unit.UnitName;
        UnitDetails.UnitType.text = unit.UnitType.ToString();
        UnitDetails.UnitCost.text = unit.UnitAttributes.Price.ToString();
        UnitDetails.Health.text = unit.UnitAttributes.Health.ToString();
        UnitDetails.Damage.text = unit.UnitAttributes.Damage.ToString();
        UnitDetails.Speed.text = unit.UnitAttributes.Speed.ToString() + " ft/s";
        UnitDetails.ReloadTime.text = unit.UnitAttributes.ReloadTime.ToString() + " s";
        UnitDetails.Range.text = unit.UnitAttributes.AttackRange.ToString() + " m";
        UnitDetails.FireRate.text = unit.UnitAttributes.AttackDelay.ToString() + " s";
        UnitIndex = Index;
        UnitDetailsPanel.SetActive(true);
        UnitSelectedObj.gameObject.SetActive(true);

        if (DAManager.Instance.CanPurchase(unit.UnitAttributes.Price))
        {
            PurchaseUnitButton.interactable = true;
        }
        else
        {
            PurchaseUnitButton.interactable = false;
        }
    }

    /// <summary>
    /// Clearing CurrentData and UnitIndex means a later SpawnUnit needs a new SelectUnit first.
    /// </summary>
    public void DeselectUnit()
    {
        UnitSelectedObj.gameObject.SetActive(false);
        UnitDetailsPanel.SetActive(false);
        UnitCurrentStatsPanel.SetActive(false);
        UnitIndex = -1;
        CurrentData = null;
    }

    public void OpenBuildPanel()
    {
        UIManager.Instance.OpenBuildPanel();
    }

    /// <summary>
    /// Hides the highlight and details and forgets the chosen index, but keeps CurrentData, before
    /// UIManager closes the panel.
    /// </summary>
    public void CloseBuildPanel()
    {
        UnitSelectedObj.gameObject.SetActive(false);
        UnitDetailsPanel.SetActive(false);
        UnitIndex = -1;
        UIManager.Instance.CloseBuildPanel();
    }
}
