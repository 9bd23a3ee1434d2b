/*
 * Fills one build-list entry with a unit's name and price, and makes its button call SelectUnit
 * with this entry's transform, the unit's data and its index.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of the build panel's list
/// </summary>
public class SingleUnitInfo : MonoBehaviour
{
    [Header("Unit Info")]
    public Text UnitName;
    public Text UnitPrice;
    public Button SelectButton;

    public void InitUnitInfo(UnitsDB unit, int index)
    {
        UnitName.text = unit.UnitName;
        UnitPrice.text = unit.UnitAttributes.Price.ToString();
        SelectButton.onClick.AddListener(() => BuildUnitManager.Instance.SelectUnit(transform, unit, index));
    }
}
