using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Checks the RSA (PKCS#1 v1.5, SHA-256) signatures of the self-update installer and its parts.
/// </summary>
public static class SigCheckTools
{
    // The maker's update-signing public key (RSA key XML) is not in the first commit; while it is
    // empty every signature is refused and no update is installed.
    private static readonly string UpdateSigningPublicKeyXml = "";

    public static IEnumerator IsFileRsaSigOk(string path, byte[] signature, Action<bool> callback)
    {
        if (!File.Exists(path))
        {
            callback(false);
            yield break;
        }
        byte[] sha256;
        using (FileStream stream = File.OpenRead(path))
        {
            sha256 = SHA256.HashData(stream);
        }
        yield return VerifyRSASig(sha256, signature, callback);
    }

    public static IEnumerator VerifyRSASig(byte[] sha256, byte[] signature, Action<bool> callback)
    {
        bool good = false;
        if (!string.IsNullOrEmpty(UpdateSigningPublicKeyXml) && sha256 != null && signature != null)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(UpdateSigningPublicKeyXml);
                good = rsa.VerifyHash(sha256, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
        callback(good);
        yield break;
    }
}
