/*
 * Raises the static OnGestureEnter with itself whenever any collider enters its trigger.
 */
using UnityEngine;
public class GesturePoint : MonoBehaviour {

    public static System.Action<GesturePoint> OnGestureEnter;

	void Start () {
	
	}
	void Update () {
	
	}

    void OnTriggerEnter(Collider other)
    {
        if (OnGestureEnter != null)
            OnGestureEnter(this);
    }
}
