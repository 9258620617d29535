/*
 * Stand-in for NSec.Cryptography (which has no net48 build): only the members the licence check
 * calls. Ed25519 verification is real, done by BouncyCastle's RFC 8032 implementation.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace NSec.Cryptography
{
    public enum KeyBlobFormat
    {
        None,
        RawPublicKey
    }

    public abstract class Algorithm
    {
    }

    public abstract class SignatureAlgorithm : Algorithm
    {
        public static Ed25519 Ed25519 { get; } = new Ed25519();

        /// <summary>False for a signature that does not verify, including one of the wrong length.</summary>
        public abstract bool Verify(PublicKey publicKey, byte[] data, byte[] signature);
    }

    public sealed class Ed25519 : SignatureAlgorithm
    {
        public const int PublicKeySize = 32;
        public const int SignatureSize = 64;

        internal Ed25519()
        {
        }

        public override bool Verify(PublicKey publicKey, byte[] data, byte[] signature)
        {
            if (publicKey == null) throw new ArgumentNullException(nameof(publicKey));
            if (publicKey.Algorithm != this) throw new ArgumentException("The key is not an Ed25519 key.", nameof(publicKey));
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (signature == null || signature.Length != SignatureSize) return false;

            var verifier = new Ed25519Signer();
            verifier.Init(false, publicKey.Parameters);
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }
    }

    public sealed class PublicKey
    {
        private PublicKey(Algorithm algorithm, Ed25519PublicKeyParameters parameters)
        {
            Algorithm = algorithm;
            Parameters = parameters;
        }

        public Algorithm Algorithm { get; }

        internal Ed25519PublicKeyParameters Parameters { get; }

        /// <summary>Throws FormatException for a blob that is not a valid raw Ed25519 public key.</summary>
        public static PublicKey Import(Algorithm algorithm, byte[] blob, KeyBlobFormat format)
        {
            // Any algorithm other than Ed25519 throws in this stub, whereas NSec also imports keys
            // of its other algorithms, such as X25519.
            if (algorithm is not Ed25519) throw new NotSupportedException("Only Ed25519 keys are supported.");
            // Only the raw format is accepted here; NSec also imports its PKIX and NSec public key
            // blob formats.
            if (format != KeyBlobFormat.RawPublicKey) throw new NotSupportedException("Only raw public keys are supported.");
            if (blob == null || blob.Length != Ed25519.PublicKeySize) throw new FormatException("The key blob is not a raw Ed25519 public key.");
            try
            {
                return new PublicKey(algorithm, new Ed25519PublicKeyParameters(blob, 0));
            }
            catch (ArgumentException ex)
            {
                throw new FormatException("The key blob is not a valid Ed25519 public key.", ex);
            }
        }
    }
}
