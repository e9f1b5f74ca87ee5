/*
 * Describes a named page size as a width and height in one unit, and keeps a lazily built shared
 * list of standard monitor and paper sizes. Sizes are held as Unit values so GetSize can convert
 * them to any unit. FindDefault uses that conversion to match a pixel size against the defaults in
 * either orientation. FlipOrientation returns a new swapped instance, while Set changes an
 * existing one in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace PelteMex.Core
{
    public class PageSize
    {
        /// <summary>
        /// Built on the first read of DefaultPageSizes and then reused, so the My Monitor entry
        /// keeps the screen size seen at that moment.
        /// </summary>
        private static List<PageSize> _defaultPageSizes;

        private string _friendlyName;
        private string _description;
        private Unit _fullWidth;
        private Unit _fullHeight;
        private UnitType _unit;
        private bool _hasMargin = false;

        private static List<PageSize> GetDefaultPageSizes()
        {
            List<PageSize> sizes = new List<PageSize>();

            // Screen.SetHandlers must have run before this, since GetPrimaryScreenSize calls the
            // stored handler directly.
            Rectangle primaryScreen = Screen.GetPrimaryScreenSize();

            sizes.Add(new PageSize("Standard Monitor (4:3)",
                "A page sized for display on a standard 4:3 monitor",
                1024d, 768d, false, UnitType.Pixels));
            sizes.Add(new PageSize("Widescreen Monitor (16:9)",
                "A page sized for display on a widescreen 16:9 monitor",
                1920d, 1080d, false, UnitType.Pixels));
            sizes.Add(new PageSize("My Monitor",
                "A page sized for display on this monitor",
                primaryScreen.Width, primaryScreen.Height, false, UnitType.Pixels));

            // Paper sizes are given in landscape, with the longer side as width; Letter is 11 by
            // 8.5 inches, which is 1056 by 816 pixels at 96 per inch.
            sizes.Add(new PageSize("Letter Paper (8.5x11 in)",
                "A page sized for printing on a 8.5x11 inch paper",
                11.0d, 8.5d, true, UnitType.Inches));
            sizes.Add(new PageSize("Ledger Paper (11/17 in)",
                "A page sized for printing on a 11/17 inch paper",
                17.0d, 11.0d, true, UnitType.Inches));
            sizes.Add(new PageSize("Legal Paper (8.5/14 in)",
                "A page sized for printing on a 8.5/14 inch paper",
                14.0d, 8.5d, true, UnitType.Inches));
            sizes.Add(new PageSize("A3 Paper (297x420 mm)",
                "A page sized for printing on a 297x420 mm paper",
                420.0d, 297.0d, true, UnitType.Millimeters));
            sizes.Add(new PageSize("A4 Paper (210x297 mm)",
                "A page sized for printing on a 210x297 mm paper",
                297.0d, 210.0d, true, UnitType.Millimeters));
            sizes.Add(new PageSize("B4 (ISO) Paper (250x353 mm)",
                "A page sized for printing on a 250x353 mm paper",
                353.0d, 250.0d, true, UnitType.Millimeters));

            return sizes;
        }

        public static ReadOnlyCollection<PageSize> DefaultPageSizes
        {
            get
            {
                if (_defaultPageSizes == null)
                    _defaultPageSizes = GetDefaultPageSizes();

                // The wrapper stops callers from adding or removing entries, but the PageSize
                // objects are shared, so calling Set on one of them changes it for every later
                // caller.
                return _defaultPageSizes.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the first default in list order whose pixel size matches either way round,
        /// setting orientationFlipped when width and height had to be swapped. For example, 816 by
        /// 1056 matches Letter with the flag true. Returns null when nothing matches.
        /// </summary>
        public static PageSize FindDefault(int widthPixels, int heightPixels, out bool orientationFlipped)
        {
            orientationFlipped = false;
            foreach (PageSize pageSize in DefaultPageSizes)
            {
                SizeF size = pageSize.GetSize(UnitType.Pixels);                
                // Either truncation or rounding counts as a match, because conversions give
                // fractions; A4's 297 mm is about 1122.5 pixels, so both 1122 and 1123 match.
                if (((int)size.Width == widthPixels) || Math.Round(size.Width) == widthPixels)
                {
                    // A matching width with the wrong height skips this entry without trying the
                    // swapped comparison.
                    if (((int)size.Height != heightPixels) && Math.Round(size.Height) != heightPixels)
                        continue;
                    return pageSize;
                }
                else if (((int)size.Height == widthPixels) || Math.Round(size.Height) == widthPixels)
                {
                    if (((int)size.Width == heightPixels) || Math.Round(size.Width) == heightPixels)
                    {
                        orientationFlipped = true;
                        return pageSize;
                    }
                }
            }

            return null;
        }

        public string Name
        {
            get { return _friendlyName; }
        }

        public string Description
        {
            get { return _description; }
        }

        public UnitType UnitType
        {
            get { return _unit; }
        }

        public bool HasMargin
        {
            get { return _hasMargin; }
        }

        public double Width
        {
            get { return _fullWidth.Value; }
        }

        public double Height
        {
            get { return _fullHeight.Value; }
        }

        public PageSize(string name, string description, double width, double height, bool hasMargin, UnitType unit)
        {
            Set(name, description, width, height, hasMargin, unit);
        }

        public void Set(double width, double height, UnitType unit)
        {
            _fullWidth = new Unit(width, unit);
            _fullHeight = new Unit(height, unit);
            _unit = unit;
        }

        public void Set(string name, string description, double width, double height, bool hasMargin, UnitType unit)
        {
            _friendlyName = name;
            _description = description;
            _hasMargin = hasMargin;
            Set(width, height, unit);
        }

        /// <summary>
        /// Converts each side through Unit.To and narrows it to float, so any precision beyond
        /// float is lost.
        /// </summary>
        public SizeF GetSize(UnitType destUnit)
        {
            return new SizeF(
                (float)_fullWidth.To(destUnit).Value,
                (float)_fullHeight.To(destUnit).Value);
        }

        public PageSize FlipOrientation()
        {
            return new PageSize(_friendlyName, _description, _fullHeight.Value, _fullWidth.Value, _hasMargin, _unit);
        }

        public override string ToString()
        {
            return _friendlyName;
        }
    }
}
