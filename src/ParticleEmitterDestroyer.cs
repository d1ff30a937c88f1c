/*
 * Waits delay seconds, stops emission on every listed emitter, then checks every 0.5 s and
 * destroys this GameObject once it has no child transforms left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleEmitterDestroyer : MonoBehaviour
{
	public List<ParticleEmitter> listEmitters;
	public float delay = 3.0f;
	
	void Start () 
	{
		StartCoroutine( DestroyerCoroutine() );
	}
	
	IEnumerator DestroyerCoroutine()
	{
		yield return new WaitForSeconds(delay);

		foreach(var e in listEmitters)
		{
			e.emit = false;
		}

		while(transform.childCount > 0)
		{
			yield return new WaitForSeconds(0.5f);
		}

		Destroy( gameObject );
	}
}
