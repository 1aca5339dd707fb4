// Stands in for System.Security.Cryptography.RIPEMD160Managed (.NET Framework only), handing on to BouncyCastle's RipeMD160Digest.
using Org.BouncyCastle.Crypto.Digests;

namespace System.Security.Cryptography
{
    /// <summary>
    /// Derives from HashAlgorithm; .NET Framework's class derives from the abstract RIPEMD160.
    /// </summary>
    public class RIPEMD160Managed : HashAlgorithm
    {
        readonly RipeMD160Digest digest = new RipeMD160Digest();

        public RIPEMD160Managed() { HashSizeValue = 160; }

        public override void Initialize() => digest.Reset();

        protected override void HashCore(byte[] array, int ibStart, int cbSize) => digest.BlockUpdate(array, ibStart, cbSize);

        protected override byte[] HashFinal()
        {
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return hash;
        }
    }
}
