/*
 * Scene component that creates each build-effect asset's pool on Start and, every frame, returns
 * finished effects to those pools.
 */
using UnityEngine;

public class PooledBuildEffectSystemManager : MonoBehaviour
{
	public static PooledBuildEffectSystemManager instance;

	public int defaultPoolInitSize = 20;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		foreach (PooledBuildEffectData effectData in GameDefines.instance.pooledBuildEffectData)
		{
			effectData.SetupPool(defaultPoolInitSize);
		}
	}

	private void Update()
	{
		foreach (PooledBuildEffectData effectData in GameDefines.instance.pooledBuildEffectData)
		{
			effectData.TryKillEffects();
		}
	}
}
