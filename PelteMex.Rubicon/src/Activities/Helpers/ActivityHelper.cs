/*
 * Reads an activity's content type and performance flag from its property list, and computes file
 * hashes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PelteMex.Atom;
using PelteMex.Core;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    public class ActivityHelper : IActivityHelper
    {
        public InteractionType GetInteractionType(ContentPropertyList properties)
        {
            // Only "Onscreen" yields Interactive; "Print", a missing value or any unknown value
            // all yield Print.
            switch (properties[ContentPropertyList.Type.ContentType])
            {
                case "Print":
                    return InteractionType.Print;
                case "Onscreen":
                    return InteractionType.Interactive;
                default:
                    return InteractionType.Print;
            }
        }

        public bool GetIsPerformanceEnabled(ContentPropertyList properties)
        {
            // This is true only for the exact, case-sensitive string "True"; "true" or an empty
            // value gives false.
            return Convert.ToBoolean(properties[ContentPropertyList.Type.HasPerfEvents] == "True");
        }

        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex characters with no dashes, or null if any
        /// exception occurs while opening or reading the file.
        /// </summary>
        public string GetMd5(string filePath)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        var hash = md5.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
