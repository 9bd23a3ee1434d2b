/*
 * Drives a player-placed defender through the states Idle, Searching, Moving, Attacking, Reloading
 * and Dead. Update dispatches on UnitState, and ChangeState plays entry animations and, on death,
 * updates the global slot and unit counts. Init must be called after UnitData and UnitID are
 * assigned, because it reads attributes from GameDatabase and seeds the Current* values that
 * UpgradeUnit then scales. When stationary the unit switches its NavMeshAgent off and its
 * NavMeshObstacle on, so other agents path around it. Shots go through a child WeaponLauncher,
 * whose DamageAmount is kept equal to CurrentDamage.
 */
using UnityEngine;
using UnityEngine.AI;

public class UnitAI : MonoBehaviour
{
    [Header("Unit Info")]
    public int UnitID;
    /// <summary>
    /// −1 means not upgraded. UpgradeUnit buys UnitUpgrades[UpgradeIndex + 1], so index 0 is the
    /// first purchased upgrade.
    /// </summary>
    public int UpgradeIndex;
    public float UpgradeMultiplier = 1f;
    public UnitTypes UnitType;
    public UnitStates UnitState;

    [Header("Unit Attributes")]
    public UnitsDB UnitData;

    [Header("State Timers")]
    public float IdleTime;

    [Header("Sounds")]
    public AudioClip[] HurtClips;
    public AudioClip[] DeadClips;

    [Header("Current Attributes")]
    public float MaxHealth;
    public float CurrentHealth;
    public float CurrentDamage;
    public float CurrentRange;
    public float CurrentReloadTime;

    [Header("Debug")]
    public float CurrentIdleTime;
    public float CurrentAttackTime;
    public float CurrentReloadingTime;
    public float DeathDelay;
    public int CurrentAmmoSize;
    public string[] TargetTag = new string[] { "Enemy" };
    public Transform Target;

    public CreepAI TargetAI;
    Transform Self;
    Animator Anim;
    NavMeshAgent Agent;
    NavMeshObstacle Obstacle;
    HWRWeaponSystem.WeaponLauncher Weapon;
    AudioSource Audio;

    [HideInInspector]
    public EnergyBar HealthBar;

    public enum UnitStates
    {
        Idle,
        Searching,
        Moving,
        Attacking,
        Reloading,
        Dead
    }

    /// <summary>
    /// UnitData.UnitAttributes is replaced by the database entry for UnitID, so UnitID must already
    /// be set. CurrentIdleTime starts at IdleTime, so the first Idle frame searches immediately.
    /// </summary>
    public void Init()
    {
        UpgradeIndex = -1;
        UpgradeMultiplier = 1f;
        UnitData.UnitAttributes = GameDatabase.GetUnitAttributes(UnitID);
        UnitState = UnitStates.Idle;
        Self = transform;
        Anim = GetComponentInChildren<Animator>();
        Audio = GetComponent<AudioSource>();
        Agent = GetComponent<NavMeshAgent>();
        Obstacle = GetComponent<NavMeshObstacle>();
        Weapon = GetComponentInChildren<HWRWeaponSystem.WeaponLauncher>();
        HealthBar = GetComponentInChildren<EnergyBar>();

        MaxHealth = UnitData.UnitAttributes.Health;
        CurrentHealth = UnitData.UnitAttributes.Health;
        CurrentDamage = UnitData.UnitAttributes.Damage;
        Weapon.DamageAmount = CurrentDamage;
        CurrentRange = UnitData.UnitAttributes.AttackRange;
        CurrentReloadTime = UnitData.UnitAttributes.ReloadTime;
        Agent.speed = UnitData.UnitAttributes.Speed;
        CurrentIdleTime = IdleTime;
        CurrentAmmoSize = UnitData.UnitAttributes.AmmoSize;

        DAManager.Instance.IncreaseUnit();
    }

 
    void Update()
    {
        switch (UnitState)
        {
            case UnitStates.Idle:
                Idle();
                break;

            case UnitStates.Searching:
                Searching();
                break;

            case UnitStates.Moving:
                Moving();
                break;

            case UnitStates.Attacking:
                Attacking();
                break;

            case UnitStates.Reloading:
                Reloading();
                break;

            case UnitStates.Dead:
                Dead();
                break;
        }

    }

    /// <summary>
    /// Entering Reloading also tells the weapon to reload. Entering Dead removes the health bar,
    /// frees the spot selection and a unit slot, and refreshes the slot UI.
    /// </summary>
    void ChangeState(UnitStates state)
    {
        UnitState = state;

        switch (UnitState)
        {
            case UnitStates.Idle:
                Anim.SetTrigger("Idle");
                break;

            case UnitStates.Reloading:
                Anim.SetTrigger("Reload");
                Weapon.ReloadingWeapon();
                break;

            case UnitStates.Dead:
                Anim.SetTrigger("Dead");
                Destroy(HealthBar.gameObject);
                Audio.PlayOneShot(DeadClips[Random.Range(0, DeadClips.Length)]);
                SpotManager.Instance.ResetSelectedSlot();
                DAManager.Instance.UnitSlots--;
                UIManager.Instance.UpdateSlots();
                DAManager.Instance.DecreaseUnit();
                break;
        }
    }

