namespace Engine.Navigator.IxroRa
{
    /// <summary>
    /// Encrypts and decrypts the passwords kept in IxroRa connection strings; Decrypt reverses Encrypt.
    /// </summary>
    public interface IIxroRaStringCipher
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }
}
