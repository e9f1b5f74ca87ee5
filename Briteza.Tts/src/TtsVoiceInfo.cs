/*
 * Describes one voice: owning engine, name, language, age, gender, quality and version, plus an
 * opaque Key and Tag. ToString writes six fields joined by "@@", and the string constructor reads
 * them back through Deserialize. DeserializeOriginal reads an eight-field form that also carries
 * Key and Quality. IsEquivalent compares the six serialized fields and is used for exact voice
 * matching; Equals additionally requires an equal Key.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Tts
{
    public class TtsVoiceInfo
    {
        public string EngineUid { get; set; }
        public string DisplayName { get; set; }
        public string Key { get; set; }
        public string Language { get; set; }
        public VoiceAge Age { get; set; }
        public VoiceGender Gender { get; set; }
        public VoiceQuality Quality { get; set; }
        public string Version { get; set; }
        public object Tag { get; set; }

        public TtsVoiceInfo()
        {
        }

        /// <summary>
        /// The field count picks the layout: 8 means the older layout with Key and Quality, 6 means
        /// the current one. Any other count leaves every property at its default. Enum.Parse throws
        /// if an age, gender or quality field is neither a valid name nor a number.
        /// </summary>
        public TtsVoiceInfo( string data )
        {
            var splits = data.Split( new string[] { Seperator }, StringSplitOptions.None );
            var numSplits = splits.Length;
            if (numSplits == OriginalNumSerializedFields)
            {
                DeserializeOriginal( splits );
            }
            else if (numSplits == NumSerializedFields)
            {
                Deserialize( splits );
            }
        }

        /// <summary>
        /// Copies every property, including Key, Quality and Tag. Tag is copied by reference.
        /// </summary>
        public TtsVoiceInfo ( TtsVoiceInfo other )
        {
            EngineUid = other.EngineUid;
            DisplayName = other.DisplayName;
            Key = other.Key;
            Language = other.Language;
            Age = other.Age;
            Gender = other.Gender;
            Quality = other.Quality;
            Version = other.Version;
            Tag = other.Tag;
        }

        static string AcapelaUidCopy = "2B5DF768-0BE9-4A08-8928-9AC4DF710C08";
        static readonly string Seperator = "@@";
        /// <summary>
        /// These counts must match the number of fields each deserializer reads.
        /// </summary>
        static readonly int OriginalNumSerializedFields = 8;
        static readonly int NumSerializedFields = 6;

        public override string ToString()
        {
            // Example: uid "E", name "Anna", language "en-US" and version "2" give
            // "E@@Anna@@en-US@@<Age>@@<Gender>@@2", with each enum written as its name. Key,
            // Quality and Tag are not written, so a round trip loses them.
            return string.Format( "{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}",
                EngineUid, Seperator,
                DisplayName, Seperator,
                Language, Seperator,
                Age, Seperator,
                Gender, Seperator,
                Version );
        }

        /// <summary>
        /// EngineUid, Language and Version compare ordinally, and DisplayName ignores case. Key,
        /// Quality and Tag are not compared.
        /// </summary>
        public bool IsEquivalent( TtsVoiceInfo other )
        {
            if (other == null)
            {
                return false;
            }

            if (!string.Equals( EngineUid, other.EngineUid, StringComparison.Ordinal ))
            {
                return false;
            }
            if (!string.Equals( DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase ))
            {
                return false;
            }
            if (!string.Equals( Language, other.Language, StringComparison.Ordinal ))
            {
                return false;
            }
            if (Age != other.Age)
            {
                return false;
            }
            if (Gender != other.Gender)
            {
                return false;
            }
            if (!string.Equals( Version, other.Version, StringComparison.Ordinal ))
            {
                return false;
            }

            return true;
        }

        public override bool Equals( object obj )
        {
            var other = obj as TtsVoiceInfo;
            if (other == null)
            {
                return false;
            }

            // Stricter than IsEquivalent: Key must also match, ordinally.
            return IsEquivalent( other ) && string.Equals( Key, other.Key, StringComparison.Ordinal );
        }

        public override int GetHashCode()
        {
            // The hash comes from the six-field ToString string, so it ignores Key, Quality and
            // Tag.
            return ToString().GetHashCode();
        }

        private void DeserializeOriginal( string[] splits )
        {
            int i = 0;
            EngineUid = splits[ i++ ];
            DisplayName = splits[ i++ ];
            Key = splits[ i++ ];
            Language = splits[ i++ ];
            Age = (VoiceAge)System.Enum.Parse( typeof( VoiceAge ), splits[ i++ ] );
            Gender = (VoiceGender)System.Enum.Parse( typeof( VoiceGender ), splits[ i++ ] );
            Quality = (VoiceQuality)System.Enum.Parse( typeof( VoiceQuality ), splits[ i++ ] );
            Version = splits[ i++ ];

            // The version is replaced by "1.8" only when the engine uid equals the stored uid
            // constant and the version is exactly "8.501". The six-field layout has no such
            // rewrite.
            if (string.Equals( EngineUid, AcapelaUidCopy ) && string.Equals( Version, "8.501" ))
            {
                // fix old resource info with wrong version
                Version = "1.8";
            }
        }

        private void Deserialize( string[] splits )
        {
            int i = 0;
            EngineUid = splits[ i++ ];
            DisplayName = splits[ i++ ];
            Language = splits[ i++ ];
            Age = (VoiceAge)System.Enum.Parse( typeof( VoiceAge ), splits[ i++ ] );
            Gender = (VoiceGender)System.Enum.Parse( typeof( VoiceGender ), splits[ i++ ] );
            Version = splits[ i++ ];
        }
    }

    public class TtsVoiceInfoEquivalentComparator : IEqualityComparer<TtsVoiceInfo>
    {
        public bool Equals( TtsVoiceInfo x, TtsVoiceInfo y )
        {
            // Equality through IsEquivalent, so Key is ignored. x must be non-null.
            return x.IsEquivalent( y );
        }

        public int GetHashCode( TtsVoiceInfo obj )
        {
            return obj.GetHashCode();
        }
    }
}
