using System;
using UnityEngine;

/// <summary>
/// A build spot; a click selects it
/// </summary>
public class Spot : MonoBehaviour
{
    [Header("Spot Info")]
    public UnitAI Unit;

    void OnMouseDown()
    {
        SpotManager.Instance.SpotSelected(Array.IndexOf(SpotManager.Instance.Spots, this), Unit != null);
    }
}
