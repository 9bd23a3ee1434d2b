/*
 * Drives the HUD: the slot count and notification texts, the build panel, and the Upgrade,
 * Confirm, Heal and Sell buttons. Those buttons act through SelectedUnit on the unit at
 * SpotManager's selected spot. Upgrading takes two clicks: UpgradeUnit shows the upgrade panel
 * when BuildUnitManager allows it, and ConfirmUpgrade applies the upgrade and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD: panels, slots, notifications and the buttons of a placed unit
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }
    void Awake()
    {
        if (Instance != null)
            return;

        Instance = this;
    }

    [Header("Costs")]
    public int HealthCost = 20;

    [Header("Ranks")]
    public Sprite[] UpgradeIcons;

    [Header("Panels")]
    public GameObject BuildPanel;

    [Header("Texts")]
    public Text SlotsText;
    public Text NotificationText;

    void Start()
    {
        UpdateSlots();
    }

    public void UpdateSlots()
    {
        SlotsText.text = DAManager.Instance.UnitSlots.ToString();
    }

    public void ShowNotification(string message)
    {
        NotificationText.text = message;
    }

    public void OpenBuildPanel()
    {
        BuildPanel.SetActive(true);
        BuildUnitManager.Instance.ResetBuildPanel();
    }

    public void CloseBuildPanel()
    {
        BuildPanel.SetActive(false);
    }

    public void UpgradeUnit()
    {
        if (BuildUnitManager.Instance.CanUpgradeUnit())
        {
            // The upgrade stats are written into the panel before it becomes visible.
            BuildUnitManager.Instance.SetUnitUpgradeStats();
            BuildUnitManager.Instance.UpgradeUnitPanel.SetActive(true);
        }
        else
        {
            // A refused upgrade only sets NotificationText, which stays until the next
            // notification replaces it.
            ShowNotification("no upgrade left !");
        }
    }

    public void ConfirmUpgrade()
    {
        SelectedUnit().UpgradeUnit();
        BuildUnitManager.Instance.UpgradeUnitPanel.SetActive(false);
    }

    public void HealUnit()
    {
        SelectedUnit().IncreaseHealth();
    }

    public void SellUnit()
    {
        SelectedUnit().ForcedDead();
    }

    UnitAI SelectedUnit()
    {
        // Returns the unit of the spot SpotSelected last recorded; an empty spot gives null.
        return SpotManager.Instance.GetCurrentSelectedSpot().Unit;
    }
}
