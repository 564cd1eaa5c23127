/*
 * Encrypts and decrypts strings, each direction taking and returning a string.
 */
namespace Garvovex.JaldaRex.Common.Utils
{
    public interface IStringCipher
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }
}
