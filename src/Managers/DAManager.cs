/*
 * Keeps the player's coins and unit count behind the first instance's Instance field, and rewrites
 * CoinsText at Start and whenever the coins change.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coins and unit slots of the player
/// </summary>
public class DAManager : MonoBehaviour
{
    public static DAManager Instance { get; private set; }
    void Awake()
    {
        // A second DAManager leaves Instance pointing at the first one.
        if (Instance != null)
            return;

        Instance = this;
    }

    [Header("Resources")]
    public int GameCoins = 200;
    public int UnitSlots;
    public int UnitCount;

    [Header("UI")]
    public Text CoinsText;

    void Start()
    {
        UpdateUI();
    }

    public void IncreaseCoins(int amount)
    {
        GameCoins += amount;
        UpdateUI();
    }

    public void DecreaseCoins(int amount)
    {
        // Subtracts without a check; CanPurchase is the test for enough coins.
        GameCoins -= amount;
        UpdateUI();
    }

    public bool CanPurchase(int cost)
    {
        // An equal amount counts as enough: 200 coins buy a 200-coin unit, leaving 0.
        return GameCoins >= cost;
    }

    public void UpdateUI()
    {
        CoinsText.text = GameCoins.ToString();
    }

    public void IncreaseUnit()
    {
        UnitCount++;
    }

    public void DecreaseUnit()
    {
        UnitCount--;
    }
}
