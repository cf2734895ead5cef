/*
 * Data types for fleet battle configuration. These are scenarios with a level range and images,
 * each offering named defense layouts that give stat values per slot. LayoutMemberSlotMapping is a
 * plain pair of member id and slot id that is not read from data.
 */
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

namespace Fleet
{
	public sealed class FleetBattleConfig : ISerializable
	{
		public List<ScenarioConfig> scenarios;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("scenarios", ref scenarios);
		}
	}

	public sealed class ScenarioConfig : ISerializable
	{
		public string symbol;
		public string name;
		public int minimumLevel;
		public int maximumLevel;
		public ImageRef bg_image;
		public ImageRef but_image;
		public List<LayoutConfig> defense_layouts;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.Serialize("name", ref name);
			s.Serialize("bg_image", ref this.bg_image);
			s.Serialize("but_image", ref this.but_image);
			// Level bounds arrive under the keys min_level and max_level.
			s.Serialize("min_level", ref minimumLevel);
			s.Serialize("max_level", ref maximumLevel);
			s.SerializeList("defense_layouts", ref defense_layouts);
		}
	}

	public sealed class LayoutConfig : ISerializable
	{
		public string name;
		public List<LayoutPosition> positions;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("name", ref name);
			s.SerializeList("positions", ref positions);
		}
	}

	public sealed class LayoutPosition : ISerializable
	{
		/// <summary>
		/// Each position's stat values are tied to this slot number.
		/// </summary>
		public int slot;
		public int engines;
		public int shields;
		public int defense;
		public int attack;
		public int hull;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("slot", ref slot);
			s.Serialize("engines", ref engines);
			s.Serialize("shields", ref shields);
			s.Serialize("defense", ref defense);
			s.Serialize("attack", ref attack);
			s.Serialize("hull", ref hull);
		}
	}


	public class LayoutMemberSlotMapping
	{
		public long memberId;
		public int slotId;

		/// <summary>
		/// Only stores the pair.
		/// </summary>
		public LayoutMemberSlotMapping(long mid, int sid)
		{
			memberId = mid;
			slotId = sid;
		}
	}
}
