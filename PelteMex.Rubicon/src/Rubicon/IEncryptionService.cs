/*
 * Maps a plain-text string to an encrypted string.
 */
namespace PelteMex.Rubicon.Rubicon
{
	public interface IEncryptionService
	{
		string Encrypt(string plainText);
	}
}
