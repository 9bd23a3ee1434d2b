/*
 * Holds the game's unit, creep and upgrade stats, parsed once from the GameDatabase JSON text
 * asset into DatabaseData and served through static getters. Units are looked up by position in
 * the list, and creeps by position in the array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UnitTypes
{
    Soldier,
    Sniper
}

public enum CreepTypes
{
    Zombie
}

[Serializable]
public class UnitAttributesData
{
    public float Health;
    public float Damage;
    public float AttackRange;
    public float ReloadTime;
    public float Speed;
    public float AttackDelay;
    public int AmmoSize;
    public int Price;
}

[Serializable]
public class UnitUpgradeData
{
    public int UpgradePrice;
}

[Serializable]
public class UnitsDB
{
    public string UnitName;
    public UnitTypes UnitType;
    public UnitAttributesData UnitAttributes;
    public UnitUpgradeData[] UnitUpgrades;
    public GameObject UnitPrefab;
}

[Serializable]
public class CreepAttributesData
{
    public float Health;
    public float Speed;
    public float Damage;
    public float AttackRange;
    public float AttackDelay;
    public int DeathAnims;
    public int GetHitAnims;
    public int AttackAnims;
    public int CoinsAmount;
}

/// <summary>
/// The game's stats, read once from Resources/GameDatabase
/// </summary>
public static class GameDatabase
{
    [Serializable]
    public class DatabaseData
    {
        public List<UnitsDB> Units;
        public CreepAttributesData[] Creeps;
        public float UpgradeMultiplier;
    }

    static DatabaseData data;

    static DatabaseData Data
    {
        get
        {
            // Parsed on first use only; every later call reuses the same object, so changes made
            // to returned data persist.
            if (data == null)
                data = JsonUtility.FromJson<DatabaseData>(Resources.Load<TextAsset>("GameDatabase").text);
            return data;
        }
    }

    public static List<UnitsDB> GetUnitsDB()
    {
        // Each call reloads every unit's prefab from Resources at Units/ plus its UnitName, so a
        // prefab registered after an earlier call is picked up.
        foreach (UnitsDB unit in Data.Units)
            unit.UnitPrefab = Resources.Load<GameObject>("Units/" + unit.UnitName);
        return Data.Units;
    }

    public static UnitAttributesData GetUnitAttributes(int id)
    {
        // id is a list position; an id past the end throws ArgumentOutOfRangeException.
        return Data.Units[id].UnitAttributes;
    }

    public static CreepAttributesData GetCreepAttributes(int id)
    {
        // id is an array position; an id past the end throws IndexOutOfRangeException.
        return Data.Creeps[id];
    }

    public static float UpgradeMultiplierValue()
    {
        return Data.UpgradeMultiplier;
    }

    public static bool IsUpgradeAvailabe(int unitId, int upgradeIndex, UnitsDB unitData)
    {
        // Only upgradeIndex and the given unit's UnitUpgrades count are used: with two upgrades,
        // index 1 gives true and index 2 gives false.
        return upgradeIndex < unitData.UnitUpgrades.Length;
    }
}
