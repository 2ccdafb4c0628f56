/*
 * On each enable, gives the attached Rigidbody a random linear or angular velocity, or otherwise
 * sets the linear Velocity of a BC_Body, chosen from the _min to _max bounds.
 */
using UnityEngine;

public class BodyVelocityRandomiser : MonoBehaviour
{
    [SerializeField]
    private bool _angular;
    [SerializeField]
    private Vector3 _min = -Vector3.one, _max = Vector3.one;
    [SerializeField]
    private bool _normalize = true;

    private Rigidbody rbody;
    private BC_Body bcbody;

    void Awake()
    {
        rbody = GetComponent<Rigidbody>();
        bcbody = GetComponent<BC_Body>();
    }

    Vector3 GetNewVel()
    {
        if (_normalize)
        {
            // Shifts a point in the unit sphere into a sphere of radius 0.5 around (0.5, 0.5, 0.5)
            // before passing it to CompLerp with _min and _max; without _normalize, each axis is
            // drawn independently.
            var r = Random.insideUnitSphere * 0.5f + Vector3.one * 0.5f;
            return MathUtility.CompLerp(_min, _max, r);
        }

        float x = Random.Range(_min.x, _max.x);
        float y = Random.Range(_min.y, _max.y);
        float z = Random.Range(_min.z, _max.z);

        return new Vector3(x,y,z);
    }

    void OnEnable()
    {
        Vector3 newVel = GetNewVel();

        if (rbody != null)
        {
            if (_angular)
                rbody.angularVelocity = newVel;
            else
                rbody.velocity = newVel;
        }
        else if (bcbody != null)
        {
            bcbody.Velocity = newVel;
        }
    }

}
