/*
 * Keeps in-memory counters of gateway calls per category and outcome, which callers bump with Inc
 * and read with Value.
 */
using System;
using System.Collections.Generic;

namespace Peldaria.Models
{
	public static class AppStats
	{
		public enum AppStatsCategory
		{
			Auth,
			Mobi,
		}

		public enum AppStatsCounterType
		{
			Request,
			Okay,
			Timedout,
			Exceptioned
		}

		/* On est en mono thread donc pas besoin de verrou */
		static readonly Dictionary<AppStatsCategory, Dictionary<AppStatsCounterType, int>> _stats;

		/// <summary>
		/// Seeds every category and counter pair with 0, so Value and Inc never meet a missing key
		/// for any declared enum member.
		/// </summary>
		static AppStats()
		{
			_stats = new Dictionary<AppStatsCategory, Dictionary<AppStatsCounterType, int>>();

			foreach (AppStatsCategory cat in Enum.GetValues(typeof(AppStatsCategory)))
			{
				_stats[cat] = new Dictionary<AppStatsCounterType, int>();
				foreach (AppStatsCounterType ct in Enum.GetValues(typeof(AppStatsCounterType)))
					_stats[cat][ct] = 0;
			}
		}

		public static int Value(AppStatsCategory cat, AppStatsCounterType ct)
		{
			return _stats[cat][ct];
		}

		public static void Inc(AppStatsCategory cat, AppStatsCounterType ct)
		{
			++_stats[cat][ct];
		}
	}
}