    /// <summary>
    /// Refunds 60% of the price, truncated to an int: a price of 250 returns 150 coins, and 99
    /// returns 59. Then the usual death sequence runs.
    /// </summary>
    public void ForcedDead()
    {
        DAManager.Instance.GameCoins += (int)(UnitData.UnitAttributes.Price * 0.6f);
        DAManager.Instance.UpdateUI();
        ChangeState(UnitStates.Dead);
    }

    /// <summary>
    /// The destination is stored in Target and used by Moving. A dead unit ignores the order.
    /// </summary>
    public void MoveToSpot(Transform target)
    {
        if (!UnitState.Equals(UnitStates.Dead))
        {
            Target = target;
            ChangeState(UnitStates.Moving);
        }

    }

    public float GetUnitRange()
    {
        return CurrentRange;
    }

    /// <summary>
    /// Charges the next upgrade's price, then multiplies health, damage, range and reload time by
    /// the same factor. For example, with a factor of 1.2, MaxHealth 100 and CurrentHealth 50
    /// become 120 and 60, so the health bar ratio stays 0.5. The range indicator is rescaled to
    /// twice the new range, because range is a radius.
    /// </summary>
    public void UpgradeUnit()
    {
        DAManager.Instance.DecreaseCoins(UnitData.UnitUpgrades[UpgradeIndex + 1].UpgradePrice);

        UpgradeIndex++;

        //health
        MaxHealth = GameDatabase.UpgradeMultiplierValue() * MaxHealth;
        CurrentHealth = GameDatabase.UpgradeMultiplierValue() * CurrentHealth;

        //damage
        CurrentDamage = GameDatabase.UpgradeMultiplierValue() * CurrentDamage;

        //Range
        CurrentRange = GameDatabase.UpgradeMultiplierValue() * CurrentRange;

        //attack speed
        CurrentReloadTime = GameDatabase.UpgradeMultiplierValue() * CurrentReloadTime;

        Weapon.DamageAmount = CurrentDamage;
        SpotManager.Instance.RangeIndicator.localScale = new Vector3(2 * GetUnitRange(), 1, 2 * GetUnitRange());
        BuildUnitManager.Instance.SelectCurrentUnitPlaced(this);
        HealthBar.ValueF = CurrentHealth / MaxHealth;
    }

    /// <summary>
    /// Heals 25% of MaxHealth, clamped to the maximum. For example, with MaxHealth 200 and
    /// CurrentHealth 180, adding 50 gives 230, which is clamped to 200. Coins are deducted only
    /// when the purchase is affordable.
    /// </summary>
    public void IncreaseHealth()
    {
        if(CurrentHealth != MaxHealth)
        {
            if (DAManager.Instance.CanPurchase(UIManager.Instance.HealthCost))
            {
                float healthAmount = 25 * 0.01f * MaxHealth;
                CurrentHealth += healthAmount;
                CurrentHealth = Mathf.Clamp(CurrentHealth, 0, MaxHealth);
                HealthBar.ValueF = CurrentHealth / MaxHealth;
                DAManager.Instance.DecreaseCoins(UIManager.Instance.HealthCost);
            }
            else
            {
                UIManager.Instance.ShowNotification("not enough resources !");
            }
        }
        else
        {
            UIManager.Instance.ShowNotification("health already maxed !");
        }
      
    }

    /// <summary>
    /// The hit animation is skipped while Moving so it does not interrupt movement. On death the
    /// unit is stopped before the Dead state is entered.
    /// </summary>
    public void ReceiveDamage(float damage)
    {
        if (!UnitState.Equals(UnitStates.Dead))
        {
            CurrentHealth -= damage;
            HealthBar.ValueF = CurrentHealth / MaxHealth;
            Audio.PlayOneShot(HurtClips[Random.Range(0, HurtClips.Length)]);
            if (CurrentHealth <= 0)
            {
                CurrentHealth = 0;
                StopUnit();
                ChangeState(UnitStates.Dead);
            }
            else if (!UnitState.Equals(UnitStates.Moving))
            {
                Anim.SetTrigger("Hit");
            }
        }
    }

    /// <summary>
    /// The agent is disabled before the obstacle is enabled, and StartUnit reverses the order, so
    /// the two components are never enabled together here.
    /// </summary>
    void StopUnit()
    {
        Agent.enabled = false;
        Obstacle.enabled = true;

        if (Agent.isOnNavMesh)
        {
            Agent.isStopped = true;
        }
    }
    void StartUnit()
    {
        Obstacle.enabled = false;
        Agent.enabled = true;

        if (Agent.isOnNavMesh)
        {
            Agent.isStopped = false;
        }
    }

    /// <summary>
    /// StopUnit runs each idle frame, so a unit resting in Idle stays an obstacle.
    /// </summary>
    void Idle()
    {
        Anim.SetFloat("MoveSpeed", 0);
        StopUnit();

        CurrentIdleTime += Time.deltaTime;

        if (CurrentIdleTime >= IdleTime)
        {
            CurrentIdleTime = 0;
            ChangeState(UnitStates.Searching);
        }
    }

