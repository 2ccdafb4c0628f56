// Part of the engine stand-in: navigation agents, which keep their destination and settings; no path is
// found. The game's scripts name NavMeshAgent with `using UnityEngine;` only, so it lives there, and
// UnityEngine.AI is an empty namespace that lets `using UnityEngine.AI;` compile.
namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;

        public Vector3 destination { get; set; }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }
    }
}

namespace UnityEngine.AI
{
    internal static class NamespacePlaceholder { }
}
