/*
 * Runs a per-frame state machine for an enemy unit: Idle waits, Searching picks the nearest object
 * with a target tag, Chasing walks there over the NavMesh, Attacking turns to face the target and
 * deals damage, and Dead sinks the body before it is destroyed. Update calls the handler for the
 * current CreepState, and ChangeState does the work that happens once on entering a state.
 * ApplyDamage is the outside entry point that lowers health and can force the Dead state. Init
 * must run first, because every handler uses the cached Animator, NavMeshAgent and AudioSource.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Creep AI 
/// </summary>
public class CreepAI : MonoBehaviour
{
    [Header("Creep Info")]
    public int CreepID;
    public CreepTypes CreepType;
    public CreepStates CreepState;

    [Header("Unit Attributes")]
    public CreepAttributesData CreepAttributes;

    [Header("Effects")]
    public ParticleSystem BloodEffect;

    [Header("State Timers")]
    public float IdleTime;

    [Header("Sounds")]
    public AudioClip[] HurtClips;
    public AudioClip[] DeadClips;

    [Header("Debug")]
    public float CurrentHealth;
    public float CurrentIdleTime;
    public float CurrentChaseTime;
    public float CurrentAttackTime;
    public float DeathDelay;
    public Transform Target;
    public UnitAI TargetAI;
    public string[] TargetTag = new string[] { "Player" };

    bool isDead;
    Transform Self;
    Animator Anim;
    NavMeshAgent Agent;
    AudioSource Audio;

    /// <summary>
    /// Unity calls Start once before the first Update, so the components and attributes are ready
    /// before any state handler runs.
    /// </summary>
    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Attributes come from GameDatabase by CreepID. CurrentIdleTime starts at IdleTime, so the
    /// first Idle frame moves straight to Searching instead of waiting a full idle period.
    /// </summary>
    void Init()
    {
        CreepAttributes = GameDatabase.GetCreepAttributes(CreepID);

        isDead = false;
        CreepState = CreepStates.Idle;
        Self = transform;
        Anim = GetComponentInChildren<Animator>();
        Agent = GetComponent<NavMeshAgent>();
        Audio = GetComponent<AudioSource>();

        CurrentHealth = CreepAttributes.Health;
        Agent.speed = CreepAttributes.Speed;
        CurrentIdleTime = IdleTime;
    }

    public bool IsAIDead()
    {
        return isDead;
    }

    /// <summary>
    /// Each frame runs exactly one state handler. A handler that calls ChangeState takes effect
    /// from the next frame.
    /// </summary>
    void Update()
    {
        switch (CreepState)
        {
            case CreepStates.Idle:
                Idle();
                break;

            case CreepStates.Searching:
                Searching();
                break;

            case CreepStates.Chasing:
                Chasing();
                break;

            case CreepStates.Attacking:
                Attacking();
                break;

            case CreepStates.Dead:
                Dead();
                break;
        }

    }

    /// <summary>
    /// Only Idle and Dead have entry actions. Other states just set the field. The guard in
    /// ApplyDamage stops the Dead block from running twice, so the wave count and coin reward
    /// happen once per creep.
    /// </summary>
    void ChangeState(CreepStates state)
    {
        CreepState = state;

        switch (CreepState)
        {
            case CreepStates.Idle:
                Anim.SetFloat("MoveSpeed", 0);
                break;

            case CreepStates.Dead:
                // Random.Range with int arguments excludes the upper bound, so with DeathAnims = 3
                // this picks 1, 2 or 3 and fires "Dead 1" to "Dead 3".
                int rand = UnityEngine.Random.Range(1, (CreepAttributes.DeathAnims + 1));
                Anim.SetTrigger("Dead " + rand);
                Audio.PlayOneShot(DeadClips[Random.Range(0, DeadClips.Length)]);
                WaveManager.Instance.CreepDead();
                isDead = true;
                DAManager.Instance.IncreaseCoins(CreepAttributes.CoinsAmount);
                break;
        }
    }

    /// <summary>
    /// Damage after death is ignored. A hurt clip plays only when the AudioSource is silent, so
    /// rapid hits do not stack sounds.
    /// </summary>
    public void ApplyDamage(float damage)
    {
        if (!CreepState.Equals(CreepStates.Dead))
        {
            CurrentHealth -= damage;
            int hurtIndex = Random.Range(0, HurtClips.Length);
            if (!Audio.isPlaying)
                Audio.PlayOneShot(HurtClips[hurtIndex]);
            BloodEffect.Play();

            if (CurrentHealth <= 0)
            {
                CurrentHealth = 0;
                // isStopped may only be set on an agent placed on a NavMesh, hence the check.
                if (Agent.isOnNavMesh)
                    Agent.isStopped = true;
                ChangeState(CreepStates.Dead);
            }
            else
            {
                // A hit animation is chosen from 1..GetHitAnims in the same way as the death
                // animation. It plays only when the creep survives the hit.
                int rand = UnityEngine.Random.Range(1, (CreepAttributes.GetHitAnims + 1));
                Anim.SetTrigger("Hit " + rand);
            }
        }
    }

    /// <summary>
    /// The agent is halted and its destination reset to its own position each frame, so any earlier
    /// chase path is dropped while idling.
    /// </summary>
    void Idle()
    {
        Agent.isStopped = true;
        Agent.SetDestination(Self.position);
        Anim.SetFloat("MoveSpeed", 0);

        CurrentIdleTime += Time.deltaTime;
        if (CurrentIdleTime >= IdleTime)
        {
            CurrentIdleTime = 0;
            ChangeState(CreepStates.Searching);
        }
    }

    /// <summary>
    /// Searching lasts a single frame: it goes to Chasing if a target is known, otherwise back to
    /// Idle, which restarts the idle timer.
    /// </summary>
    void Searching()
    {
        if (FindTarget())
            ChangeState(CreepStates.Chasing);
        else
            ChangeState(CreepStates.Idle);


    }

    /// <summary>
    /// CurrentAttackTime builds up on every in-range frame that does not attack. A hit needs both a
    /// ready timer and a facing dot above 0.9, about 26 degrees off the forward axis. For example,
    /// with AttackDelay 1.5 the creep strikes about 1.5 s after it first stands in range while
    /// facing the target.
    /// </summary>
    void Attacking()
    {
        Anim.SetFloat("MoveSpeed", 0);

        if (Target)
        {
            // This call only turns the creep a step toward the target. Its return value is read
            // again below.
            DirectionToTarget();

            if (DistanceToTarget() <= CreepAttributes.AttackRange)
            {
                if (DirectionToTarget() > 0.9f && CurrentAttackTime >= CreepAttributes.AttackDelay)
                {
                    CurrentAttackTime = 0;
                    int rand = UnityEngine.Random.Range(1, (CreepAttributes.AttackAnims + 1));
                    Anim.SetTrigger("Attack " + rand);
                    // Damage is applied at once through the target's UnitAI, not by the animation.
                    TargetAI.ReceiveDamage(CreepAttributes.Damage);
                }
                else
                {
                    CurrentAttackTime += Time.deltaTime;
                }
            }
            else
            {
                ChangeState(CreepStates.Chasing);
            }
        }
        else
        {
            ChangeState(CreepStates.Idle);
        }
       
    }

    /// <summary>
    /// While in pursuit the destination is refreshed every frame. Once the distance is within
    /// AttackRange the agent stops and attacking begins.
    /// </summary>
    void Chasing()
    {
        if (Target)
        {
            Agent.SetDestination(Target.position);
            Anim.SetFloat("MoveSpeed", Agent.velocity.magnitude);

            if (DistanceToTarget() <= CreepAttributes.AttackRange)
            {   
                Agent.isStopped = true;
                ChangeState(CreepStates.Attacking);
            }
            else
            {
                // Every 3 seconds of chasing, FindTarget runs again so a closer object can replace
                // the current target.
                if (CurrentChaseTime >= 3)
                {
                    CurrentChaseTime = 0;
                    FindTarget();
                }
                else
                    CurrentChaseTime += Time.deltaTime;

                // Resumes the agent, which Idle and the Chasing-to-Attacking switch leave stopped.
                Agent.isStopped = false;
            }
        }
        else
            ChangeState(CreepStates.Idle);
    }

    /// <summary>
    /// After 1.5 s the agent component is removed and the body sinks at 1 unit per second until the
    /// GameObject is destroyed one second later.
    /// </summary>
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
    /// Scans all objects for each tag and keeps the nearest one. The starting bound is AttackRange
    /// × 10000, so with AttackRange 2 anything beyond 20000 units is ignored. Target is only
    /// overwritten here, never cleared, so a true result can mean an earlier target is still set.
    /// </summary>
    bool FindTarget()
    {
        for (int i = 0; i < TargetTag.Length; i++)
        {
            HWRWeaponSystem.TargetCollector collector = HWRWeaponSystem.WeaponSystem.Finder.FindTargetTag(TargetTag[i]);
            if (collector != null)
            {
                GameObject[] targets = collector.Targets;
                float closestDistance = CreepAttributes.AttackRange * 10000;
                for (int ii = 0; ii < targets.Length; ii++)
                {
                    if (targets[ii] != null)
                    {
                        float distance = Vector3.Distance(targets[ii].transform.position, transform.position);
                        if (closestDistance > distance)
                        {
                            closestDistance = distance;
                            Target = targets[ii].transform;
                            TargetAI = targets[ii].GetComponent<UnitAI>();
                        }
                    }
                }
            }
        }

        if (Target == null)
            return false;
        else return true;
    }

    float DistanceToTarget()
    {
        return Vector3.Distance(Target.position, Self.position);
    }

    /// <summary>
    /// Each call rotates the creep toward the target by a Lerp factor of deltaTime × 3, then
    /// returns the dot product of its forward vector and the direction to the target: 1 when facing
    /// it and −1 when facing away.
    /// </summary>
    float DirectionToTarget()
    {
        Quaternion lookAtRotation = Quaternion.LookRotation(Target.position - Self.position);
        Self.rotation = Quaternion.Lerp(transform.rotation, lookAtRotation, Time.deltaTime * 3f);
        Vector3 lookAtVector = (Target.position - transform.position).normalized;
        return Vector3.Dot(lookAtVector, transform.forward);
    }

    public enum CreepStates
    {
        Idle,
        Searching,
        Chasing,
        Attacking,
        Dead
    }

}
