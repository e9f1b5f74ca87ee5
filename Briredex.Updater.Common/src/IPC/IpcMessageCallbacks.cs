/*
 * Generic callback type receiving one message payload of type T.
 */
namespace Briredex.Updater.Common.IPC
{
  public delegate void IpcMessageCallback<T>(T messageData);
}
