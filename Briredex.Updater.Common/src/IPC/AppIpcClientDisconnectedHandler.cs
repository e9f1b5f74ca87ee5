/*
 * Callback type carrying the string id of a disconnected client.
 */
namespace Briredex.Updater.Common.IPC
{
  public delegate void AppIpcClientDisconnectedHandler(string clientId);
}
