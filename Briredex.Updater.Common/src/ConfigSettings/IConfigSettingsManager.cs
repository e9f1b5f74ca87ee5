/*
 * Read-only flags view that ConfigSettingsManager implements.
 */
namespace Briredex.Updater.Common.ConfigSettings
{
  public interface IConfigSettingsManager
  {
    bool Auto_Check { get; }
    bool Auto_Download { get; }
    bool AlterDBSettings { get; }
  }
}
