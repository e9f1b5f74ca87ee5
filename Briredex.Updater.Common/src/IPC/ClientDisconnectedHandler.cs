/*
 * Parameterless callback type for a client disconnection notice.
 */
namespace Briredex.Updater.Common.IPC
{
  public delegate void ClientDisconnectedHandler();
}
