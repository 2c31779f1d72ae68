using UnityEngine;

namespace Lansatia.Game.Stats
{
	public static class StringX
	{
		/// <summary>
		/// "#RRGGBBAA", as rich-text colour tags take it.
		/// </summary>
		public static string ToHexString(Color32 color)
		{
			return color.ToHexString();
		}
	}
}
