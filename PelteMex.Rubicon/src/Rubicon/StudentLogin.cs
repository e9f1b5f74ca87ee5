/*
 * Login data. StudentLoginParams holds the user name, the encrypted password field and the
 * institution id. StudentLogin adds the outcome fields: a success flag, an expiration date, a
 * session id and an id.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class StudentLoginParams
    {
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }
        public string InstitutionId { get; set; }
    }

    public class StudentLogin : StudentLoginParams
    {
        public bool LoginSuccessful { get; set; }
        public string ExpirationDate { get; set; }
        public string SessionId { get; set; }
        public string Id { get; set; }
    }
}
