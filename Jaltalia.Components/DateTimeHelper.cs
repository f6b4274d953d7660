using System;


namespace Jaltalia
{
	public static class DateTimeHelper
	{
		const int DaysPerWeek = 7;
		const int MonthsPerQuarter = 3;
		const int MonthsPerHalfYear = 6;


		public static DateTime AddWeeks (this DateTime dateTime, double value)
		{
			return dateTime.AddDays(value * DaysPerWeek);
		} // AddWeeks()



		/// <summary>
		/// Weeks run Monday to Sunday regardless of culture; a Sunday steps back six days to the
		/// preceding Monday. The time of day is dropped.
		/// </summary>
		public static DateTime FirstDayOfWeek (this DateTime dateTime)
		{
			var currentDay = dateTime.Date;

			while (currentDay.DayOfWeek != DayOfWeek.Monday)
				currentDay = currentDay.AddDays(-1);

			return currentDay;
		} // FirstDayOfWeek()


		/// <summary>
		/// Always the Sunday six days after FirstDayOfWeek, at midnight.
		/// </summary>
		public static DateTime LastDayOfWeek (this DateTime dateTime)
		{
			return dateTime.FirstDayOfWeek().AddDays(DaysPerWeek - 1);
		} // LastDayOfWeek()



		public static DateTime FirstDayOfMonth (this DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, 1);
		} // FirstDayOfMonth()


		public static DateTime StartOfLastMonth
		{
			get
			{
				// Subtracting a month first keeps the day valid: AddMonths clamps March 31 to
				// February 28 or 29, then the first of that month is taken.
				var day = Jaltalia.Diagnostics.EnvironmentHelper.Now.AddMonths(-1);

				return day.FirstDayOfMonth();
			}
		} // StartOfLastMonth


		public static DateTime LastDayOfMonth (this DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
		} // LastDayOfMonth()



		/// <summary>
		/// Zero-based month rounded down to a multiple of three: August gives 7, 7 - 1 = 6, so July
		/// 1.
		/// </summary>
		public static DateTime FirstDayOfQuarter (this DateTime dateTime)
		{
			var month = dateTime.Month - 1;

			return dateTime.FirstDayOfYear().AddMonths(month - (month % MonthsPerQuarter));
		} // FirstDayOfQuarter()


		/// <summary>
		/// Moves to the third month of the quarter and takes its last day, so month lengths and
		/// leap years are handled by DaysInMonth.
		/// </summary>
		public static DateTime LastDayOfQuarter (this DateTime dateTime)
		{
			var month = dateTime.FirstDayOfQuarter().AddMonths(MonthsPerQuarter - 1);

			return month.LastDayOfMonth();
		} // LastDayOfQuarter()


		/// <summary>
		/// Same rounding with six months: August gives 7 - 1 = 6, so July 1; May gives 4 - 4 = 0,
		/// so January 1.
		/// </summary>
		public static DateTime FirstDayOfHalfYear (this DateTime dateTime)
		{
			var month = dateTime.Month - 1;

			return dateTime.FirstDayOfYear().AddMonths(month - (month % MonthsPerHalfYear));
		} // FirstDayOfHalfYear()


		public static DateTime LastDayOfHalfYear (this DateTime dateTime)
		{
			var month = dateTime.FirstDayOfHalfYear().AddMonths(MonthsPerHalfYear - 1);

			return month.LastDayOfMonth();
		} // LastDayOfHalfYear()



		public static DateTime FirstDayOfYear (this DateTime dateTime)
		{
			return new DateTime(dateTime.Year, 1, 1);
		} // FirstDayOfYear()


		public static DateTime LastDayOfYear (this DateTime dateTime)
		{
			return new DateTime(dateTime.Year, 12, 31);
		} // LastDayOfYear()




		/// <summary>
		/// Represents the base of a <see cref="TimeSpan"/> and enables a <see cref="TimeSpan"/> converted into <see cref="DateTime"/>.
		/// </summary>
		static readonly DateTime TimeSpanAsDateTimeBase = new DateTime(1900, 1, 1);

		/// <summary>
		/// Returns a <see cref="DateTime"/> value converted from a given <paramref name="value"/>.
		/// </summary>
		/// <param name="value">Defines the <see cref="TimeSpan"/> instance to convert into <see cref="DateTime"/>.</param>
		/// <returns>A <see cref="DateTime"/> instance holding the converted <see cref="TimeSpan"/>.</returns>
		public static DateTime ToDateTime (this TimeSpan value)
		{
			// The span is added to January 1, 1900; a negative span gives a date before that base.
			return TimeSpanAsDateTimeBase + value;
		} // ToDateTime()
	} // class DateTimeHelper
	
}
