/*
 * Routes a click on a build spot. A spot holding a unit becomes the selected one and shows that
 * unit's range and stats. An empty spot opens the build panel for itself, unless a placed unit's
 * stats panel is open, in which case it receives that unit. CurrenSelectedtIndex holds the
 * selected spot, which UIManager's unit buttons read.
 */
using UnityEngine;

/// <summary>
/// The build spots: selects one, shows its unit or opens the build panel
/// </summary>
public class SpotManager : MonoBehaviour
{
    public static SpotManager Instance { get; private set; }
    void Awake()
    {
        if (Instance != null)
            return;

        Instance = this;
    }

    [Header("Spots")]
    public Spot[] Spots;
    public Transform RangeIndicator;

    [Header("Debug")]
    public int CurrenSelectedtIndex = -1;

    public Spot GetCurrentSelectedSpot()
    {
        return Spots[CurrenSelectedtIndex];
    }

    public void SpotSelected(int index, bool hasUnit)
    {
        if (hasUnit)
        {
            CurrenSelectedtIndex = index;
            ShowUnit(Spots[index]);
        }
        else if (BuildUnitManager.Instance.UnitCurrentStatsPanel.activeSelf)
        {
            MoveUnit(index);
        }
        else
        {
            CurrenSelectedtIndex = index;
            BuildUnitManager.Instance.OpenBuildPanel();
        }
    }

    void ShowUnit(Spot spot)
    {
        BuildUnitManager.Instance.CloseBuildPanel();
        RangeIndicator.position = spot.transform.position;
        // The range is a radius, doubled for the indicator's x and z scale: range 5 gives a width
        // of 10.
        RangeIndicator.localScale = new Vector3(2 * spot.Unit.GetUnitRange(), 1, 2 * spot.Unit.GetUnitRange());
        RangeIndicator.gameObject.SetActive(true);
        BuildUnitManager.Instance.SelectCurrentUnitPlaced(spot.Unit);
    }

    void MoveUnit(int index)
    {
        UnitAI unit = GetCurrentSelectedSpot().Unit;
        GetCurrentSelectedSpot().Unit = null;
        // The unit leaves the old spot before joining the new one; then SpotSelected(index, true)
        // selects the new spot and shows the unit again.
        Spots[index].Unit = unit;
        unit.MoveToSpot(Spots[index].transform);
        SpotSelected(index, true);
    }

    public void ResetSelectedSlot()
    {
        RangeIndicator.gameObject.SetActive(false);
        BuildUnitManager.Instance.DeselectUnit();
    }
}
