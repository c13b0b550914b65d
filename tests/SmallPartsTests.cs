/*
 * Checks two small components between calls to Engine.Reset: BypassCertificate's non-public
 * ValidateCertificate, reached by reflection, must reject three arbitrary bytes, and
 * QuestionPack.SetID must both store the id and show it in the pack's child Text label.
 */
using System.Reflection;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace Kunfoglalo.Tests
{
    public class SmallPartsTests
    {
        [Fact]
        public void CertificateCheckRefusesWhatIsNoCertificateAndPackLabelShowsItsId()
        {
            Engine.Reset();
            MethodInfo validate = typeof(BypassCertificate).GetMethod("ValidateCertificate", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.False((bool)validate.Invoke(new BypassCertificate(), new object[] { new byte[] { 1, 2, 3 } }));

            GameObject packObject = Kit.Ui("Pack");
            TMP_Text label = Kit.Text("Text", packObject.transform);
            QuestionPack pack = packObject.AddComponent<QuestionPack>();
            // An id with a slash and symbols must be stored and shown exactly as given.
            pack.SetID("calmeno/+*");
            Assert.Equal("calmeno/+*", pack.packID);
            Assert.Equal("calmeno/+*", label.text);
            Engine.Reset();
        }
    }
}
