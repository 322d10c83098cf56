/*
 * Checks how certificates are judged suitable, found in the user's stores, read through
 * CertificateProxy and reported back over the web API. The certificates come from TestCerts.
 * Suitability is tested through CertDlg.IsSuitableCertificate, taking each option, certificate
 * type, store name and filter in turn. The store lookups first import ana, plain and the CA
 * through the shared Stores value. The proxy tests read the same fields from an X509Certificate2,
 * a TElX509Certificate and an HSMCertificate, and the last tests cover the XML of a
 * choose-certificate response and when revocation results count as failed.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Serialization;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using LTDClient.Core.FAS.CertificateFilter;
using LTDClient.Core.HSM;
using LTDClient.Core.Properties;
using LTDClient.Core.Subclasses;
using SBX509;
using Xunit;
using static LTDClient.Core.CertDlg.CertDlgOptions;
using static LTDClient.Core.Tests.WebAPITaskTests;

namespace LTDClient.Core.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// The user's stores for these tests: ana with its key and plain without one in MY, their CA in CA.
        /// </summary>
        internal static readonly Lazy<bool> Stores = new Lazy<bool>(() =>
        {
            // Runs only on the first read of Value, however many tests read it. Only ana goes in
            // with its key, so a lookup that needs a private key can find ana but not plain.
            TestCerts.Import("ana", "My", true);
            TestCerts.Import("plain", "My", false);
            TestCerts.Import("ca", "CA", false);
            return true;
        });

        /// <summary>
        /// Passes no filters by default and drops the filtered flag. Because cert is this helper's
        /// own parameter, a certificate that the call puts back through ref does not reach the
        /// test.
        /// </summary>
        private static bool Suitable(TElX509Certificate cert, CertSuitabilityOptions options, CertificateType type = CertificateType.All,
            WebAPICertificateFilter wapi = null, FASCertificateFilter fas = null) =>
            CertDlg.IsSuitableCertificate(ref cert, fas, wapi, type, options, out _);

        [Fact]
        public void SuitabilityRulesApplyInTheirOrder()
        {
            // A certificate read from a .pem file carries no private key, as the rejection of ana
            // with None shows. Most checks below therefore allow a missing key, so that each one
            // tests only the rule at hand.
            const CertSuitabilityOptions NoKey = CertSuitabilityOptions.AllowMissingPrivateKey;
            var ana = TestCerts.El("ana");
            Assert.True(Suitable(ana, NoKey));
            Assert.False(Suitable(ana, CertSuitabilityOptions.None));
            // Loaded from its PKCS#12 file with the password, ana has its key and passes with no
            // option at all. The store name is set by hand because the store checks at the end
            // reject some names.
            Assert.True(Suitable(new TElX509Certificate(new X509Certificate2(TestCerts.P12("ana", "pw"), "pw")) { StorageName = "MY" }, CertSuitabilityOptions.None));

            var fiddler = TestCerts.El("fiddler");
            var allowSelfSigned = NoKey | CertSuitabilityOptions.AllowSelfSigned;
            // The Fiddler root is self-signed, yet allowing self-signed certificates is not enough
            // for it; only AllowFiddlerCertificates lets it through.
            Assert.False(Suitable(fiddler, allowSelfSigned));
            Assert.True(Suitable(fiddler, allowSelfSigned | CertSuitabilityOptions.AllowFiddlerCertificates));

            var self = TestCerts.El("self");
            Assert.False(Suitable(self, NoKey));
            Assert.True(Suitable(self, allowSelfSigned));
            // The Public type turns the self-signed certificate away even though the options allow
            // self-signed ones.
            Assert.False(Suitable(self, allowSelfSigned, CertificateType.Public));
            Assert.True(Suitable(ana, NoKey, CertificateType.Public));
            // ana carries the esign qcStatement, so it is taken for Public and QualifiedSigning
            // but not for QualifiedSeal. seal, with the eseal statement, is taken for
            // QualifiedSeal, and plain, which has neither statement, is not taken for
            // QualifiedSigning.
            Assert.True(Suitable(ana, NoKey, CertificateType.QualifiedSigning));
            Assert.False(Suitable(ana, NoKey, CertificateType.QualifiedSeal));
            Assert.False(Suitable(TestCerts.El("plain"), NoKey, CertificateType.QualifiedSigning));
            Assert.True(Suitable(TestCerts.El("seal"), NoKey, CertificateType.QualifiedSeal));

            // Read from the data folder beside the test binaries. allowSelfSigned is kept in both
            // calls, so AllowNotValid is the only difference between rejection and acceptance.
            var expired = new TElX509Certificate(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "expired.pem")));
            Assert.False(Suitable(expired, allowSelfSigned));
            Assert.True(Suitable(expired, allowSelfSigned | CertSuitabilityOptions.AllowNotValid));

            // A certificate tagged with the CA store is rejected unless AllowAnyStore is set. A
            // null store name and a TMPFILESTORAGE_ name are accepted, as MY is.
            Assert.False(Suitable(TestCerts.El("ana", "CA"), NoKey));
            Assert.True(Suitable(TestCerts.El("ana", "CA"), NoKey | CertSuitabilityOptions.AllowAnyStore));
            Assert.True(Suitable(TestCerts.El("ana", null), NoKey));
            Assert.True(Suitable(TestCerts.El("ana", "TMPFILESTORAGE_1"), NoKey));
        }

        [Fact]
        public void FilterRejectionsAreReportedAsFiltered()
        {
            var ana = TestCerts.El("ana");
            var wapi = new WebAPICertificateFilter(Xml("<certificateFilter><Subject CN='bob'/></certificateFilter>"));
            // The WebAPI filter asks for CN bob, which ana lacks. QualifiedSeal would reject ana
            // on its own as well, yet filtered still comes back true.
            Assert.False(CertDlg.IsSuitableCertificate(ref ana, null, wapi, CertificateType.QualifiedSeal, CertSuitabilityOptions.AllowMissingPrivateKey, out bool filtered));
            Assert.True(filtered);

            // A FAS filter with no assigned IDs rejects ana and reports it as filtered. Once ana's
            // ID is in AssignedCertificateIDs, the same call accepts it and clears the flag.
            var fas = new FASCertificateFilter();
            Assert.False(CertDlg.IsSuitableCertificate(ref ana, fas, null, CertificateType.All, CertSuitabilityOptions.AllowMissingPrivateKey, out filtered));
            Assert.True(filtered);
            fas.AssignedCertificateIDs.Add(ana.CreateCertificateID());
            Assert.True(CertDlg.IsSuitableCertificate(ref ana, fas, null, CertificateType.All, CertSuitabilityOptions.AllowMissingPrivateKey, out filtered));
            Assert.False(filtered);
        }

        [Fact]
        public void CertificateWithItsKeyIsFoundInTheStoreById()
        {
            // Reading Value imports the test certificates into the user's stores before the
            // lookups run.
            Assert.True(Stores.Value);
            var ana = TestCerts.El("ana");
            // With true as the second argument the result holds the chain: ana with its private
            // key first, then the CA that issued it. Without that argument only the certificate
            // itself comes back, a count of one.
            var found = CertDlg.FindLocalCertificateById(ana.CreateCertificateID(), true);
            Assert.Equal(2, found.Count);
            Assert.Equal(ana.CertificateBinary, found.get_Certificates(0).CertificateBinary);
            Assert.True(found.get_Certificates(0).PrivateKeyExists);
            Assert.Equal(TestCerts.El("ca").CertificateBinary, found.get_Certificates(1).CertificateBinary);
            Assert.Equal(1, CertDlg.FindLocalCertificateById(ana.CreateCertificateID()).Count);

            // An empty ID, an unknown one and the ID of plain, which sits in MY without its key,
            // all give null rather than an empty list.
            Assert.Null(CertDlg.FindLocalCertificateById(""));
            Assert.Null(CertDlg.FindLocalCertificateById("UNKNOWN"));
            Assert.Null(CertDlg.FindLocalCertificateById(TestCerts.El("plain").CreateCertificateID()));

            // Reading a sign task whose certificate element names ana's ID sets both the signing
            // certificate and its two-entry chain from the store.
            var task = (WebAPISignData)Read("sign", Input("/tmp/a.pdf") + "<certificate id='" + ana.CreateCertificateID() + "'/>");
            Assert.Equal(ana.CertificateBinary, task.SigningCert.CertificateBinary);
            Assert.Equal(2, task.SigningCertChain.Count);

            var seal = new SBCustomCertStorage.TElMemoryCertStorage();
            seal.Add(TestCerts.El("seal"), false);
            // Updating from a storage that holds only seal replaces both the signing certificate
            // and its ID with seal's.
            task.UpdateSigningCertificateChain(seal);
            Assert.Equal(TestCerts.El("seal").CreateCertificateID(), task.SigningCertID);
            Assert.Equal(TestCerts.El("seal").CertificateBinary, task.SigningCert.CertificateBinary);
        }

        [Fact]
        public void CertificateIsFoundBySerialAsTheWindowsDialogShowsIt()
        {
            Assert.True(Stores.Value);
            var ana = TestCerts.El("ana");
            // ana's serial is written as hex with Util.BytesToHex before the lookup, and ana
            // itself comes back.
            Assert.Equal(ana.CertificateBinary, CertDlg.FindCertificateBySerialNumber(Util.BytesToHex(ana.SerialNumber, false, true)).CertificateBinary);
            // A blank serial finds nothing and gives null.
            Assert.Null(CertDlg.FindCertificateBySerialNumber(" "));
        }

        [Fact]
        public void ProxyReadsTheSameFromBothKindsOfCertificate()
        {
            // Both kinds of certificate must give the same value for each field checked in the
            // loop. The X509 proxy is built with a second argument of true, and the
            // TElX509Certificate proxy with none.
            var x509 = new CertificateProxy(TestCerts.X509("ana"), true);
            var el = new CertificateProxy(TestCerts.El("ana"));
            foreach (var proxy in new[] { x509, el })
            {
                Assert.Equal("Ana Test", proxy.SubjectCN);
                Assert.Equal("Org One", proxy.SubjectO);
                Assert.Equal("Unit One", proxy.SubjectOU);
                Assert.Equal("Test CA", proxy.IssuerCN);
                Assert.Equal("Test Trust", proxy.IssuerO);
                // The CA's subject has no OU, so IssuerOU reads as an empty string rather than
                // null.
                Assert.Equal("", proxy.IssuerOU);
                Assert.Equal(TestCerts.X509("ana").SerialNumber, proxy.SerialHEX);
                Assert.Equal(TestCerts.X509("ana").NotAfter, proxy.NotAfter);
                Assert.Equal(TestCerts.X509("ana").NotBefore, proxy.NotBefore);
                Assert.True(proxy.IsValid);
                Assert.Equal(TestCerts.X509("ana").SubjectName.Name, proxy.Subject);
                Assert.Equal(QualifiedCertificateType.ESIGN, proxy.QCType);
                Assert.Equal(Resources.QualifiedCertType_Sign, proxy.QCTypeString);
                Assert.True(proxy.IsQualified && proxy.IsQcSign && !proxy.IsQcSeal);
                Assert.Equal(TestCerts.X509("ana").Thumbprint, proxy.Thumbprint);
                Assert.Equal(TestCerts.X509("ana").RawData, proxy.GetCertificateBytes());
                Assert.Equal(Resources.CertProperties_Storage_Windows, proxy.LocalizedStorageString);
                // Neither proxy wraps an HSM certificate, and both report the Windows storage and
                // the ENABLED status.
                Assert.Equal(HSMCertificate.CertStatus.ENABLED, proxy.Status);
            }
            // The e-mail subject alternative name is checked on the TElX509Certificate proxy only.
            Assert.Equal("ana@example.test", el.SubjectAlternativeName);
            // CompareCertificates matches the same certificate across the two kinds and tells ana
            // apart from seal.
            Assert.True(x509.CompareCertificates(el));
            Assert.False(x509.CompareCertificates(new CertificateProxy(TestCerts.El("seal"))));

            var seal = new CertificateProxy(TestCerts.X509("seal"), false);
            Assert.Equal(Resources.QualifiedCertType_Seal, seal.QCTypeString);
            // plain has no qcStatement, so its QCType is null and its type text is the
            // not-qualified resource.
            Assert.Null(new CertificateProxy(TestCerts.El("plain")).QCType);
            Assert.Equal(Resources.NotAQualifiedCertificate, new CertificateProxy(TestCerts.El("plain")).QCTypeString);
        }

        [Fact]
        public void ProxyOverAnHSMCertificateReadsItsHSMFields()
        {
            // Built from ana's raw bytes, so only the HSM fields set here set this proxy apart
            // from the ones above.
            var hsm = new HSMCertificate(TestCerts.X509("ana").RawData)
            {
                Status = HSMCertificate.CertStatus.BLOCKED,
                Alias = "key-7",
                AuthMode = HSMCertificate.EAuthMode.KEY602,
                ProviderName = "HSM provider"
            };
            var proxy = new CertificateProxy(hsm, false);
            Assert.Equal(CertificateProxy.eStorage.HSM, proxy.Storage);
            Assert.Equal(Resources.CertProperties_Storage_HSM, proxy.LocalizedStorageString);
            Assert.Equal(HSMCertificate.CertStatus.BLOCKED, proxy.Status);
            // StatusString spells the status as its enum member's name, BLOCKED here.
            Assert.Equal("BLOCKED", proxy.StatusString);
            Assert.Equal("key-7", proxy.HSMID);
            Assert.Equal(HSMCertificate.EAuthMode.KEY602, proxy.AuthMode);
            Assert.Equal(Resources.HSM_AuthMode_602Key, proxy.AuthModeString);
            Assert.Equal("HSM provider", proxy.ProviderName);
            // A proxy over an X509Certificate2 with no auth mode set gives the Unknown resource as
            // its auth mode text.
            Assert.Equal(Resources.Unknown_Masculinum, new CertificateProxy(TestCerts.X509("ana"), false).AuthModeString);
        }

        [Fact]
        public void ChooseCertResponseIsWrittenAsXml()
        {
            var ana = TestCerts.El("ana");
            var response = new WebAPIChooseCertResponseData();
            // Set fills Result with the DialogResult's name, Certificate with CertificateBinary in
            // Base64, and CertID with the same ID that CreateCertificateID gives.
            response.Set(DialogResult.OK, ana);
            Assert.Equal("OK", response.Result);
            Assert.Equal(Convert.ToBase64String(ana.CertificateBinary), response.Certificate);
            Assert.Equal(ana.CreateCertificateID(), response.CertID);
            // The root element is ChooseCertResponse; Result is written as an attribute and CertID
            // as a child element.
            var xml = Xml(Serialize(response));
            Assert.Equal("ChooseCertResponse", xml.Name);
            Assert.Equal("OK", xml.GetAttribute("Result"));
            Assert.Equal(response.CertID, xml["CertID"].InnerText);

            response = new WebAPIChooseCertResponseData();
            // With no certificate, Result still reads Cancel, and neither the Certificate nor the
            // CertID element is written.
            response.Set(DialogResult.Cancel, null);
            xml = Xml(Serialize(response));
            Assert.Equal("Cancel", xml.GetAttribute("Result"));
            Assert.Null(xml["Certificate"]);
            Assert.Null(xml["CertID"]);
        }

        /// <summary>
        /// Writes the response through XmlSerializer into a string, which the tests parse back with
        /// Xml to check its elements.
        /// </summary>
        internal static string Serialize(WebAPIChooseCertResponseData response)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(WebAPIChooseCertResponseData)).Serialize(writer, response);
            return writer.ToString();
        }

        [Fact]
        public void RevocationResultFailsOnlyWhenItsChecksFailed()
        {
            // Built directly from its three flags, a result fails when all three are true and
            // succeeds for false, true, false.
            Assert.False(new CertRevocationCheckResult(true, true, true).CheckSuccessful);
            Assert.True(new CertRevocationCheckResult(false, true, false).CheckSuccessful);

            // CRLError is set while OCSP is the method used, so the error is dropped: the check
            // succeeds and CRLError reads false.
            var unusedError = new CertRevocationCheckResult(new SBBCertificateValidatorEx { CRLError = true, OCSPUsed = true });
            Assert.True(unusedError.CheckSuccessful);
            Assert.False(unusedError.CRLError);

            // An error in OCSP, the method used, makes the check fail, and the result keeps both
            // OCSPError and Revoked.
            var usedError = new CertRevocationCheckResult(new SBBCertificateValidatorEx { Revoked = true, OCSPUsed = true, OCSPError = true });
            Assert.False(usedError.CheckSuccessful);
            Assert.True(usedError.OCSPError && usedError.Revoked);

            // With no validator every flag is false, CheckSuccessful included, so a missing
            // validator does not count as a successful check.
            var none = new CertRevocationCheckResult(null);
            Assert.False(none.CheckSuccessful || none.Revoked || none.CRLError || none.OCSPError);
        }
    }
}
