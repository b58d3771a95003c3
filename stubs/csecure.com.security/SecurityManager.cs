// Stand-in for the content-security SDK's SecurityManager: a small working replacement that
// encrypts and decrypts strings under the master key and files under each product's key with
// AES (256-bit key = SHA-256 of the key text, CBC, PKCS7, a random 16-byte IV written before the
// cipher text). Strings are returned as Base64. With SecurityType.NONE, or while no master key
// is set, data passes through unchanged.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace csecure.com.security
{
    public class SecurityManager
    {
        private SecurityType _objSecurityType;
        /// <summary>
        /// The master key in its stored form (what EncryptKey returns); null or empty when none is set.
        /// </summary>
        private string _strMasterKey;

        public SecurityManager(SecurityType objSecurityType)
        {
            _objSecurityType = objSecurityType;
        }

        /// <summary>
        /// Turns a key as the key server sends it into its stored form: the Base64 AES key derived from it.
        /// </summary>
        public string EncryptKey(string strKey)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                return strKey;
            }
            return Convert.ToBase64String(DeriveKey(strKey));
        }

        public bool IsKeySameAsMasterKey(string strKey)
        {
            return string.Equals(EncryptKey(strKey) ?? string.Empty, _strMasterKey ?? string.Empty);
        }

        /// <summary>
        /// bEncrypted tells that strKey is already in its stored form (from EncryptKey or the database).
        /// </summary>
        public void SetMasterKey(string strKey, bool bEncrypted)
        {
            _strMasterKey = bEncrypted ? strKey : EncryptKey(strKey);
        }

        public string EncryptString(string strData)
        {
            if (!IsStringSecured() || string.IsNullOrEmpty(strData))
            {
                return strData;
            }
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(strData), Convert.FromBase64String(_strMasterKey)));
        }

        /// <summary>
        /// A value that is not cipher text under the master key (plain text written before a key was set) is returned unchanged.
        /// </summary>
        public string DecryptString(string strData)
        {
            if (!IsStringSecured() || string.IsNullOrEmpty(strData))
            {
                return strData;
            }
            try
            {
                return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(strData), Convert.FromBase64String(_strMasterKey)));
            }
            catch (FormatException)
            {
                return strData;
            }
            catch (CryptographicException)
            {
                return strData;
            }
        }

        public void EncryptFile(string strInputPath, string strOutputPath, string strKey)
        {
            if (_objSecurityType == SecurityType.NONE || string.IsNullOrEmpty(strKey))
            {
                File.Copy(strInputPath, strOutputPath, true);
                return;
            }
            File.WriteAllBytes(strOutputPath, Encrypt(File.ReadAllBytes(strInputPath), DeriveKey(strKey)));
        }

        public void DeccryptFile(string strInputPath, string strOutputPath, string strKey)
        {
            if (_objSecurityType == SecurityType.NONE || string.IsNullOrEmpty(strKey))
            {
                File.Copy(strInputPath, strOutputPath, true);
                return;
            }
            File.WriteAllBytes(strOutputPath, Decrypt(File.ReadAllBytes(strInputPath), DeriveKey(strKey)));
        }

        private bool IsStringSecured()
        {
            return _objSecurityType == SecurityType.AES && !string.IsNullOrEmpty(_strMasterKey);
        }

        private static byte[] DeriveKey(string strKey)
        {
            using (SHA256 objSha = SHA256.Create())
            {
                return objSha.ComputeHash(Encoding.UTF8.GetBytes(strKey));
            }
        }

        private static byte[] Encrypt(byte[] arrData, byte[] arrKey)
        {
            using (Aes objAes = Aes.Create())
            {
                objAes.Key = arrKey;
                objAes.GenerateIV();
                using (ICryptoTransform objEncryptor = objAes.CreateEncryptor())
                {
                    byte[] arrCipher = objEncryptor.TransformFinalBlock(arrData, 0, arrData.Length);
                    byte[] arrResult = new byte[objAes.IV.Length + arrCipher.Length];
                    Buffer.BlockCopy(objAes.IV, 0, arrResult, 0, objAes.IV.Length);
                    Buffer.BlockCopy(arrCipher, 0, arrResult, objAes.IV.Length, arrCipher.Length);
                    return arrResult;
                }
            }
        }

        private static byte[] Decrypt(byte[] arrData, byte[] arrKey)
        {
            using (Aes objAes = Aes.Create())
            {
                objAes.Key = arrKey;
                byte[] arrIV = new byte[16];
                if (arrData.Length < arrIV.Length)
                {
                    throw new CryptographicException("The data is shorter than its IV.");
                }
                Buffer.BlockCopy(arrData, 0, arrIV, 0, arrIV.Length);
                objAes.IV = arrIV;
                using (ICryptoTransform objDecryptor = objAes.CreateDecryptor())
                {
                    return objDecryptor.TransformFinalBlock(arrData, arrIV.Length, arrData.Length - arrIV.Length);
                }
            }
        }
    }
}
