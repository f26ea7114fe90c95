/*
 * Describes one level: an enemy prefab path, a core radius, a list of shied settings, special
 * shied settings, counter-attack rate, range and prefab path, and a name.
 */
using UnityEngine;
namespace Idle_Knife
{
	[CreateAssetMenu]
	public class LevelConfig : ScriptableObject
	{
		public string EnemyPrefabPath;
		public float CoreRadius;
		public ShiedConfig[] Shieds;
		public SpecialShiedConfig SSConfig;
		public float CounterAttackRate;
		public float CounterAttackRange;
		public string CounterAttackPrefabPath;
		public string LevelName;

	}
	[System.Serializable]
	public class ShiedConfig
	{
		public eShiedSize Size;
		public float StartAngle;
		public float EndAngle;
		public float Duration;
		public float Distance;
		/// <summary>
		/// Curve is an inspector-edited AnimationCurve; nothing in this type uses it.
		/// </summary>
		public AnimationCurve Curve;
	}
	[System.Serializable]
	public class SpecialShiedConfig
	{
		public int Num;
		public eSpecialShiedSize Size;
		/// <summary>
		/// Starts at -1 unless the inspector sets it.
		/// </summary>
		public float Duration = -1;
	}
}
