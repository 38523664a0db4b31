using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Seldalia.InspectorApi.Services;

public static class SignatureVerifier
{
    private static readonly MethodInfo CheckSignedInfo = typeof(SignedXml).GetMethod("CheckSignedInfo",
        BindingFlags.Instance | BindingFlags.NonPublic, [typeof(AsymmetricAlgorithm)])!;

    /// <summary>
    /// Runs SignedXml's own SignedInfo check: whether the signature value verifies over the canonical SignedInfo
    /// with the key. The references are not followed; their digest is compared elsewhere.
    /// </summary>
    public static bool CallCheckSignedInfo(SignedXml signedXml, AsymmetricAlgorithm? key)
    {
        if (key == null)
            return false;

        return (bool)CheckSignedInfo.Invoke(signedXml, [key])!;
    }
}
