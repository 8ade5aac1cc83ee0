/*
 * Expands the ${area}, ${azienda} and ${username} placeholders from the current profile and login
 * username; null or empty input is returned unchanged.
 */
using System;

namespace BriraRa.Extensions
{
	public static class StringExtensions
	{
		public static string SubstituteStandardTags(this string data)
		{
			if (string.IsNullOrEmpty(data)) return data;

			return data
				.Replace("${area}", Application.Current.CurrentProfile?.Area)
				.Replace("${azienda}", Application.Current.CurrentProfile?.CodAz.ToString())
				.Replace("${username}", Application.Current.LoginUsername);
		}
	}
}
