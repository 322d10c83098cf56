using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace LTDClient.Core.Tests
{
    /// <summary>
    /// Test certificates made with openssl: a CA, certificates it issued (qualified for signing
    /// or sealing, or not qualified), a self-signed one and an expired one.
    /// </summary>
    internal static class TestCerts
    {
        // qcStatements: QcCompliance and QcType esign (last byte 01) or eseal (02).
        private const string QC_ESIGN = "DER:301F3008060604008E4601013013060604008E4601063009060704008E46010601";
        private const string QC_ESEAL = "DER:301F3008060604008E4601013013060604008E4601063009060704008E46010602";

        internal static readonly string Dir = Path.Combine(Path.GetTempPath(), "ltdclient-test-certs-" + Guid.NewGuid().ToString("N"));

        static TestCerts()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "ext.cnf"),
                "[ca]\nbasicConstraints=critical,CA:true\n" +
                "[sign]\n1.3.6.1.5.5.7.1.3=" + QC_ESIGN + "\nsubjectAltName=email:ana@example.test\n" +
                "[seal]\n1.3.6.1.5.5.7.1.3=" + QC_ESEAL + "\n" +
                "[plain]\nbasicConstraints=CA:false\n");
            Key("ca");
            OpenSsl("req -x509 -key ca.key -out ca.pem -days 30 -subj \"/CN=Test CA/O=Test Trust/C=HR\" -extensions ca -config ext.cnf");
            Issue("ana", "/CN=Ana Test/GN=Ana/SN=Test/O=Org One/OU=Unit One/L=Zagreb/C=HR", "sign");
            Issue("seal", "/CN=Org One Seal/O=Org One/C=HR", "seal");
            Issue("plain", "/CN=Plain User/O=Org Two/C=SI", "plain");
            Key("self");
            OpenSsl("req -x509 -key self.key -out self.pem -days 30 -subj \"/CN=Self Signed/C=HR\"");
            Key("fiddler");
            OpenSsl("req -x509 -key fiddler.key -out fiddler.pem -days 30 -subj \"/CN=DO_NOT_TRUST_FiddlerRoot\"");
        }

        private static void Issue(string name, string subject, string extensions, string issuer = "ca")
        {
            Key(name);
            OpenSsl($"req -new -key {name}.key -out {name}.csr -subj \"{subject}\"");
            OpenSsl($"x509 -req -in {name}.csr -CA {issuer}.pem -CAkey {issuer}.key -CAcreateserial -out {name}.pem -days 30 -extfile ext.cnf -extensions {extensions}");
        }

        /// <summary>
        /// Draws a 2048-bit key until each of its numbers is stored at full size (256 bytes for the
        /// modulus and d, 128 for the others): Mono's store keeps no private key with a shorter one.
        /// </summary>
        private static void Key(string name)
        {
            do
            {
                OpenSsl($"genrsa -traditional -out {name}.key 2048");
            }
            while (OpenSsl($"asn1parse -in {name}.key").Split('\n').Where(line => line.Contains("INTEGER"))
                .Select(line => line.Substring(line.LastIndexOf(':') + 1).Trim().Length).Any(hex => hex > 8 && hex != 256 && hex != 512));
        }

        /// <summary>
        /// Adds the certificate to the user's store of that name, with its private key when asked,
        /// as Mono's certmgr does.
        /// </summary>
        internal static void Import(string name, string store, bool withKey)
        {
            OpenSsl($"x509 -in {name}.pem -outform DER -out {name}.cer");
            var file = withKey ? "-p pw " + store + " " + P12(name, "pw") : store + " " + Path.Combine(Dir, name + ".cer");
            using (var process = Process.Start(new ProcessStartInfo("certmgr", "-add -c " + file) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        internal static string OpenSsl(string arguments)
        {
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + ": " + error);
                }
                return output;
            }
        }

        internal static X509Certificate2 X509(string name) => new X509Certificate2(Path.Combine(Dir, name + ".pem"));

        /// <summary>
        /// The certificate as the store gives it, tagged with a store name (MY unless given).
        /// </summary>
        internal static TElX509Certificate El(string name, string storageName = "MY") =>
            new TElX509Certificate(X509(name)) { StorageName = storageName };

        /// <summary>
        /// A PKCS#12 file of the certificate and its key, in the encryption Mono reads.
        /// </summary>
        internal static string P12(string name, string password)
        {
            OpenSsl($"pkcs12 -export -in {name}.pem -inkey {name}.key -out {name}.p12 -passout pass:{password} -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return Path.Combine(Dir, name + ".p12");
        }
    }
}
