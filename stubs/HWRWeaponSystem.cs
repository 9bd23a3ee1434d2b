// Stand-in for the asset-store weapon package HWRWeaponSystem: finds targets by tag and shoots the nearest one ahead, with no projectile.
using System.Linq;
using UnityEngine;

namespace HWRWeaponSystem
{
    public class TargetCollector
    {
        public GameObject[] Targets;
    }

    public class WeaponSystem
    {
        public static readonly WeaponSystem Finder = new WeaponSystem();

        public TargetCollector FindTargetTag(string tag)
        {
            return new TargetCollector { Targets = GameObject.FindGameObjectsWithTag(tag) };
        }
    }

    public class WeaponLauncher : MonoBehaviour
    {
        public float DamageAmount;
        public string[] TargetTag;

        public void Shoot()
        {
            GameObject target = TargetTag.SelectMany(GameObject.FindGameObjectsWithTag)
                .Where(o => Vector3.Dot(o.transform.position - transform.position, transform.forward) > 0)
                .OrderBy(o => Vector3.Distance(o.transform.position, transform.position))
                .FirstOrDefault();
            target?.SendMessage("ApplyDamage", DamageAmount);
        }

        public void ReloadingWeapon() { }
    }
}
