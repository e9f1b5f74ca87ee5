namespace Briredex.Updater.Common.IPC
{
    /// <summary>
    /// Ties a connected pipe client to the installation it registered and the user it runs as.
    /// </summary>
    public class RegistrationClientPair
    {
        public string ClientId { get; set; }

        public string RegistrationId { get; set; }

        public string UserIdentifier { get; set; }
    }
}
