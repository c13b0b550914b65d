/*
 * Accepts a server certificate only when it parses and passes X509Certificate2.Verify, and rejects
 * it if either step throws.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

public class BypassCertificate : CertificateHandler
{
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        try
        {
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            return certificate.Verify();
        }
        catch (System.Exception)
        {
            return false;
        }
    }

}
