/*
 * Returns the current user's name as reported by Environment.UserName.
 */
using System;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    public static class UserIdentity
    {
        public static string GetName()
        {
            return Environment.UserName;
        }
    }
}
