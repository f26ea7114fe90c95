/*
 * Lists per-knife settings: a name, sprites for the world and the UI, a base price and damage held
 * as BigInteger, and a price factor.
 */
using System.Collections.Generic;
using RalraLia;
using UnityEngine;
namespace Idle_Knife
{
	[CreateAssetMenu]
	public class KnivesConfig : ScriptableObject
	{
		public List<KnifeConfig> Configs;
	}

	[System.Serializable]
	public class KnifeConfig
	{
		public string KnifeName;
		public Sprite KnifeSprite;
		public Sprite KnifeUISprite;
		public BigInteger BasePrice;
		public BigInteger BaseDmg;
		public float PriceFactor;
	}
}
