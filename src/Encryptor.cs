/*
 * Encrypt and Decrypt form a pair: Encrypt puts the IV it generates in front, and Decrypt splits
 * it off again, so one's output is the other's input only with the same key string. Each Encrypt
 * call makes a new random IV, so the same data encrypts differently every time.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 저장 파일 암호화 (AES-256-CBC).
/// 키 문자열의 SHA-256 해시를 키로 쓰므로 키 길이는 상관없다. 결과는 IV(16바이트) + 암호문이다.
/// 잘못된 데이터를 복호화하면 CryptographicException이 난다.
/// </summary>
public class Encryptor
{
    const int IV_SIZE = 16;

    static byte[] MakeKey(string key)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        }
    }

    public static byte[] Encrypt(byte[] data, string key)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = MakeKey(key);
            aes.GenerateIV();
            using (MemoryStream stream = new MemoryStream())
            {
                // The IV goes first, unencrypted, so that Decrypt can read it back.
                stream.Write(aes.IV, 0, IV_SIZE);
                using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    crypto.Write(data, 0, data.Length);
                }
                // This is read only after the CryptoStream is disposed, which writes the final
                // padded block.
                return stream.ToArray();
            }
        }
    }

    public static byte[] Decrypt(byte[] data, string key)
    {
        if (null == data || IV_SIZE > data.Length)
        {
            throw new CryptographicException("Encrypted data is too short.");
        }

        using (Aes aes = Aes.Create())
        {
            aes.Key = MakeKey(key);
            byte[] iv = new byte[IV_SIZE];
            Array.Copy(data, iv, IV_SIZE);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, IV_SIZE, data.Length - IV_SIZE);
            }
        }
    }
}
