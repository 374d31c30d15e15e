/*
 * Reads numeric settings, falling back to 3600 for RefreshRate and 30 seconds for GwApiTimeout
 * when the value does not parse as an int.
 */
using System;
using Peldaria.Models;
using Xamarin.Essentials;

namespace Peldaria.Services
{
	public class SettingsHelper
	{
		public static int RefreshRate
		{
			get
			{
				// GetCurrentVehicleAsync adds this as minutes, so the default keeps a cached
				// vehicle fresh for 60 hours.
				return int.TryParse(AppSettingsManager.Settings["REFRESH_RATE"], out var rate) ? rate : 3600;
			}
		}

		public static TimeSpan GwApiTimeout
		{
			get
			{
				return TimeSpan.FromSeconds(int.TryParse(AppSettingsManager.Settings["GW_API_TIMEOUT"], out var to) ? to : 30);
			}
		}
	}
}