    void Searching()
    {

        if(FindTarget())
            ChangeState(UnitStates.Attacking);
        else
            ChangeState(UnitStates.Idle);

    }

    /// <summary>
    /// Arrival is measured against the agent's stoppingDistance. Target is then cleared so
    /// Searching looks for an enemy instead of treating the spot as one.
    /// </summary>
    void Moving()
    {
        StartUnit();

        if(Agent.isOnNavMesh)
            Agent.SetDestination(Target.position);

        Anim.SetFloat("MoveSpeed", Agent.velocity.magnitude);

        if (DistanceToTarget() <= Agent.stoppingDistance)
        {
            StopUnit();
            Target = null;
            ChangeState(UnitStates.Searching);
        }
        else
        {
            StartUnit();
        }
        
    }

    /// <summary>
    /// A dead or out-of-range target sends the unit back to Searching with Target cleared. Each
    /// shot uses one round of ammo, and an empty magazine switches to Reloading. The attack timer
    /// and the 0.9 facing threshold work as in the creep, using AttackDelay.
    /// </summary>
    void Attacking()
    {
        Anim.SetFloat("MoveSpeed", 0);

        if (!TargetAI.IsAIDead())
        {
            if (Target != null)
            {
                DirectionToTarget();
            }

            if (DistanceToTarget() <= GetUnitRange())
            {
                if (CurrentAmmoSize > 0)
                {
                    if (DirectionToTarget() > 0.9f && CurrentAttackTime >= UnitData.UnitAttributes.AttackDelay)
                    {
                        CurrentAttackTime = 0;
                        Anim.SetTrigger("Attack");
                        Weapon.Shoot();
                        CurrentAmmoSize--;
                    }
                    else
                    {
                        CurrentAttackTime += Time.deltaTime;
                    }
                }
                else
                {
                    ChangeState(UnitStates.Reloading);
                }
            }
            else
            {
                Target = null;
                ChangeState(UnitStates.Searching);
            }
        }
        else
        {
            Target = null;
            ChangeState(UnitStates.Searching);
        }



    }

    /// <summary>
    /// Waits ReloadTime seconds from the unit's attributes, refills ammo to AmmoSize, then resumes
    /// Attacking.
    /// </summary>
    void Reloading()
    {
        if (CurrentReloadingTime >= UnitData.UnitAttributes.ReloadTime)
        {
            CurrentReloadingTime = 0;
            CurrentAmmoSize = UnitData.UnitAttributes.AmmoSize;
            ChangeState(UnitStates.Attacking);
        }
        else
        {
            CurrentReloadingTime += Time.deltaTime;
        }
    }

    void Dead()
    {
        if (DeathDelay >= 1.5f)
        {
            Destroy(Agent);
            Destroy(gameObject, 1);   
            Self.Translate(-Vector3.up * Time.deltaTime);
        }
        else
        {
            DeathDelay += Time.deltaTime;
        }
    }

    /// <summary>
    /// Only creeps that are alive and strictly closer than GetUnitRange qualify. The nearest one
    /// wins. Target is not reset here; the Moving and Attacking paths set it to null before
    /// entering Searching.
    /// </summary>
    bool FindTarget()
    {
        for (int i = 0; i < TargetTag.Length; i++)
        {
            HWRWeaponSystem.TargetCollector collector = HWRWeaponSystem.WeaponSystem.Finder.FindTargetTag(TargetTag[i]);
            if (collector != null)
            {
                GameObject[] targets = collector.Targets;
                float closestDistance = GetUnitRange();
                for (int ii = 0; ii < targets.Length; ii++)
                {
                    if (targets[ii] != null && !targets[ii].GetComponent<CreepAI>().IsAIDead())
                    {
                        float distance = Vector3.Distance(targets[ii].transform.position, transform.position);
                        if (closestDistance > distance)
                        {
                            closestDistance = distance;
                            Target = targets[ii].transform;
                            TargetAI = targets[ii].GetComponent<CreepAI>();
                        }
                    }
                }
            }
        }

        if (Target == null)
            return false;
        else return true;
    }

    /// <summary>
    /// Returns 0 when there is no target, so Moving treats a missing target as already reached.
    /// </summary>
    float DistanceToTarget()
    {
        if(Target != null)
        {
            return Vector3.Distance(Target.position, Self.position);
        }

        return 0;
      
    }

    /// <summary>
    /// The rotation ignores height, so the unit only turns around its vertical axis, at a Lerp
    /// factor of deltaTime × 10. The returned dot product uses the full 3D direction, so a height
    /// difference lowers it.
    /// </summary>
    float DirectionToTarget()
    {
        Vector3 lookAtVec = Target.position - Self.position;
        lookAtVec.y = 0;

        Quaternion lookAtRotation = Quaternion.LookRotation(lookAtVec);
        Self.rotation = Quaternion.Lerp(transform.rotation, lookAtRotation, Time.deltaTime * 10);

        Vector3 lookAtVector = (Target.position - transform.position).normalized;
        return Vector3.Dot(lookAtVector, transform.forward);
    }
}
