/*
 * Asset load operation that wraps an object given up front: GetAsset returns it, IsDone is always
 * true, Update asks for no further updates, and state and bundle name are empty.
 */
using System;
using UnityEngine;

public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
{
	public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
	{
		this.m_SimulatedObject = simulatedObject;
	}

	public override UnityEngine.Object GetAsset()
	{
		return this.m_SimulatedObject;
	}

	public override bool Update()
	{
		return false;
	}

	public override bool IsDone()
	{
		return true;
	}

	public override string PrintState()
	{
		return string.Empty;
	}

	public override string bundleName
	{
		get
		{
			return string.Empty;
		}
	}

	private UnityEngine.Object m_SimulatedObject;
}
