/*
 * Serializable data for one wave: a spawn interval and its creatures, each with a path, a level
 * cap, a cap on how many are in the scene at once and a total count.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Wave
{
	public float spawnInterval;
	public List<Creature> creatures;
	[System.Serializable]
	public class Creature
	{
		public string path;
		public int maxLv;
		public int maxCntInScene;
		public int totalCnt;
	}
}
