// Stand-in for Unity's navigation (UnityEngine.AI): no nav mesh; an agent walks straight to its destination.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed, stoppingDistance;
        public bool isStopped;
        public Vector3 velocity;
        Vector3? destination;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            // Always true here; Unity's gives false when the destination can't be requested.
            return true;
        }

        void Update()
        {
            Vector3 way = destination.HasValue && !isStopped ? destination.Value - transform.position : Vector3.zero;
            velocity = way.normalized * speed;
            transform.position += way.normalized * System.Math.Min(speed * Time.deltaTime, way.magnitude);
        }
    }

    public class NavMeshObstacle : Behaviour { }
}
