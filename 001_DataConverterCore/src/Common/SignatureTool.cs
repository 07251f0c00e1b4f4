/*
 * Encrypts a string with an RSA public key and returns the ciphertext as Base64. The key text is
 * taken from the argument itself or from the file it names. Any PEM header and footer are removed,
 * and the rest is parsed as a DER SubjectPublicKeyInfo. The content is encoded with the given
 * charset and cut into chunks no larger than the PKCS#1 input block. The encrypted blocks are
 * joined in order before Base64 encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 签名与加密工具
    /// </summary>
    public class SignatureTool
    {
        /// <summary>
        /// RSA公钥加密(PKCS#1填充, 超长内容分段加密)
        /// </summary>
        /// <param name="content">待加密内容</param>
        /// <param name="publicKey">Base64的X.509(SubjectPublicKeyInfo)公钥, keyFromFile为true时是公钥文件路径</param>
        /// <param name="charset">内容编码, 如GB2312</param>
        /// <param name="keyFromFile">公钥是否从文件读取</param>
        /// <returns>Base64密文</returns>
        public static string RSAEncrypt(string content, string publicKey, string charset, bool keyFromFile)
        {
            string keyText = keyFromFile ? File.ReadAllText(publicKey) : publicKey;
            // Only the PEM armor lines are removed. The line breaks left behind do no harm because
            // Convert.FromBase64String skips whitespace.
            keyText = keyText.Replace("-----BEGIN PUBLIC KEY-----", "").Replace("-----END PUBLIC KEY-----", "");
            AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(Convert.FromBase64String(keyText));
            IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(true, key);

            byte[] data = Encoding.GetEncoding(charset).GetBytes(content);
            // With PKCS#1 v1.5 padding the usable input is the modulus length minus the padding
            // overhead. For a 2048-bit key that is 245 bytes, and each block encrypts to 256
            // bytes.
            int blockSize = cipher.GetInputBlockSize();
            List<byte> result = new List<byte>();
            // Example: 600 bytes of content give chunks of 245, 245 and 110 bytes, and 768 bytes
            // of ciphertext. Empty content gives no blocks and an empty Base64 string.
            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                result.AddRange(cipher.ProcessBlock(data, offset, Math.Min(blockSize, data.Length - offset)));
            }
            return Convert.ToBase64String(result.ToArray());
        }
    }
}
