/*
 * Spawns the match-3 visual effects at given world positions through one scene-wide instance.
 * Awake keeps the first instance, and every static method does nothing until it exists. Bolts,
 * bubbles, stars and fireworks are instantiated from prefab paths and moved to the position. Score
 * popups instead emit one particle from an assigned particle system.
 */
using UnityEngine;
using Match3;

public class Match3_EffectsManager : MonoBehaviour {


	static Match3_EffectsManager _instance;

	[SerializeField]
	ParticleSystem psScore20;
	[SerializeField]
	ParticleSystem psScore50;
	[SerializeField]
	ParticleSystem psScore100;

	void Awake()
	{
		if (_instance == null)
			_instance = this;
		else if (_instance != this)
			this.enabled = false;
	}

	public static void SetElectricBolt(Vector3 worldPosition, int length, bool vertical = false)
	{
		if (_instance == null)
			return;
		
		// Unlike the other effects, the bolt is parented to the field rather than to this object.
		var gmObj = MiniGameHelper.InstanceObject(Match3_ConstContainer.PARTICLE_LINEDESTROYER_PATH, Match3_Field.Instance.transform);

		if (gmObj != null)
		{
			gmObj.transform.position = worldPosition;

			// A 90-degree Z rotation makes the bolt's width (set from length below) run
			// vertically.
			if (vertical)
				gmObj.transform.localRotation = Quaternion.Euler(0, 0, 90);
			
			var texture = gmObj.GetComponent<UITexture>();
			if (texture != null)
				texture.width = length;
		}
		else
			Debug.LogWarning("Prefab \"ElectricBolt\" is null!");
	}

	public static void SetBubble(Vector3 worldPosition)
	{
		if (_instance == null)
			return;
		
		var gmObj = MiniGameHelper.InstanceObject(Match3_ConstContainer.PARTICLE_BUBBLE_PATH, _instance.transform);

		if (gmObj != null)
		{
			gmObj.transform.position = worldPosition;
		}
	}

	public static void SetStars(Vector3 worldPosition)
	{
		if (_instance == null)
			return;

		var gmObj = MiniGameHelper.InstanceObject(Match3_ConstContainer.PARTICLE_STARS_PATH, _instance.transform);

		if (gmObj != null)
		{
			gmObj.transform.position = worldPosition;
		}
	}

	public static void SetFirework(Vector3 worldPosition)
	{
		if (_instance == null)
			return;
		
		var gmObj = MiniGameHelper.InstanceObject(Match3_ConstContainer.PARTICLE_FIREWORK_PATH, _instance.transform);

		if (gmObj != null)
		{
			gmObj.transform.position = worldPosition;
		}
	}

	public static void SetScore(Vector3 worldPosition, int score)
	{
		if (_instance == null)
			return;

		var emitParams = new ParticleSystem.EmitParams();
		emitParams.position = worldPosition;

		// Only the exact values 100, 50 and 20 emit a particle; a score of 30 shows nothing, as
		// does a value whose system is unassigned.
		switch (score)
		{
		case 100:
			if (_instance.psScore100 != null)
				_instance.psScore100.Emit(emitParams, 1);
			break;
		case 50: 
			if (_instance.psScore50 != null)
				_instance.psScore50.Emit(emitParams, 1);
			break;
		case 20: 
			if (_instance.psScore20 != null)
				_instance.psScore20.Emit(emitParams, 1);
			break;
		}
	}
}
