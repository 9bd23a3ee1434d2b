/*
 * Keeps one wave of creeps alive at a time. Start spawns the first wave, and each CreepDead call
 * counts down CreepsAlive until zero spawns the next wave, numbered by CurrentWave.
 */
using UnityEngine;

/// <summary>
/// Spawns the creeps in waves; a cleared wave brings the next
/// </summary>
public class WaveManager : MonoBehaviour
{
    public static WaveManager Instance { get; private set; }
    void Awake()
    {
        if (Instance != null)
            return;

        Instance = this;
    }

    [Header("Waves")]
    public GameObject CreepPrefab;
    public Transform SpawnPoint;
    public int CreepsPerWave = 3;

    [Header("Debug")]
    public int CurrentWave;
    public int CreepsAlive;

    void Start()
    {
        SpawnWave();
    }

    public void CreepDead()
    {
        CreepsAlive--;
        // Tested with <= 0, so a report after zero also spawns a wave.
        if (CreepsAlive <= 0)
            SpawnWave();
    }

    void SpawnWave()
    {
        CurrentWave++;
        CreepsAlive = CreepsPerWave;
        for (int i = 0; i < CreepsPerWave; i++)
            Instantiate(CreepPrefab, SpawnPoint.position + new Vector3(2 * i, 0, 0), SpawnPoint.rotation);
    }
}
