/*
 * Carries a translation key with optional named replacements and fallback text, plus an exception
 * type that wraps one. The exception's message is the fallback text, or the key when there is
 * none, taken from ToString at construction. Replacements come either as a ready dictionary or
 * from the public properties of any object, where each value is turned into a TranslatableString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.NetStandard.RubiconInterface
{
    public class TranslatableException : Exception
    {
        public TranslatableString TranslatableError { get; }

        /// <summary>
        /// A null errorMessage throws NullReferenceException here, because ToString is called
        /// before the base constructor runs.
        /// </summary>
        public TranslatableException (TranslatableString errorMessage) : base(errorMessage.ToString())
        {
            TranslatableError = errorMessage;
        }

        public TranslatableException(string key) : this (new TranslatableString (key))
        { }

        public TranslatableException(string key, string defaultValue) : this(new TranslatableString(key, defaultValue))
        { }

        public TranslatableException(string key, Dictionary<string, object> replacments, string defaultValue) : this(new TranslatableString(key, replacments, defaultValue))
        { }

        public TranslatableException(string key, object replacments, string defaultValue) : this(new TranslatableString(key, replacments, defaultValue))
        { }
    }

    public class TranslatableString
    {
        public string Key { get; set; }

        public Dictionary<string, object> Replacements { get; set; }

        public string DefaultValue { get; set; }

        public TranslatableString()
        { }

        /// <summary>
        /// The casts pick the dictionary constructor, so the object constructor, which reflects
        /// over properties, is not used for these null arguments.
        /// </summary>
        public TranslatableString(string key) : this(key, (Dictionary<string, object>)null, (string)null)
        { }
        public TranslatableString(string key, string fallback) : this(key, (Dictionary<string, object>)null, fallback)
        { }
        /// <summary>
        /// With this overload, the key itself becomes the fallback text.
        /// </summary>
        public TranslatableString(string key, Dictionary<string, object> replacements) : this(key, replacements, key)
        { }

        public TranslatableString(string key, Dictionary<string, object> replacements, string defaultValue)
        {
            Key = key;
            Replacements = replacements;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Constructor used to break down a complex object.  For example, used when passing a json object to function to
        /// to resolve translatable string replacements.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="replacements"></param>
        /// <param name="defaultValue"></param>
        public TranslatableString(string key, object replacements, string defaultValue)
        {
            Key = key;
            // Each public property becomes an entry under its name. A value that is already a
            // TranslatableString is kept; any other value becomes one with no key and its ToString
            // result as fallback. For example, new { Count = 3 } gives Count with fallback "3". A
            // null replacements object leaves Replacements null.
            Replacements = replacements?.GetType().GetProperties().ToDictionary(p => p.Name, p =>
            {
                var value = p.GetValue(replacements);
                return (object)(value as TranslatableString ?? new TranslatableString(null, value?.ToString()));
            });
            DefaultValue = defaultValue;
        }

        public override string ToString()
        {
            return DefaultValue ?? Key;
        }

        public static implicit operator TranslatableString(string key)
        {
            return new TranslatableString(key);
        }
    }
}
