/*
 * Routes strings through the runtime intern pool only while a static switch is on, otherwise
 * returning them unchanged.
 */
using System;

namespace Brevity
{
    internal static class BrevityStringInterning
    {
        public static bool UseInterning { get; set; }

        public static String Intern(String value)
        {
            if (!UseInterning)
                return value;
            // Null is returned as is, since String.Intern throws on a null argument.
            if (value == null)
                return null;
            return String.Intern(value);
        }
    }
}
