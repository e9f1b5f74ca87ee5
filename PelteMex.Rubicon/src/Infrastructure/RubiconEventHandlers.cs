/*
 * Declares a parameterless void callback signature for network-settings invalidation.
 */
namespace PelteMex.Rubicon.Infrastructure
{
    public delegate void NetworkSettingsInvalidated();
}
