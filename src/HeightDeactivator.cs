/*
 * Deactivates its GameObject once its world height drops below _height.
 */
using UnityEngine;

public class HeightDeactivator : MonoBehaviour
{
    [SerializeField]
    private float _height = -5f;

    void Update()
    {
        if (transform.position.y < _height)
            gameObject.SetActive(false);
    }
}
