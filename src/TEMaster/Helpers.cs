using System;
using System.Text;

using System.Security.Cryptography;
using System.IO;

namespace TEMaster
{
    public sealed class Helpers 
    {
        private const string SERVER_LIC_NAME = "PLACEHOLDER_KEY_24_BYTES";
        private const string SERVER_INI_VECTOR = "PLACEHOLDER_IV_VALUE_24B";

        public static string GetEncryptedTDES(string text)
        {
            if ((text == null) || (text.Length == 0))
            {
                return "";
            }

            // SymmetricKey algorithm & initial vector
            TripleDESCryptoServiceProvider tDes = new TripleDESCryptoServiceProvider(); 
            
            ICryptoTransform encryptor = tDes.CreateEncryptor(Encoding.UTF8.GetBytes(SERVER_LIC_NAME), Encoding.UTF8.GetBytes(SERVER_INI_VECTOR));
           
            // get bytes of text to encrypt
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(text);
            //MemoryStream to hold the encrypted data
            MemoryStream memoryStream = new MemoryStream();
            //CryptoStream
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            // encrypt data and convert data to byte[]
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.FlushFinalBlock();
            plainTextBytes = memoryStream.ToArray();
            //close streams
            cryptoStream.Close();
            memoryStream.Close();

            //convert encrypted data to a base64 character string
            string cipherText = Convert.ToBase64String(plainTextBytes, Base64FormattingOptions.None);

            // Return encrypted string.
            return cipherText;
        }

        public static string GetDecryptedTDES(string crypt)
        {            
            if ((crypt == null) || (crypt.Length == 0))
            {
                return "";
            }

            // SymmetricKey algorithm & initial vector
            TripleDESCryptoServiceProvider tDes = new TripleDESCryptoServiceProvider();
            ICryptoTransform decryptor = tDes.CreateDecryptor(Encoding.UTF8.GetBytes(SERVER_LIC_NAME), Encoding.UTF8.GetBytes(SERVER_INI_VECTOR));
                       
            //create byte[] out of cipher-string
            byte[] cipherTextBytes = Convert.FromBase64String(crypt);
            //MemoryStream and CryptoStream
            CryptoStream cryptoStream = new CryptoStream(new MemoryStream(cipherTextBytes), decryptor, CryptoStreamMode.Read);
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            //close stream
            cryptoStream.Close();

            // Convert the decrypted bytes into a string
            string plainText = Encoding.UTF8.GetString(plainTextBytes);
            // trim trailing zero characters
            char[] trim = new char[1];
            
            return plainText.TrimEnd(trim);
        }
    }
}
