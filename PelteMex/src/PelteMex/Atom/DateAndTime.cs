using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Resources;

namespace PelteMex.Atom
{
    /// <summary>
    /// Provides ability to place a date and/or time in text.
    /// </summary>
    public static class DateAndTime
    {
        /// <summary>
        /// The resource manager is created on first use by the Resources property, not here.
        /// </summary>
        private static ResourceManager _resMgr = null;

        /// <summary>
        /// Returns the current date in a localized format.
        /// </summary>
        /// <value>A formatted string with the current day date.</value>
        public static string Date
        {
            get
            {
                return DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Returns the current day name in a localized formated.
        /// </summary>
        /// <value>A formatted string with the current day name.</value>
        public static string Day
        {
            get
            {
                return DayString(DateTime.Now.DayOfWeek);
            }
        }
        
        /// <summary>
        /// Returns the localized day of the week string for an arbitrary date.
        /// </summary>
        /// <param name="dow">The day of the week that you wish to obtain the display string for.</param>
        /// <returns>A formatted string.</returns>
        public static string DayString(DayOfWeek dow)
        {
            // The enum name, such as "Monday", is used as the resource key, so each day needs a
            // resource entry spelled exactly like the DayOfWeek member.
            return Resources.GetString(dow.ToString(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the current month name in a localized format.
        /// </summary>
        /// <value>A formatted string with the current month name.</value>
        public static string Month
        {
            get
            {
                return MonthString(DateTime.Now.Month);
            }
        }

        /// <summary>
        /// Returns the localized month string for a month number.
        /// </summary>
        /// <param name="num">A month number, between 1 and 12 inclusive.</param>
        /// <returns>A formatted string.</returns>
        public static string MonthString(int num)
        {
            // Out-of-range month numbers, including 0 and 13, return null rather than throwing.
            if (num < 1 || num > 12) 
                return null;
            string[] _monthNames = {"January", "February", "March", "April", "May", "June",
						 "July", "August", "September", "October", "November", "December"};
            // Months are numbered 1 to 12 but the array is indexed from 0, so month 3 reads
            // _monthNames[2], "March".
            num--; 
            // The English month name is only the resource key; the localized text comes from the
            // resource file for the current culture.
            return Resources.GetString(_monthNames[num], CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the current month in numeric format.
        /// </summary>
        /// <value>An int value in the range of 1-12</value>
        public static int MonthNumber
        {
            get
            {
                return DateTime.Now.Month;
            }
        }

        /// <summary>
        /// Returns the current day of the month, in numeric format.
        /// </summary>
        /// <value>An int value that represents the current day of the month.</value>
        public static int DayOfMonth
        {
            get
            {
                return DateTime.Now.Day;
            }
        }

        /// <summary>
        /// Returns the current year, in numeric format.
        /// </summary>
        /// <value>Current year</value>
        public static int Year
        {
            get
            {
                return DateTime.Now.Year;
            }
        }

        /// <summary>
        /// Returns the current time using a 24 hour clock.
        /// </summary>
        /// <value>An int value from 0-23 representing the current local hour.</value>
        public static int Hour
        {
            get
            {
                return DateTime.Now.Hour;
            }
        }

        /// <summary>
        /// Returns the minute of the current hour.
        /// </summary>
        /// <value>An int value from 0- 59 representing the current minute within the current hour.</value>
        public static int Minute
        {
            get
            {
                return DateTime.Now.Minute;
            }
        }

        /// <summary>
        /// Returns the second within the current minute.
        /// </summary>
        /// <value>An int representing the second in the current minute.</value>
        public static int Second
        {
            get
            {
                return DateTime.Now.Second;
            }
        }

        private static ResourceManager Resources
        {
            get
            {
                // The manager is built lazily with no lock, so two threads arriving together may
                // each create one; either instance gives the same lookups.
                if (_resMgr == null)
                    _resMgr = new ResourceManager("PelteMex.AtlasCore.NetStandard.Atom.Res", typeof(AtlasCore.NetStandard.Atom.Res).Assembly);
                return _resMgr;
            }
        }
    }
}
