/*
 * Asks whether an action, by name and optional data, is supported.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public interface ISupportedActionService
    {
        bool IsActionSupported(string actionName, object data = null);
    }
}
