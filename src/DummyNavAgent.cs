/*
 * Places a pooled helper just ahead of an Entity and steers that Entity each frame, either toward
 * the helper's NavMeshAgent or straight at a stored destination. NavAgentPool hands it out through
 * Activate. Once the follower is missing or dead, Update calls Deactivate, which reports back to
 * the pool given in Setup.
 */
using UnityEngine;

public class DummyNavAgent : MonoBehaviour {
	private NavMeshAgent agent;
	private NavAgentPool owner;
	private Entity follower;

	private bool isAgentValid;
	private Vector3 targetPoint;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        isAgentValid = false;
        if (agent != null)
        {
            agent.enabled = false;
        }

        Debug.Log("seems " + this.name + " is not on a valid mesh; falling back to simple behavior");
    }

    public void Setup(NavAgentPool owner)
    {
        this.owner = owner;
    }

	public void SetNavDestination(Vector3 P)
	{
		if (isAgentValid) {
			agent.SetDestination(P);
		}
		targetPoint = P;
	}

	public void Activate(Entity follower)
	{
		this.follower = follower;
		if (isAgentValid) {
			// The agent is switched off while the transform is moved 1.5 units ahead of the
			// follower, and switched back on at the new spot.
			agent.enabled = false;
		}
		transform.position = follower.WorldPosition + follower.ForwardVector * 1.5f;
		if (isAgentValid) {
			agent.enabled = true;
		}

        gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		follower = null;
		gameObject.SetActive(false);
		if (owner != null) {
			owner.AgentDeactivated(this);
		}
	}

	void Update () {
		if (follower != null && !follower.InactiveOrDead) {
			if (isAgentValid) {
				Vector3 delta = follower.WorldPosition - transform.position;
				// At 0.5 units away sqrMagnitude is 0.25, so speed is 0.75 * 4 = 3, and it falls
				// to 0 at 1 unit away.
				float spd = 1 - delta.sqrMagnitude;
				agent.speed = spd * 4;

				follower.SetMoveDirection(-delta.normalized, true);
			} else {
				// Otherwise the follower heads straight from its own position to the point last
				// given to SetNavDestination.
				Vector3 delta = targetPoint - follower.WorldPosition;

				follower.SetMoveDirection(delta.normalized, true);
			}
		} else {
			Deactivate();
		}
	}
}
