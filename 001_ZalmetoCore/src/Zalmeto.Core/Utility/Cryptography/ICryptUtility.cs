/*
 * SHA-1 digest contract: the raw 20-byte digest, or a string form of it.
 */
namespace Zalmeto.Core.Utility.Cryptography
{
    public interface ICryptUtility
    {
        byte[] ComputeSha1(byte[] contents);
        string ComputeSha1String(byte[] contents);
    }
}
