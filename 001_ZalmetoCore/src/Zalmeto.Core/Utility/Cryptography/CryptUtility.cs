/*
 * Computes SHA-1 digests of byte arrays, either as raw bytes or as hex text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Zalmeto.Core.Utility.Cryptography
{
    public class CryptUtility : ICryptUtility
    {
        public byte[] ComputeSha1(byte[] contents)
        {
            // Each call creates and disposes its own hasher, so calls share no hasher state.
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(contents);
            }
        }

        // Lowercase hex, as the server keeps a photo's hashOriginal.
        public string ComputeSha1String(byte[] contents)
        {
            // SHA-1 gives 20 bytes of two hex digits each, 40 characters; "x2" keeps leading
            // zeros, so byte 10 becomes "0a".
            var sb = new StringBuilder(40);
            foreach (var b in ComputeSha1(contents))
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
