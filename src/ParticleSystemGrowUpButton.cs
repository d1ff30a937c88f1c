/*
 * Moves this object around a circle of the given radius, centered on its starting local position,
 * turning at speed degrees per second with a decreasing angle; e.g. speed 180 completes a lap in
 * two seconds.
 */
using UnityEngine;

public class ParticleSystemGrowUpButton : MonoBehaviour
{
	public UIPanel panelRoot;

	private Transform _transform;
	private Vector3 _startLocalPosition;
	private float _currentAngle = 0.0f;
	public float radius = 80.0f;
	public float speed = 180.0f;
	
	void Start()
	{
		_transform = transform;

		_startLocalPosition = _transform.localPosition;
	}

	void Update()
	{
		_currentAngle -= speed * Time.deltaTime;
		
		// Wrapping keeps the angle between -360 and 360 so the float cannot grow without bound;
		// the position it gives is unchanged.
		if(_currentAngle >= 360.0f)
			_currentAngle -= 360.0f;
		else if(_currentAngle <= -360.0f)
			_currentAngle += 360.0f;
		
		_transform.localPosition = _startLocalPosition + Rotate(new Vector3(radius, 0.0f, 0.0f), _currentAngle);
	}

	/// <summary>
	/// Rotates v about the z axis and ignores v.z; e.g. (80, 0) at -90 degrees gives (0, -80).
	/// </summary>
	private static Vector3 Rotate(Vector3 v, float angle)
	{
		Vector3 rez = Vector3.zero;

		rez.x = v.x * Mathf.Cos(angle * Mathf.Deg2Rad) - v.y * Mathf.Sin (angle * Mathf.Deg2Rad);
		rez.y = v.x * Mathf.Sin(angle * Mathf.Deg2Rad) + v.y * Mathf.Cos(angle * Mathf.Deg2Rad);
		
		return rez;
	}
}
