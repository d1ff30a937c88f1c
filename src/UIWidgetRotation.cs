/*
 * Spins the object about its local Z axis by -speed degrees per second, stepped on each fixed
 * update.
 */
using UnityEngine;

public class UIWidgetRotation : MonoBehaviour
{
    private Transform _transform;
    public float speed = 1;

    void Start()
    {
        _transform = transform;
    }

    void FixedUpdate()
    {
        _transform.Rotate(0, 0, -speed * Time.fixedDeltaTime);
    }
}
