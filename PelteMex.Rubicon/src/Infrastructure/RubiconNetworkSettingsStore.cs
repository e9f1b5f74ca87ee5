/*
 * Extends the HTTP client settings with an optional instance URI, which overrides the base URI
 * when set, and a student login that can be set only through SetStudentLogin.
 */
using System;
using PelteMex.Rubicon.Rubicon;
using ZalreRia.HttpApiClient;

namespace PelteMex.Rubicon.Infrastructure
{
    public class RubiconNetworkSettingsStore : HttpApiClientSettings
    {
        public Uri InstanceUri { get; set; }

        public Uri GetBaseAddress()
        {
            return InstanceUri ?? BaseUri;
        }

        public void SetStudentLogin(StudentLogin studentLogin)
        {
            StudentLogin = studentLogin;
        }

        public StudentLogin StudentLogin { get; private set; }
    }
}
