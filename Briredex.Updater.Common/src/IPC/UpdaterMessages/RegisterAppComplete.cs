/*
 * Empty acknowledgement message; its class name alone identifies it to the receiver.
 */
namespace Briredex.Updater.Common.IPC.UpdaterMessages
{    
    public class RegisterAppComplete: IMessage
    {
    }
}
