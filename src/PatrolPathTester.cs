/*
 * Tracks a waypoint on the patrol path with id _pathToTest. It starts from the waypoint closest to
 * this object, advances it each frame, and draws the current waypoint with a line to the object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PatrolPathTester : MonoBehaviour {
    [SerializeField]
    int _pathToTest;

    PatrolPath currentPath;
    PatrolPath.WayPoint currentPoint;

    // Use this for initialization
    void Start () {
        currentPath = PatrolPath.GetPathById(_pathToTest);
        if (currentPath != null) {
            currentPoint = currentPath.GetClosestPoint(transform.position);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Retries the path lookup every frame until a path with that id is found.
        if (currentPath == null) {
            Start();
        }
        if (currentPath != null) {
            currentPoint = currentPath.GetNextPoint(currentPoint, transform.position);
        }
	}

    private void OnDrawGizmos() {
        if (currentPath != null) {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(currentPoint.pos, .2f);
            Gizmos.DrawLine(currentPoint.pos, transform.position);
        }
    }
}
