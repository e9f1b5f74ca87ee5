/*
 * Holds one process-wide integration service set through Register; each later call replaces it.
 */
namespace PelteMex.AtlasCore.NetStandard.Platform
{
    public class BRITEZAPlatformIntegration
    {
        public static ITDXPlatformIntegrationService Service { get; private set; }
    
        public static void Register(ITDXPlatformIntegrationService service)
        {
            Service = service;
        }
    }
}
