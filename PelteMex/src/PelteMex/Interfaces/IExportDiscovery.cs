/*
 * Collects what an export refers to: symbols, slots, remotes, scripts, marked-up text and named
 * user settings.
 */
namespace PelteMex.Interfaces;


public interface IExportDiscovery
{
    void AddSymbol(string symbolIdentifier);
    void AddSlot(string slotName);
    void AddRemote(string remoteName);
    void AddScript(string script);
    void AddMarkupTextString(string markedUpText);
    void AddUserSetting(string name, object setting);
}
