/*
 * Converts between DateTime values and a day count from a fixed base date, where the fraction is
 * the time of day.
 */
using System;

namespace Engine.Navigator.IxroRa.Extensions
{
	internal static class DoubleExtensions
	{
		private static readonly DateTime BaseIxroRaUtcDateTime = new DateTime(1899, 12, 30, 0, 0, 0, DateTimeKind.Utc);
		private static readonly DateTime BaseIxroRaLocalDateTime = new DateTime(1899, 12, 30, 0, 0, 0, DateTimeKind.Local);

		public static DateTime ToIxroRaDateTime(this double @this, DateTimeKind kind)
		{
			// Any kind other than Utc, including Unspecified, gives a Local result; for example,
			// 1.5 gives noon on the day after the base.
			return kind != DateTimeKind.Utc ? BaseIxroRaLocalDateTime.AddDays(@this) : BaseIxroRaUtcDateTime.AddDays(@this);
		}

		public static double ToIxroRaDateTimeDouble(this DateTime @this)
		{
			TimeSpan timeSpan;
			switch (@this.Kind)
			{
				case DateTimeKind.Unspecified:
				case DateTimeKind.Local:
					// Unspecified is measured like Local, matching ToIxroRaDateTime, so the
					// conversion round-trips for both kinds.
					timeSpan = @this - BaseIxroRaLocalDateTime;
					break;
				case DateTimeKind.Utc:
					timeSpan = @this - BaseIxroRaUtcDateTime;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			// TotalDays keeps the fraction, so noon on the day after the base gives 1.5.
			return timeSpan.TotalDays;
		}
	}
}
