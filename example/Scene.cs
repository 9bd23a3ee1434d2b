/*
 * Sets up and drives the game's scene in place of Unity. Build puts all five managers on one
 * Managers object and hangs the HUD texts, images and buttons and the three panels under a Canvas.
 * It wires the managers' fields and button listeners to those objects, places three spots, a range
 * indicator and a spawn point, and registers the creep, unit and list-entry prefabs with
 * Resources. Click fires a button or spot and runs one frame, Wait runs fixed frames of FrameTime,
 * and Screen lists what the active scene shows. Build has to run first, since the other methods
 * look objects up in the scene it builds and Screen reads SpotManager.Instance.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using HWRWeaponSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: builds the game's scene and prefabs, runs the frames and passes the player's clicks on
/// </summary>
public static class Scene
{
    public const float FrameTime = 1 / 30f;
    /// <summary>
    /// One clip array, shared by the unit and creep prefabs as both their hurt and their dead
    /// sounds.
    /// </summary>
    static readonly AudioClip[] Clips = { new AudioClip { name = "blank" } };

    public static void Build()
    {
        // Destroys every object of any earlier scene and clears pending destroys and started
        // flags, so a second Build starts from an empty scene.
        Engine.NewScene();
        GameObject managers = new GameObject("Managers");
        // All five managers sit on one object. AddComponent runs each Awake at once, so their
        // Instance fields are set here, while their Start calls wait for the first Engine.Frame at
        // the end of Build.
        DAManager da = managers.AddComponent<DAManager>();
        UIManager ui = managers.AddComponent<UIManager>();
        BuildUnitManager build = managers.AddComponent<BuildUnitManager>();
        SpotManager spots = managers.AddComponent<SpotManager>();
        WaveManager waves = managers.AddComponent<WaveManager>();

        GameObject canvas = new GameObject("Canvas");
        // These UI fields must be set before that first frame, because the managers' Start methods
        // write into them; for example, DAManager.Start puts the coins into CoinsText.
        da.CoinsText = Child<Text>(canvas, "Coins");
        ui.SlotsText = Child<Text>(canvas, "Slots");
        ui.NotificationText = Child<Text>(canvas, "Notification");
        // Enumerable.Range(0, 3) gives three sprites, named rank 0, rank 1 and rank 2.
        ui.UpgradeIcons = Enumerable.Range(0, 3).Select(i => new Sprite { name = "rank " + i }).ToArray();

        ui.BuildPanel = Child<Image>(canvas, "BuildPanel").gameObject;
        build.UnitsInfoParent = Child<Image>(ui.BuildPanel, "UnitsList").transform;
        // Passing typeof(RectTransform) makes the object's transform a RectTransform, which the
        // cast needs.
        build.UnitSelectedObj = (RectTransform)new GameObject("Selection", typeof(RectTransform)).transform;
        build.UnitSelectedObj.SetParent(ui.BuildPanel.transform);
        build.UnitDetailsPanel = Child<Image>(ui.BuildPanel, "UnitDetailsPanel").gameObject;
        build.UnitDetails = Fill(new BuildUnitManager.UnitStatsInfo(), build.UnitDetailsPanel);
        build.PurchaseUnitButton = Button(build.UnitDetailsPanel, "Purchase", build.SpawnUnit);
        Button(ui.BuildPanel, "Close", build.CloseBuildPanel);
        // Panels are hidden only after their children are attached. FindObjectsOfType skips
        // objects under an inactive parent, so Click and Screen can't reach a hidden panel's
        // buttons until the panel is shown.
        ui.BuildPanel.SetActive(false);

        build.UnitCurrentStatsPanel = Child<Image>(canvas, "UnitCurrentStatsPanel").gameObject;
        build.CurrentStatsRank = Child<Image>(build.UnitCurrentStatsPanel, "Rank");
        build.CurrentStats = Fill(new BuildUnitManager.UnitStatsInfo(), build.UnitCurrentStatsPanel);
        Button(build.UnitCurrentStatsPanel, "Upgrade", ui.UpgradeUnit);
        Button(build.UnitCurrentStatsPanel, "Heal", ui.HealUnit);
        Button(build.UnitCurrentStatsPanel, "Sell", ui.SellUnit);
        Button(build.UnitCurrentStatsPanel, "Close", build.DeselectUnit);
        build.UnitCurrentStatsPanel.SetActive(false);

        build.UpgradeUnitPanel = Child<Image>(canvas, "UpgradeUnitPanel").gameObject;
        build.UnitUpgradeInfo = Fill(new BuildUnitManager.UnitStatsUpgradeInfo(), build.UpgradeUnitPanel);
        build.UpgradeUnitButton = Button(build.UpgradeUnitPanel, "Confirm", ui.ConfirmUpgrade);
        build.UpgradeUnitPanel.SetActive(false);

        // Spots Spot1 to Spot3 stand at x = 6, 12 and 18. A spot finds its own index by its place
        // in this array.
        spots.Spots = Enumerable.Range(1, 3).Select(i => Place("Spot" + i, new Vector3(6 * i, 0, 0)).AddComponent<Spot>()).ToArray();
        spots.RangeIndicator = Place("RangeIndicator", Vector3.zero).transform;
        spots.RangeIndicator.gameObject.SetActive(false);
        // With three creeps a wave, WaveManager spawns them at x = 12, 14 and 16, z = 24.
        waves.SpawnPoint = Place("SpawnPoint", new Vector3(12, 0, 24)).transform;
        waves.CreepPrefab = CreepPrefab();
        build.SingleUnitPrefab = EntryPrefab();
        // The database list is fetched before the loop registers any prefab, so only later calls
        // of GetUnitsDB find the Units/ prefabs for the UnitPrefab fields.
        foreach (UnitsDB unit in GameDatabase.GetUnitsDB())
            UnitPrefab(unit);
        // The first zero-time frame runs every manager's Start. Objects made during it, such as
        // the creeps WaveManager.Start instantiates, are started by the second frame, since a
        // frame only visits behaviours that existed when it began.
        Engine.Frame(0);
        Engine.Frame(0);
    }

    static GameObject UnitPrefab(UnitsDB data)
    {
        // Tagged Player; the weapon below aims at Enemy, the creep prefab's tag.
        GameObject unit = new GameObject(data.UnitName) { tag = "Player" };
        UnitAI ai = unit.AddComponent<UnitAI>();
        ai.UnitType = data.UnitType;
        ai.IdleTime = 0.5f;
        ai.HurtClips = ai.DeadClips = Clips;
        unit.AddComponent<NavMeshAgent>();
        unit.AddComponent<NavMeshObstacle>();
        unit.AddComponent<AudioSource>();
        Child<Animator>(unit, "Model");
        Child<WeaponLauncher>(unit, "Weapon").TargetTag = new[] { "Enemy" };
        Child<EnergyBar>(unit, "HealthBar");
        // Resources.Add takes the prefab out of the scene's object list, so it gets no frames and
        // FindObjectsOfType never sees it; Instantiate puts copies back.
        Resources.Add("Units/" + data.UnitName, unit);
        return unit;
    }

    static GameObject CreepPrefab()
    {
        GameObject creep = new GameObject("Creep") { tag = "Enemy" };
        CreepAI ai = creep.AddComponent<CreepAI>();
        ai.IdleTime = 0.5f;
        ai.HurtClips = ai.DeadClips = Clips;
        creep.AddComponent<NavMeshAgent>();
        creep.AddComponent<AudioSource>();
        Child<Animator>(creep, "Model");
        ai.BloodEffect = Child<ParticleSystem>(creep, "BloodEffect");
        Resources.Add("Creep", creep);
        return creep;
    }

    static GameObject EntryPrefab()
    {
        GameObject entry = new GameObject("UnitEntry");
        SingleUnitInfo info = entry.AddComponent<SingleUnitInfo>();
        info.UnitName = Child<Text>(entry, "UnitName");
        info.UnitPrice = Child<Text>(entry, "UnitPrice");
        // The button sits on the entry itself, and its first Text below is UnitName, so Click can
        // select an entry by its unit's name.
        info.SelectButton = entry.AddComponent<Button>();
        Resources.Add("UnitEntry", entry);
        return entry;
    }

    static GameObject Place(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static Button Button(GameObject panel, string name, UnityAction action)
    {
        // The button gets no Text child, so Click matches it, and Screen lists it, by the object
        // name given here.
        Button button = Child<Button>(panel, name);
        button.onClick.AddListener(action);
        return button;
    }

    /// <summary>Fills each Text and Image field of a stats block with a child of the panel named after it</summary>
    static T Fill<T>(T info, GameObject panel)
    {
        // Any public field not of type Text gets an Image child.
        foreach (FieldInfo field in typeof(T).GetFields())
            field.SetValue(info, field.FieldType == typeof(Text) ? Child<Text>(panel, field.Name) : Child<Image>(panel, field.Name));
        return info;
    }

    /// <summary>The player's click on the shown button or spot of that name, or on the button that shows that text</summary>
    public static string Click(string name)
    {
        // Only buttons on active objects are searched, by object name or by the first Text below
        // them. A button wins over a spot of the same name, and the first match in scene order is
        // taken.
        Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.gameObject.name == name || b.GetComponentInChildren<Text>()?.text == name);
        Spot spot = Object.FindObjectsOfType<Spot>().FirstOrDefault(s => s.gameObject.name == name);
        // A matching button that is not interactable stops the click, even when a spot has the
        // same name.
        if (button != null && !button.interactable)
            return name + " is not clickable";
        if (button != null)
            button.Click();
        else if (spot != null)
            spot.gameObject.SendMessage("OnMouseDown");
        else
            return "nothing named " + name + " to click";
        // One zero-time frame lets objects the click created run Start, and lets Update run,
        // before the result is read.
        Engine.Frame(0);
        return "clicked " + name;
    }

    public static string Wait(float seconds)
    {
        // The frame count is seconds / FrameTime, rounded: 1 s gives 30 frames of 1/30 s, and 0.01
        // s gives 0.3, which rounds to no frames.
        for (int frame = 0; frame < System.Math.Round(seconds / FrameTime); frame++)
            Engine.Frame(FrameTime);
        return "waited " + seconds + " s";
    }

    /// <summary>What the player sees: the shown texts, icons and buttons, the spots, units and creeps</summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder();
        // Lists only non-empty texts on active objects, each prefixed with its parent's name, such
        // as Canvas/Coins: 200 at the start.
        foreach (Text text in Object.FindObjectsOfType<Text>().Where(t => t.text != ""))
            screen.AppendLine($"{text.transform.parent.gameObject.name}/{text.gameObject.name}: {text.text}");
        foreach (Image image in Object.FindObjectsOfType<Image>().Where(i => i.sprite != null))
            screen.AppendLine($"{image.transform.parent.gameObject.name}/{image.gameObject.name}: {image.sprite.name}");
        // A button shows as the text of its first Text child, or else as its object name, with
        // (not clickable) added when it is not interactable.
        screen.AppendLine("buttons: " + string.Join(", ", Object.FindObjectsOfType<Button>().Select(b => (b.GetComponentInChildren<Text>()?.text ?? b.gameObject.name) + (b.interactable ? "" : " (not clickable)"))));
        // s.Unit is tested through Object's bool conversion, so a destroyed unit shows as empty.
        screen.AppendLine("spots: " + string.Join(", ", SpotManager.Instance.Spots.Select(s => s.gameObject.name + (s.Unit ? " " + s.Unit.gameObject.name : " empty"))));
        // ShowUnit sets the x scale to twice the unit's range, so the width shown is the range's
        // diameter.
        if (SpotManager.Instance.RangeIndicator.gameObject.activeSelf)
            screen.AppendLine($"range indicator at {SpotManager.Instance.RangeIndicator.position}, {SpotManager.Instance.RangeIndicator.localScale.x} wide");
        foreach (UnitAI unit in Object.FindObjectsOfType<UnitAI>())
            screen.AppendLine($"unit {unit.gameObject.name} at {unit.transform.position}: {unit.UnitState}, health {unit.CurrentHealth}/{unit.MaxHealth}, bar {(unit.HealthBar ? unit.HealthBar.ValueF.ToString("F2") : "gone")}");
        foreach (CreepAI creep in Object.FindObjectsOfType<CreepAI>())
            screen.AppendLine($"creep at {creep.transform.position}: {creep.CreepState}, health {creep.CurrentHealth}");
        return screen.ToString();
    }
}
