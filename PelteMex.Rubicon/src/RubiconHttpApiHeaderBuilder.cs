/*
 * Adds Rubicon-specific behaviour to the shared HTTP header builder once the base builder has had
 * its turn. Requests under the configured instance URI also receive service headers, which gain
 * session and institution headers from the student login. Endpoints are resolved against the
 * instance URI when one is set, otherwise against the base URI. Rubicon logic runs only when the
 * settings object is a RubiconNetworkSettingsStore.
 */
using System;
using System.Net.Http.Headers;
using PelteMex.Rubicon.Infrastructure;
using ZalreRia.HttpApiClient;

public class RubiconHttpApiHeaderBuilder : HttpApiHeaderBuilder
{
    private const string SessionToken = "sessionToken";
    private const string InstitutionKey = "institutionKey";

    /// <summary>
    /// Determines if the service call needs the service headers.
    /// </summary>
    protected override bool UseServiceHeaders(Uri requestUri, HttpApiClientSettings httpApiClientSettings)
    {
        if (base.UseServiceHeaders(requestUri, httpApiClientSettings))
        {
            return true;
        }

        var settings = httpApiClientSettings as RubiconNetworkSettingsStore;
        // Check for RubiconNetworkSettingsStore, return false if the settings are not of that type
        if (settings is null)
        {
            return false;
        }

        if (settings?.InstanceUri is not null && settings.InstanceUri.IsBaseOf(requestUri))
        {
            return true;
        }

        return false;
    }

    protected override void BuildServiceCallHeaders(HttpRequestHeaders headers, HttpApiClientSettings httpApiClientSettings)
    {
        if (httpApiClientSettings is null)
        {
            return;
        }

        base.BuildServiceCallHeaders(headers, httpApiClientSettings);

        var settings = httpApiClientSettings as RubiconNetworkSettingsStore;
        if (settings is null)
        {
            return;
        }

        if (settings.StudentLogin?.SessionId != null)
        {
            if (settings.StudentLogin?.InstitutionId != null)
            {
                // The two headers are added together only when neither exists, which avoids
                // duplicates on repeated builds; if just one is present, nothing is added.
                if (!headers.Contains(SessionToken) && !headers.Contains(InstitutionKey))
                {
                    headers.Add(SessionToken, settings.StudentLogin.SessionId);
                    headers.Add(InstitutionKey, settings.StudentLogin.InstitutionId);
                }
            }
        }
    }
    protected override Uri BuildServiceCallUri(Uri endpointUri, HttpApiClientSettings httpApiClientSettings)
    {
        var settings = httpApiClientSettings as RubiconNetworkSettingsStore;

        if (settings is null)
        {
            return base.BuildServiceCallUri(endpointUri, httpApiClientSettings);
        }

        // A relative endpoint is appended to the chosen root, while an absolute endpoint replaces
        // it under Uri combination rules.
        return settings?.InstanceUri is null ? new Uri(settings.BaseUri, endpointUri) : new Uri(settings.InstanceUri, endpointUri);
    }
}
