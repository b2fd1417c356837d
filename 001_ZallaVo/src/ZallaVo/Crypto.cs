using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace ZallaVo
{
    static class Crypto
    {
        // http://msdn.microsoft.com/en-us/library/system.security.cryptography.aes.aspx

        // -----------------------------------------------------------------------------------
        public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            byte[] encrypted = null;

            // Check arguments.
            if (plainText == null || plainText.Length <= 0 || Key == null || Key.Length <= 0 || IV == null || IV.Length <= 0)
            {
                throw new Exception("Bad arguments");
            }

            // Create a RijndaelManaged object with the specified key and IV.
            using (RijndaelManaged oCrypto = new RijndaelManaged())
            {
                oCrypto.Key = Key;
                oCrypto.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = oCrypto.CreateEncryptor(oCrypto.Key, oCrypto.IV);

                // Create the streams used for encryption.
                using (System.IO.MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }


            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        // -----------------------------------------------------------------------------------
        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            string plaintext = null;

            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0 || Key == null || Key.Length <= 0 || IV == null || IV.Length <= 0)
            {
                throw new Exception("Bad arguments");
            }

            // Create a RijndaelManaged object with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream 
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
