using System;
using System.Text.RegularExpressions;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.Core
{
    /// <summary>
    /// Checks, filters and repairs names typed by the user, with a separate character rule for each
    /// kind of name.
    /// </summary>
    public static class NameValidator
    {
        public enum Type
        {
            Object,
            Identifier = Object,
            ComponentName = Object,
            FuncOrVar,
            TagList,
            CommaList = TagList,
            File,
            RecordName = File,
            Path,
            CategoryPath,
            TagCore
        };

        /// <summary>
        /// Matches everything before the last underscore or space that is followed by digits. "Blue
        /// 14" gives "Blue".
        /// </summary>
        private static Regex _baseNumericName = new Regex(
            @".+(?=[_ ]\d+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Needs at least one letter or underscore, so names made only of digits are rejected.
        /// </summary>
        private static Regex _funcOrVarNamingRegEx = new Regex(
            @"^\w*[_a-zA-Z]+\w*$",
            RegexOptions.Compiled);

        private static Regex _eventNamingRegEx = new Regex(
            @"^[^\\\""/~@]*$",
            RegexOptions.Compiled);

        private static Regex _allSpacesRegEx = new Regex(
            @"^\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Comma-separated words, with empty entries and extra spaces allowed.
        /// </summary>
        private static Regex _tagListNamingRegEx = new Regex(
            @"^[,\s]*(\w*)\s*(,[\s]*\w*\s*)*$",
            RegexOptions.Compiled);

        private static Regex _fileNamingRegEx = new Regex(
            @"^\s*([^/:*?<>""|\\]+)\s*[.]*\s*([^/:*?<>\""|\\]*)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Must start with a drive letter and colon, or with a backslash, followed by
        /// backslash-separated segments.
        /// </summary>
        private static Regex _pathNamingRegEx = new Regex(
            @"^(([\w]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static Regex _categoryPathNamingRegEx = new Regex(
            @"^[\s\w\\]*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static Regex _tagCoreNamingRegEx = new Regex(
            @"^[^\\:]*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Check to see whether the name has valid format for its type.
        /// </summary>
        public static bool NameIsValid(Type type, string name)
        {
            if (name == null || name.Length <= 0)
                return false;

            // Every type except FuncOrVar also rejects names made only of whitespace. The
            // FuncOrVar pattern already excludes spaces.
            if (Type.Object == type)
                return _eventNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);
            if (Type.TagList == type)
                return _tagListNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);
            if (Type.File == type)
                return _fileNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);
            if (Type.Path == type)
                return _pathNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);
            if (Type.CategoryPath == type)
                return _categoryPathNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);
            if (Type.TagCore == type)
                return _tagCoreNamingRegEx.IsMatch(name) && !_allSpacesRegEx.IsMatch(name);

            // FuncOrVar and any unlisted type fall through to the identifier rule.
            return _funcOrVarNamingRegEx.IsMatch(name);
        }

        /// <summary>
        /// Check to see whether the name was valid, and optionally localizes a name and error message
        /// using the expanded format objName.name, instead of a basic objName.
        /// </summary>
        /// <param name="type">The type of name</param>
        /// <param name="name">the name to check, this may not be localize friendly</param>
        /// <param name="objName">The name to localize</param>
        /// <param name="errString">The error message that gives a name is invalid</param>
        /// <returns>true if the name is valid</returns>
        public static bool NameIsValid(Type type, string name, string objName, out TranslatableString errString)
        {
            return NameIsValid(type, name, false, objName, out errString);
        }

        /// <summary>
        /// Check to see whether the name was valid, and optionally localizes a name and error message
        /// using the expanded format objName.name, instead of a basic objName.
        /// </summary>
        /// <param name="type">The type of name</param>
        /// <param name="name">the name to check, this may not be localize friendly</param>
        /// <param name="allowBlank">Whether a blank name counts as valid</param>
        /// <param name="objName">The name to localize</param>
        /// <param name="errString">The error message that gives a name is invalid</param>
        /// <returns>true if the name is valid</returns>
        public static bool NameIsValid(Type type, string name, bool allowBlank, string objName, out TranslatableString errString)
        {
            bool bValid = false;
            // A null or empty name is handled before the format checks, so allowBlank decides the
            // result alone.
            if (name == null || name.Length <= 0)
            {
                if (allowBlank)
                {
                    bValid = true;
                    errString = null;
                }
                else
                {
                    // The English fallback text picks "A" or "An" from objName; translations may
                    // use their own rule.
                    string strPrefix = StartsWithVowel(objName) ? "An " : "A ";
                    errString = new TranslatableString("editor.nameError.blank", ObjectNameParam(objName), strPrefix + objName + " name cannot be blank.");
                }
            }
            else
            {
                bValid = NameIsValid(type, name);
                if (!bValid)
                    errString = BadNameError(type, objName);
                else
                    errString = null;
            }
            return bValid;
        }

        /// <summary>
        /// Creates a localized string of the format {"objName", {"editor.objectName.objName"}}.
        /// Example: {"Tag Name", {"editor.tag"}}.  This allows the error message to be localized.
        /// </summary>
        /// <param name="objName">The name of the object that we are trying to localize (tag, category)</param>
        /// <returns>A string that localizes tag names and category names</returns>
        private static object ObjectNameParam(string objName)
        {
            // Wraps objName in an anonymous object whose objName property is localized under
            // "editor.objectName." plus objName, so message templates can refer to it by that
            // name.
            return new
                        {
                            objName = new TranslatableString("editor.objectName." + objName, objName)
                        };
        }

        /// <summary>
        /// helper to determine if a string start with a vowel.  This allows us to determine
        /// if "A" or "An" in front of a word.  In English, "An apple", "An eye", "A joke".
        /// Other languages may have different rules.
        /// </summary>
        /// <param name="objName">the word to determine if it starts with a vowel</param>
        /// <returns></returns>
        private static bool StartsWithVowel(string objName)
        {
            if (string.IsNullOrEmpty(objName))
                return false;
            char first = objName[0];
            first = char.ToLower(first);

            switch (first)
            {
                case 'a':
                case 'e':
                case 'i':
                case 'o':
                case 'u':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Validates particular characters to see if the keypress will give a word error,
        /// so that we avoid pressing the key in the first place.
        /// </summary>
        public static bool KeyPressValid(Type type, char c)
        {
            // Backspace is always allowed so that editing keys are never blocked.
            if (c == 8) // backspace
                return true;

            if (Type.Object == type)
            {
                if (c == '\\' || c == '/' || c == '~' || c == '"' || c == '@')
                    return false;
                return true;
            }
            else if (Type.TagList == type)
            {
                // Only ASCII letters and digits pass here, while the regex \w used by NameIsValid
                // also accepts other Unicode letters.
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == ',' || c == ' '))
                    return false;
                return true;
            }
            else if (Type.CategoryPath == type)
            {
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == '\\' || c == ' '))
                    return false;
                return true;
            }
            else if (Type.File == type)
            {
                if (c == '\\' || c == '/' || c == '\"' || c == ':' || c == '*' || c == '?' || c == '<' || c == '>' || c == '|')
                    return false;
                return true;
            }
            else if (Type.Path == type)
            {
                if (c == '*' || c == '?' || c == '<' || c == '>' || c == '|')
                    return false;
                return true;
            }
            else if (Type.TagCore == type)
            {
                if (c == '\\' || c == ':')
                    return false;
                return true;
            }
            else
            {
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Try to fix up the name to make it a valid name.
        /// </summary>
        public static string FixupName(Type type, string name)
        {
            // An empty name becomes "unknown" and is not checked against the rules.
            if (name == null || name.Length <= 0)
                return "unknown";

            if (NameIsValid(type, name))
                return name;

            // Each character that the keypress filter rejects becomes an underscore, so the length
            // never changes. The result is not checked again and may still fail NameIsValid, for
            // example when it is all digits or all spaces.
            char[] letters = new char[name.Length];

            char c;
            for (int i = 0, iMax = name.Length; i < iMax; ++i)
            {
                c = name[i];
                if (!KeyPressValid(type, c))
                    c = '_';
                letters[i] = c;
            }

            return new string(letters);
        }

        /// <summary>
        /// Builds the localizable error message for an invalid name.
        /// </summary>
        /// <param name="type">The type of name we are trying to validate</param>
        /// <param name="objName">The type of object we are trying to validate (tag or category)</param>
        /// <returns>A string that tells the user if a name is valid</returns>
        public static TranslatableString BadNameError(Type type, string objName)
        {
            switch (type)
            {
                case Type.Object:
                    return new TranslatableString("editor.nameError.object", ObjectNameParam(objName),
                                                  "A " + objName + " name cannot contain backslash ( \\ ), forward slash ( / ), tilde ( ~ ),  at ( @ ), or double quotes ( \" ) or contain only spaces.");
                case Type.TagList:
                    return new TranslatableString("editor.nameError.taglist", ObjectNameParam(objName),
                                                  "A " + objName + " name can only contain letters, numbers, commas, or underscores.  It must also contain at least one letter or underscore.");
                case Type.File:
                    return new TranslatableString("editor.nameError.file", ObjectNameParam(objName),
                                                  "A " + objName + " name cannot contain backslashes ( \\ ), forward slashes ( / ), colons ( : ), stars ( * ), questions ( ? ), arrows ( <, > ), bars ( | ),  or double quotes ( \" ) and cannot contain only spaces.");
                case Type.Path:
                    return new TranslatableString("editor.nameError.path", ObjectNameParam(objName),
                                                  "A " + objName + " name cannot contain stars ( * ), questions ( ? ), arrows ( <, > ), bars ( | ),  or double quotes ( \" ) and cannot contain only spaces.");
                case Type.CategoryPath:
                    return new TranslatableString("editor.nameError.categoryPath", ObjectNameParam(objName),
                                                  "A " + objName + " name can only contain letters, numbers, backslashes, or underscores.  It must also contain at least one letter or underscore.");
                case Type.TagCore:
                    return new TranslatableString("editor.nameError.tagCore", ObjectNameParam(objName),
                                                  "A " + objName + " name can only contain letters, numbers, backslashes, or underscores.  It must also contain at least one letter or underscore.");
                default:
                    return new TranslatableString("editor.nameError.default", ObjectNameParam(objName),
                                                  "A " + objName + " name can only contain letters, numbers, or underscores.  It must also contain at least one letter or underscore.");
            }
        }

        /// <summary>
        /// Returns the base name, without the numbers at the end.  So, if you passed "Blue 14",
        /// it would return "Blue".
        /// </summary>
        public static string BaseName(string name)
        {
            // With no trailing number the name is returned unchanged.
            MatchCollection matches = _baseNumericName.Matches(name);
            if (matches.Count > 0)
                name = matches[0].Value;
            return name;
        }
    }
}
