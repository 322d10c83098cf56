/*
 * Holds the certificate dialog's settings and state and fills its certificate list. The
 * CertDlgOptions given to the constructor decide which certificates buttonRefresh_Click keeps.
 * Each certificate from CreateWinCertStorage is passed to IsSuitableCertificate with the options'
 * filters, type and suitability flags. Each kept certificate becomes a row whose Tag holds it, and
 * SelectedCertificate reads that Tag back. The list is filled when the form loads and again each
 * time Refresh is pressed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using LTDClient.Core.FAS.CertificateFilter;
using SBX509;

namespace LTDClient.Core
{
    public partial class CertDlg
    {
        /// <summary>
        /// What the dialog offers: the certificate type and filters that IsSuitableCertificate
        /// applies, and the parts of the signature it shows.
        /// </summary>
        public class CertDlgOptions
        {
            /// <summary>
            /// All is the first member, so it is the value CertType has when a caller never sets
            /// it.
            /// </summary>
            public enum CertificateType
            {
                All,
                Public,
                QualifiedSigning,
                QualifiedSeal
            }

            public CertificateType CertType { get; set; }
            /// <summary>
            /// Program.cs sets only this filter, so there CertType stays All, FASFilter stays null,
            /// SuitabilityOptions stays None and the three flags stay false.
            /// </summary>
            public WebAPICertificateFilter WebAPIFilter { get; set; }
            public FASCertificateFilter FASFilter { get; set; }
            /// <summary>
            /// Flags that combine by OR, e.g. AllowSelfSigned | AllowNotValid is 12; the default
            /// None is zero.
            /// </summary>
            public CertSuitabilityOptions SuitabilityOptions { get; set; }
            public bool ShowVisualImagePreview { get; set; }
            public bool AllowImageChange { get; set; }
            public bool TimeStampRequired { get; set; }
        }

        /// <summary>
        /// The caller's hooks; each one left null is skipped.
        /// </summary>
        public class CertDlgCallbacks
        {
            /// <summary>
            /// Public fields, set after construction through the Callbacks property, whose object
            /// is created with the dialog and never replaced.
            /// </summary>
            public Func<CertDlg, DialogResult> OnImportCert;
            public Func<string, bool, CertDlg, bool> OnCheckValidSubscription;
            public Func<string, CertDlg, string> OnCertDlgCustomReason;
        }

        public class SignatureImageOptions
        {
            public string SignatureImageFilePath;
        }

        /// <summary>
        /// Hashing of the document to sign, running in the background until it ends or is
        /// terminated.
        /// </summary>
        public class HashingTask
        {
            /// <summary>
            /// Each task owns its source, so Terminate cancels only the token its own delegate
            /// received.
            /// </summary>
            private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

            public HashingTask(Action<CancellationToken> hashing)
            {
                // Task.Run starts the delegate on a thread-pool thread at once, so hashing begins
                // while the object is being built.
                Task = Task.Run(() => hashing(cancellation.Token));
            }

            public Task Task { get; }

            /// <summary>
            /// Only requests cancellation and returns without waiting; the delegate stops only if
            /// it checks the token itself, and a caller that must know it has stopped has to wait
            /// on Task.
            /// </summary>
            public void Terminate()
            {
                cancellation.Cancel();
            }
        }

        /// <summary>
        /// Reports cvSelfSigned for a self-signed certificate, else whether it is within its
        /// validity period.
        /// </summary>
        public class CertificateValidator
        {
            /// <summary>
            /// Each date check against the current UTC time adds its own flag to reason. A
            /// self-signed certificate reports cvSelfSigned even when out of date, though reason
            /// still carries the date flags. Example: a CA-issued certificate whose ValidTo was
            /// yesterday gets vrExpired and cvInvalid.
            /// </summary>
            public void Validate(TElX509Certificate cert, out TSBCertificateValidity validity, out TSBCertificateValidationReason reason)
            {
                reason = TSBCertificateValidationReason.vrNone;
                if (cert.ValidFrom > DateTime.UtcNow)
                {
                    reason |= TSBCertificateValidationReason.vrNotYetValid;
                }
                if (cert.ValidTo < DateTime.UtcNow)
                {
                    reason |= TSBCertificateValidationReason.vrExpired;
                }
                validity = !cert.IsPublic() ? TSBCertificateValidity.cvSelfSigned
                    : reason == TSBCertificateValidationReason.vrNone ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
            }
        }

        /// <summary>
        /// Validate reads and writes no fields, so one static instance serves every dialog.
        /// </summary>
        private static readonly CertificateValidator certValidationDelegate = new CertificateValidator();

        public CertDlgCallbacks Callbacks { get; } = new CertDlgCallbacks();
        public CertDlgOptions Options { get; private set; }
        public SignatureImageOptions SignatureOptions;
        public string VisualSignatureImage { get; set; }
        public string Reason { get; set; }
        public string CustomReason { get; set; }
        public bool createCustomReasonText = true;
        public bool TEMPORARY_API_PARAMETER_lockedSigImage;
        public bool timestampWsBeforeSign;
        public WebAPIFileInput documentToSignPreview;
        public bool WasClosedPrematurely { get; private set; }
        internal HashingTask _hashingTask;
        private bool customReasonCreated;
        private int previousReasonIndex;
        private OpenFileDialog openFileDialog;
        private bool fCanceled;
        private bool saveTimeStamp;
        private bool lastClickOnUseBestSuitableCert;

        /// <summary>
        /// Options is stored before InitializeComponent, and its setter is private, so the object
        /// cannot be replaced later. Its properties can still be changed, and changes made before
        /// the form loads reach the first fill of the list.
        /// </summary>
        public CertDlg(CertDlgOptions options)
        {
            Options = options;
            InitializeComponent();
        }

        /// <summary>
        /// On opening, the preview image and the list follow the settings made since construction.
        /// </summary>
        private void CertDlg_Load(object sender, EventArgs e)
        {
            // The preview is loaded first. The refresh handler is then called directly with the
            // Load event's arguments, so opening the form and pressing Refresh fill the list the
            // same way.
            LoadVisualSignatureImageFromFile();
            buttonRefresh_Click(sender, e);
        }

        /// <summary>
        /// The certificate of the selected row, null when none is selected.
        /// </summary>
        public TElX509Certificate SelectedCertificate =>
            listViewEx1.SelectedItems.Count > 0 ? listViewEx1.SelectedItems[0].Tag as TElX509Certificate : null;

        /// <summary>
        /// Lists the suitable certificates of the user's stores, one row each.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            Logger.Log(@"CertDlg.buttonRefresh_Click: " + Options.CertType, Logger.Verbosity.DEFAULT);
            // Clearing first means no rows from an earlier fill remain. If no certificate is
            // suitable, the list stays empty and SelectedCertificate returns null.
            listViewEx1.Items.Clear();
            var storage = CreateWinCertStorage(false, false, false);
            for (int i = 0; i < storage.Count; i++)
            {
                var cert = storage[i];
                // cert is passed by ref, so IsSuitableCertificate may replace it, and the row is
                // built from whatever object it leaves there; the out reason is discarded.
                if (IsSuitableCertificate(ref cert, Options.FASFilter, Options.WebAPIFilter, Options.CertType, Options.SuitabilityOptions, out _))
                {
                    // The three cells match the Subject, Issuer and Valid to columns, and ValidTo
                    // is converted to local time before display. Tag keeps the certificate object
                    // so SelectedCertificate can return it without a lookup.
                    listViewEx1.Items.Add(new ListViewItem(new[] { cert.SubjectName.CommonName, cert.IssuerName.CommonName,
                        cert.ValidTo.ToLocalTime().ToShortDateString() }) { Tag = cert });
                }
            }
        }

        /// <summary>
        /// The certificate's id, null when it can't be made.
        /// </summary>
        private static string ResolveCertId(TElX509Certificate cert)
        {
            // Any exception from hashing is logged and turned into null, so a null result means no
            // id could be made.
            try
            {
                return cert.CreateCertificateID();
            }
            catch (Exception ex)
            {
                Logger.Log(@"CertDlg.ResolveCertId: " + ex.Message, Logger.Verbosity.DEFAULT);
                return null;
            }
        }

        public static SBWinCertStorage.TElWinCertStorage CreateWinCertStorage(bool includeAddressBook, bool includeTrustedPeople, bool includeTrustedPublisher)
        {
            // The list fill passes false for all three include flags.
            return TrustedCertificateManager.GetCertStorage(includeAddressBook, includeTrustedPeople, includeTrustedPublisher);
        }
    }
}
