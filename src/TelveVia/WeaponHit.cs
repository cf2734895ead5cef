/*
 * Holds one weapon hit's shield and hull damage, critical data and tracking fields.
 */
namespace TelveVia
{
	public  class WeaponHit
	{
		public int shieldDamage;
		public int hullDamage;
		public bool critical;
		public int critBonus;
		public float deadline;
		public bool processed;
		public int id;
	}
}
