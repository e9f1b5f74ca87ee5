/*
 * System settings dialog initialized with a dashboard.
 */
namespace PelteMex.Interfaces;

public interface ISystemSettingsDialog : IAtomSystemDialog
{
    void Initialize( IDashboard dashboard );
}
