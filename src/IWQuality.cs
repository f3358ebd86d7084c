/*
 * Alternates between a normal and a low-detail prefab id, where a higher quality number gives more
 * low-detail ones.
 */
using System;
using UnityEngine;

[Serializable]
public class IWQualityData
{
	public IWAsset Normal;
	public IWAsset Low;
}

public class IWQuality
{
	private int _NormalPrefabId;
	private int _LowPrefabId;
	private int _count;

	public IWQuality(int normal, int low)
	{
		_NormalPrefabId = normal;
		_LowPrefabId = low;
	}

	public int GetNextPrefabId(int quality)
	{
		if (quality == 0)
			return _NormalPrefabId;

		// With quality 2, calls return normal, low, low, normal and so on, while quality 0 always
		// returns normal.
		quality++;

		int i = _count % quality;

		_count++;

		if (i == 0)
			return _NormalPrefabId;
		else
			return _LowPrefabId;
	}

	public void Reset()
	{
		_count = 0;
	}
}
