/*
 * Decides which certificates the signing dialog may offer, finds a single certificate in the local
 * Windows store by id or by serial number, and handles the dialog's own events.
 * IsSuitableCertificate runs one certificate through a chain of checks and logs the reason for the
 * first one that fails. The two lookup methods search the store in parallel and return null rather
 * than throwing. The event handlers cover several tasks: importing a PKCS#12 file and then
 * refreshing the list, gating the web-service timestamp checkbox, prompting for a custom reason,
 * and loading the signature image preview. FormClosing records whether the user closed the window
 * directly and stops any running hashing task.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web.Security;
using System.Windows.Forms;
using System.Xml.Serialization;
using LTDClient.Core.FAS.CertificateFilter;
using LTDClient.Core.ClassExtensions;
using SBCustomCertStorage;
using SBWinCertStorage;
using SBX509;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using LTDClient.Core.FAS;
using static LTDClient.Core.CertDlg.CertDlgOptions;
using LTDClient.Core.HSM;
using LTDClient.Core.HSMService;
using LTDClient.Core.Windows;

namespace LTDClient.Core
{
	public partial class CertDlg : FormWithWait
	{
        /// <summary>
        /// Checks run cheapest first, and the first failing check logs its reason and returns
        /// false; true is returned only when every enabled check passes. Each Allow flag in options
        /// switches off one check. bFiltered becomes true only when the web API filter or the FAS
        /// filter rejects the certificate, so a caller can tell a filter rejection from basic
        /// unsuitability. cert is passed by ref because fasFilter.Resolve may replace it, and the
        /// caller gets whatever Resolve left there.
        /// </summary>
        public static bool IsSuitableCertificate(ref TElX509Certificate cert,
            FASCertificateFilter fasFilter, WebAPICertificateFilter wapiFilter, CertDlgOptions.CertificateType certType,
            CertSuitabilityOptions options, out bool bFiltered)
        {
            // Reset before any check so that every early return that isn't a filter rejection
            // reports false here.
            bFiltered = false;
            // Without AllowMissingPrivateKey, a certificate that has no private key can't be
            // offered at all.
            if (!cert.PrivateKeyExists && (options & CertSuitabilityOptions.AllowMissingPrivateKey) == 0)
            {
                Util.LogCertificateExclusionReason(cert, "no prv. key");
                return false;
            }
            var issuerName = cert.IssuerName;
            // The Contains test on the issuer common name is ordinal and case-sensitive, so only
            // that exact spelling is excluded, and only when AllowFiddlerCertificates is absent.
            if (issuerName.CommonName.Contains("Fiddler") && (options & CertSuitabilityOptions.AllowFiddlerCertificates) == 0)
            {
                Util.LogCertificateExclusionReason(cert, "Fiddler, not allowed");
                return false;
            }

            // The web API filter is optional; null skips this check.
            if (wapiFilter != null)
            {
                if (!wapiFilter.EvaluateCertificate(cert))
                {
                    bFiltered = true;
                    Util.LogCertificateExclusionReason(cert, "didn't pass WAPI filter");
                    return false;
                }
            }

            // For CertificateType.All or any other value, none of the three branches runs, so no
            // type check applies.
            if (certType == CertificateType.Public)
            {
                if (!cert.IsPublic())
                {
                    Util.LogCertificateExclusionReason(cert, "not PollR");
                    return false;
                }
            }
            else if (certType == CertificateType.QualifiedSigning)
            {
                if (!cert.IsQcSign())
                {
                    Util.LogCertificateExclusionReason(cert, "not QCSign");
                    return false;
                }
            }
            else if (certType == CertificateType.QualifiedSeal)
            {
                if (!cert.IsQcSeal())
                {
                    Util.LogCertificateExclusionReason(cert, "not QCSeal");
                    return false;
                }
            }

            // Validation is used here only to detect self-signed certificates; any other validity
            // result passes this check. certValidationDelegate is static and shared by every call.
            if ((options & CertSuitabilityOptions.AllowSelfSigned) == 0)
            {
                TSBCertificateValidity validity;
                TSBCertificateValidationReason reason;
                certValidationDelegate.Validate(cert, out validity, out reason);
                if (validity == TSBCertificateValidity.cvSelfSigned)
                {
                    Util.LogCertificateExclusionReason(cert, "Self-signed");
                    return false;
                }
            }

            if ((options & CertSuitabilityOptions.AllowNotValid) == 0)
            {
                // Only expiry is tested, not the start of validity: a ValidTo of yesterday gives a
                // negative CompareTo and the certificate is rejected.
                var validTo = cert.ValidTo.ToLocalTime();
                if (validTo.CompareTo(DateTime.Now) < 0)
                {
					Util.LogCertificateExclusionReason(cert, "Exceeded validity period");
                    return false;
                }
            }
            // A null storage name skips the store check. Names starting with TMPFILESTORAGE, in
            // any case, are always accepted; any other store must be MY unless AllowAnyStore is
            // set.
            if (cert.StorageName != null)
            {
                if (!cert.StorageName.StartsWith("TMPFILESTORAGE", StringComparison.OrdinalIgnoreCase))
                {
                    if (!"MY".Equals(cert.StorageName, StringComparison.OrdinalIgnoreCase) && (options & CertSuitabilityOptions.AllowAnyStore) == 0)
                    {
                         Util.LogCertificateExclusionReason(cert, "Invalid cert store");
                        return false;
                    }
                }
            }


            //we check the assignment requirements as last as possible because these vary per several parameters and there's no sense in evaluating them heavily
            if (fasFilter != null)
            {
                // Resolve may swap cert for another instance, so the exclusion log below reports
                // the certificate as Resolve left it.
                if (!fasFilter.Resolve(ref cert))
                {
                    bFiltered = true;
                    Util.LogCertificateExclusionReason(cert, "didn't resolve FAS filter");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a new memory store that holds the matching certificate and, on request, its
        /// chain. It returns null when id is empty, when the store is empty, when nothing matches
        /// or when any exception occurs. A match needs ResolveCertId to return a string equal to id
        /// under ordinal, case-sensitive comparison.
        /// </summary>
        public static SBCustomCertStorage.TElMemoryCertStorage FindLocalCertificateById(string id, bool buildChain = false)
        {
            Logger.Log((@"CertDlg.FindLocalCertificateById: Pocetek potrage certifikata sa id-om: " + id), Logger.Verbosity.DEFAULT);
            // Paired with Unindent in finally, so every return path, including the exception path,
            // restores the log indentation.
            Logger.Indent();
            SBCustomCertStorage.TElMemoryCertStorage WinCertStore = null;
            try
            {
                // Called inside the try block, so a failure here is logged and turns into a null
                // result.
                Util.CheckInitialized();
                if (string.IsNullOrEmpty(id))
                {
                    Logger.Log(@"CertDlg.FindLocalCertificateById: Id certificata nije odredjen - izlazak iz funkcije", Logger.Verbosity.DEFAULT);
                    return null;
                }
                var encoding = new ASCIIEncoding();
                SBWinCertStorage.TElWinCertStorage storage = TrustedCertificateManager.GetCertStorage(false, false, false);
                var haveCertificates = false;
                if (storage.Count > 0)
                {
                    int count = storage.Count;
                    Logger.Log(string.Format("CertDlg.FindLocalCertificateById: dohvat za {0} certifikata", count), Logger.Verbosity.DEFAULT);
                    TElX509Certificate certFound = null;
                    // The search runs in parallel. Stop only keeps new iterations from starting,
                    // and iterations already running may still assign certFound, so when several
                    // certificates match, which one is returned is not fixed.
                    Parallel.For(0, count, (i, parallelLoopState) =>
                    {
                        var cert = storage[i];
                        // Only certificates that have a private key are compared. A null id from
                        // ResolveCertId never equals id, because id was checked as non-empty
                        // above.
                        if (cert.PrivateKeyExists)
                        {
                            //null on Failure
                            string certId = ResolveCertId(cert);
                            if (id == certId)
                            {
                                Logger.Log(@"CertDlg.FindLocalCertificateById: Pronaden certifikat!", Logger.Verbosity.DEFAULT);
                                certFound = cert;
                                parallelLoopState.Stop();
                            }
                        }
                    });
                    if (certFound == null)
                    {
                        Logger.Log(@"CertDlg.FindLocalCertificateById: Pretraga gotova - certifikat nije pronaden!", Logger.Verbosity.DEFAULT);
                        return null;
                    }
                    WinCertStore = new TElMemoryCertStorage();
                    // The found certificate goes in before the chain is built, so the Contains
                    // check below skips it when the chain repeats it.
                    WinCertStore.Add(certFound, true);
                    if (buildChain)
                    {
                        Logger.Log(@"CertDlg.FindLocalCertificateById: U potrazi je ukljucen i lanac certifikata", Logger.Verbosity.DEFAULT);
                        // The chain is built from certificates that this same Windows storage
                        // holds.
                        TElX509CertificateChain certChain = storage.BuildChain(certFound);
                        // For a chain of leaf, intermediate and root, the leaf is skipped as
                        // already present and the other two are added; null entries are skipped
                        // too.
                        for (int i = 0; i < certChain.Count; ++i)
                        {
                            var c = certChain.get_Certificates(i);
                            if (c == null)
                            {
                                Logger.Log(@"CertDlg.FindLocalCertificateById: Prazan certifikat u certifikatnom lancu", Logger.Verbosity.DEFAULT);
                                continue;
                            }
                            else if (WinCertStore.Contains(c))
                            {
                                Logger.Log(string.Format(@"CertDlg.FindLocalCertificateById: Certifikat na indeksu {0} vec postoji u optpisnom spremistu, preskoci", i), Logger.Verbosity.DEFAULT);
                                continue;
                            }
                            Logger.Log(
                                string.Format(
                                    @"CertDlg.FindLocalCertificateById: Dodavanje certifikata u kolekciju - index: {0} Subject:{1} Issuer:{2} SerialNumber:{3} ValidTo:{4}",
                                    i, c.SubjectName.CommonName, c.IssuerName.CommonName,
                                    BitConverter.ToString(c.SerialNumber), c.ValidTo), Logger.Verbosity.DEFAULT);
                            WinCertStore.Add(c, false);
                        }
                    }
                    return WinCertStore;
                }
                Logger.Log(@"CertDlg.FindLocalCertificateById: Nema lokalnih certifikata", Logger.Verbosity.DEFAULT);
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while building the chain, discards the
                // partial store and returns null.
                Logger.Log(@"CertDlg.FindLocalCertificateById: Doslo je do greske" + ex, Logger.Verbosity.DEFAULT);
                return null;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(@"CertDlg.FindLocalCertificateById: Kraj potrage certifikata sa id-om", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Spaces are stripped from sn, and the certificate's serial string is lowercased before an
        /// exact comparison, so "0a 1b" becomes "0a1b" and matches a certificate whose lowercased
        /// serial string is 0a1b. Unlike the id search, this returns the certificate itself, not a
        /// memory store, and null on empty input, no match or an exception.
        /// </summary>
        public static TElX509Certificate FindCertificateBySerialNumber(string sn) {
            Logger.Indent();
            Logger.Log((@"CertDlg.FindLocalCertificateById: Pocetek potrage certifikata sa serial number-om: " + sn), Logger.Verbosity.DEFAULT);
            try
            {
                if (string.IsNullOrWhiteSpace(sn))
                {
                    Logger.Log(@"CertDlg.FindLocalCertificateById: Serial number certificata nije odredjen - izlazak iz funkcije", Logger.Verbosity.DEFAULT);
                    return null;
                }
                string serialNumber = sn.Replace(" ", "");
                // The storage comes from CreateWinCertStorage with all three arguments true,
                // rather than from TrustedCertificateManager as in the id search.
                SBWinCertStorage.TElWinCertStorage storage = CreateWinCertStorage(true, true, true);
                if (storage.Count > 0)
                {
                    TElX509Certificate certFound = null;
                    // The parallel caveat of the id search applies here too: with several matches,
                    // which certificate wins is not fixed.
                    Parallel.For(0, storage.Count, (i, parallelLoopState) =>
                    {
                        var cert = storage[i];
                        if (cert.PrivateKeyExists)
                        {
                            string certSn = cert.GetSerialNumberString().ToLowerInvariant();
                            if (certSn == serialNumber)
                            {
                                Logger.Log(@"CertDlg.FindLocalCertificateById: Pronaden certifikat!", Logger.Verbosity.DEFAULT);
                                certFound = cert;
                                parallelLoopState.Stop();
                            }
                        }
                    });
                    return certFound;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(@"Error: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                return null;
            }
            finally
            {
                Logger.Log(@"CertDlg.FindLocalCertificateById: Kraj potrage certifikata sa serial number-om", Logger.Verbosity.DEFAULT);
                Logger.Unindent();
            }
        }

        /// <summary>
        /// The OnImportCert callback decides the path. OK means the callback handled the import, so
        /// the list is only refreshed. Ignore, which is also the result when no callback is set,
        /// falls back to a file dialog and the system importer. Any other result does nothing but
        /// log the end of the click.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            Logger.Log(@"CertDlg.buttonImport_Click: KLIK", Logger.Verbosity.DEFAULT);
            DialogResult forza = DialogResult.Ignore;
            if (Callbacks.OnImportCert != null) forza = Callbacks.OnImportCert(this);
            if (forza == DialogResult.OK)
            {
                Logger.Log(@"CertDlg.buttonImport_Click: FORZA je pozvala sustavnu petodnevnu UI utility", Logger.Verbosity.DEFAULT);
                buttonRefresh_Click(sender, e);
                return;
            }
            else if (forza == DialogResult.Ignore)
            {
                try
                {
                    // The dialog is created once and reused. FileName is cleared each time so that
                    // the last file picked isn't preselected; the filter allows only .p12 files.
                    if (openFileDialog == null)
                    {
                        openFileDialog = new OpenFileDialog { Title = Properties.Resources.FileDialog_Title_Open_SelectCertificate, Filter = Properties.Resources.FileDialog_PKCS12 + @"|*.p12" };
                    }
                    openFileDialog.FileName = "";
                    if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        Logger.Log(@"CertDlg.buttonImport_Click: Pokrecem petodnevnu utility", Logger.Verbosity.DEFAULT);
                        // When the importer reports failure, the handler returns without
                        // refreshing and without the final log line.
                        if (!Util.RunSystemCertImporter(openFileDialog.FileName, Handle))
                        {
                            return;
                        }
                        Logger.Log(@"CertDlg.buttonImport_Click: Pokrenem osvjezavanje", Logger.Verbosity.DEFAULT);
                        buttonRefresh_Click(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(@"Error: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                    Util.ShowMessage(this, string.Format(Properties.Resources.Error_Import, ex.Message), Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            Logger.Log(@"CertDlg.buttonImport_Click: KRAJ KLIKA", Logger.Verbosity.DEFAULT);
        }
        /// <summary>
        /// The file-select button and the disable-image checkbox need the image checkbox to be on
        /// and TEMPORARY_API_PARAMETER_lockedSigImage to be false. The picture box instead depends
        /// on Options.AllowImageChange.
        /// </summary>
        private void checkBoxImg_CheckedChanged(object sender, EventArgs e)
        {
            var buttonSigImageFileSelectEnabled = checkBoxImg.Checked && !TEMPORARY_API_PARAMETER_lockedSigImage;
            buttonSigImageFileSelect.Enabled = buttonSigImageFileSelectEnabled;
            checkBoxSigDisableImg.Enabled = buttonSigImageFileSelectEnabled;
            this.pictureBoxSigImg.Enabled = checkBoxImg.Checked && Options.AllowImageChange;
        }
        /// <summary>
        /// When Options.TimeStampRequired is set, the box is left as it is. Only a change to
        /// checked, while timestampWsBeforeSign is false, runs the subscription and account checks,
        /// and either check can uncheck the box.
        /// </summary>
        private void checkBoxWSTimeStamp_CheckedChanged(object sender, EventArgs e)
        {
            if (Options.TimeStampRequired)
            {
                return;
            }
            if (checkBoxWSTimeStamp.Checked == true)
            {
                if (timestampWsBeforeSign == false)
                {
                    if (Callbacks.OnCheckValidSubscription != null)
                    {
                        // The subscription callback is optional. Both checks run even after the
                        // first one has unchecked the box, so the not-registered warning can still
                        // follow a failed subscription check.
                        if (!Callbacks.OnCheckValidSubscription(Common.UserData.GetSignerSubscriptionMode(), true, this))
                        {
                            // Unchecking here raises CheckedChanged again, and that nested call
                            // sees Checked false and does nothing.
                            checkBoxWSTimeStamp.Checked = false;
                        }
                    }

                    if (!Util.IsWSEnabledForCurrentAccount())
                    {
                        checkBoxWSTimeStamp.Checked = false;
                        Util.DisplayNotRegisteredWarning(this);
                    }
                }
            }
        }
        private void PictureBoxSignatureDrawingCanvas_Click(object sender, EventArgs e)
        {
            // The preview dialog is modal and is disposed as soon as it closes.
            using (var preview = new SignDataPreviewDlg(documentToSignPreview))
            {
                preview.ShowDialog(this);
            }
        }
        private void comboEx1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The policy id box follows comboReason's enabled state, not the item selected in this
            // combo.
            textBoxPolicyId.Enabled = comboReason.Enabled;
        }
        private void comboReason_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting index 1 prompts for text through OnCertDlgCustomReason, seeded with the
            // current CustomReason, but only while createCustomReasonText is set and
            // customReasonCreated is false. Non-blank text becomes both Reason and CustomReason.
            // Blank text, null text or a missing callback reverts the selection.
            if (comboReason.SelectedIndex == 1)
            {
                if (createCustomReasonText && !customReasonCreated)
                {
                    string customReason = null;
                    
                    if (Callbacks.OnCertDlgCustomReason != null)
                    {
                        customReason = Callbacks.OnCertDlgCustomReason(CustomReason, this);
                    }
                    else
                    {
                        Logger.Log(@"CertDlg.comboReason_SelectedIndexChanged: Callback OnCertDlgCustomReason nije dostupan.", Logger.Verbosity.DEFAULT);
                    }
                    if (!string.IsNullOrWhiteSpace(customReason))
                    {
                        Reason = CustomReason = customReason;
                    }
                    else
                    {
                        // When the previous index differs from the current one, assigning it
                        // raises this handler again, and that call takes the normal path and
                        // records the index. The next line then stores the same value.
                        comboReason.SelectedIndex = previousReasonIndex;
                        previousReasonIndex = comboReason.SelectedIndex;
                        return;
                    }
                }
            }
            previousReasonIndex = comboReason.SelectedIndex;
            // Reset after each completed selection, so selecting index 1 again prompts again.
            customReasonCreated = false;
        }
        private void listViewEx1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            listViewEx1.ColumnClicked(e);
        }
        private void panel2_SizeChanged(object sender, EventArgs e)
        {
            // Both inner panels keep 5 pixels clear of the outer panel's edge: a width of 400
            // gives them 395.
            var preferredWidth = panel2.Width - 5;
            panelBody.Width = panelVisible.Width = preferredWidth;
        }
        private void certInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Details are shown only for the first selected item, and nothing happens when no item
            // is selected.
            if (listViewEx1.SelectedItems == null || listViewEx1.SelectedItems.Count == 0)
            {
                return;
            }
            var item = listViewEx1.SelectedItems[0];
            if (item == null || item.Tag == null)
            {
                Logger.Log(@"cert null", Logger.Verbosity.DEFAULT);
                Util.ShowMessage(this, Properties.Resources.Error_CertDlg_EmptyTag, Properties.Resources.Error, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            // A certificate tag is shown directly, and a PKCS11CertInfo2 tag is converted to a
            // certificate first; a tag of any other type does nothing.
            if (item.Tag is TElX509Certificate tag)
            {
                Util.DisplaySystemCertInfo(this, tag);
                return;
            }
            else if (item.Tag is PKCS11CertInfo2 hsmCertInfo)
            {
                Util.DisplaySystemCertInfo(this, HSMWebServiceEx.GetTElX509Certificate(hsmCertInfo));
            }
        }
        /// <summary>
        /// The image source is picked in order: first the SignatureOptions path, which is not
        /// checked for existence and is also stored in VisualSignatureImage; then the user's saved
        /// path, but only if that file exists; then the built-in default. Exceptions are only
        /// logged.
        /// </summary>
        void LoadVisualSignatureImageFromFile()
        {
            if (!Options.ShowVisualImagePreview)
            {
                // With the preview switched off, the box is hidden and no image is loaded.
                pictureBoxSigImg.Visible = false;
                return;
            }
            try
            {
                if (SignatureOptions != null
                    && !string.IsNullOrWhiteSpace(SignatureOptions.SignatureImageFilePath))
                {
                    pictureBoxSigImg.ImageLocation = VisualSignatureImage = SignatureOptions.SignatureImageFilePath;
                }
                else if (Common.UserData != null
                    && !string.IsNullOrEmpty(Common.UserData.SigImagePath)
                    && File.Exists(Common.UserData.SigImagePath))
                {
                    pictureBoxSigImg.ImageLocation = Common.UserData.SigImagePath;
                }
                else
                {
                    LoadDefaultSignatureImage();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(@"Err: " + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
        }
        void LoadDefaultSignatureImage()
        {
            // Exceptions are not caught here; the caller, LoadVisualSignatureImageFromFile,
            // catches and logs them.
            using (var stream = Util.GetDefaultSignatureImageResourceStream())
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                if (image != null)
                {
                    // GetThumbnailImage is called with a fixed 128×128 size, so an image that is
                    // not square is stretched. Smaller images are shown as they are. Either way
                    // the picture box gets a copy that needs neither the stream nor this image.
                    if (image.Width > 128 || image.Height > 128)
                    {
                        var thumb = image.GetThumbnailImage(128,
                            128, () => false, IntPtr.Zero);
                        pictureBoxSigImg.Image = thumb != null ? thumb : new Bitmap(image);
                    }
                    else
                    {
                        pictureBoxSigImg.Image = new Bitmap(image);
                    }
                }
            }
        }
        /// <summary>
        /// Ucitava odabranu sliku sa diska i prikazuje je u pictureBoxSigImg, umanjenu na najvise 68 piksela.
        /// </summary>
        /// <param name="imagePath">odabrana slika</param>
        public void ShowVisualSignatureImage(string imagePath)
        {
            // A blank path or a missing file clears the image. An exception, such as one from a
            // file that isn't an image, is only logged and leaves the previous image in place.
            try
            {
                if (!string.IsNullOrWhiteSpace(imagePath))
                {
                    if (File.Exists(imagePath))
                    {
                        using (var stream = File.OpenRead(imagePath))
                        using (var image = System.Drawing.Image.FromStream(stream))
                        {
                            if (image != null)
                            {
                                // Scales the longer side to 68 and keeps the aspect ratio. For
                                // example, 200×100 gives a factor of 0.34 and a size of 68×34. A
                                // square image goes to the else branch and becomes 68×68. Either
                                // way the picture box gets a copy that needs neither the stream
                                // nor this image.
                                if (image.Width > 68 || image.Height > 68)
                                {
                                    var imgScaleFactorX = 68d / Math.Max(image.Width, image.Height);
                                    int width, height;
                                    if (image.Width > image.Height)
                                    {
                                        width = 68;
                                        // The cast truncates: a 1000×333 image gives a factor of
                                        // 0.068 and a height of 22.644, which becomes 22, so the
                                        // size is 68×22.
                                        height = (int)(image.Height * imgScaleFactorX);
                                    }
                                    else
                                    {
                                        height = 68;
                                        width = (int)(image.Width * imgScaleFactorX);
                                    }

                                    // The abort callback always returns false and the callback
                                    // data is IntPtr.Zero, which is what GetThumbnailImage
                                    // requires.
                                    var thumb = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
                                    pictureBoxSigImg.Image = thumb != null ? thumb : new Bitmap(image);
                                }
                                else
                                {
                                    pictureBoxSigImg.Image = new Bitmap(image);
                                }
                            }
                            // Returning inside the using blocks disposes the stream and the image
                            // and skips the clearing below.
                            return;
                        }
                    }
                }
                pictureBoxSigImg.Image = null;
            }
            catch (Exception ex)
            {
                Logger.Log(@"Err: " + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
        }

        private void CertDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger.Log(string.Format(@"CertDlg.CertDlg_FormClosing: CloseReason: {0} DialogResult: {1} canceled: {2}", e.CloseReason, DialogResult, fCanceled), Logger.Verbosity.DEFAULT);

			// The timestamp setting is captured on every close path, including cancel.
			saveTimeStamp = checkBoxWSTimeStamp.GetConf();
            
            // A close by the user (the window's close box) that did not come from the dialog's own
            // cancel path is premature.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // fCanceled is set by buttonDetails_Click before it calls Close, so only a close
                // that didn't come through that path is recorded as premature.
                if (fCanceled == false)
                {
                    WasClosedPrematurely = true;
                    Logger.Log(@"CertDlg.CertDlg_FormClosing: CloseReason is UserClosing", Logger.Verbosity.DEFAULT);
                }
            }
            if (_hashingTask != null)
            {
                Logger.Log(@"CertDlg.CertDlg_FormClosing: _hashingTask != null The document hasing task has been cancelled.", Logger.Verbosity.DEFAULT);
                // Stopping and clearing the hashing task keeps a document hash from running on
                // after the dialog has closed.
                _hashingTask.Terminate();
                _hashingTask = null;
            }
        }

        private void CertDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Log(@"CertDlg.CertDlg_FormClosed", Logger.Verbosity.DEFAULT);
        }

        private void buttonDetails_Click(object sender, EventArgs e)
        {
            // A call to Close from code also reports UserClosing, so fCanceled must be set before
            // it, or FormClosing would set WasClosedPrematurely.
            fCanceled = true;
            DialogResult = DialogResult.None;
            Close();
        }
        private void buttonUseSelected_Click(object sender, EventArgs e)
        {
            // The flag is set before the refresh, and the type filter is widened to All, so the
            // reload lists every certificate type; the handler is called with null arguments.
            lastClickOnUseBestSuitableCert = true;
            Options.CertType = CertificateType.All;
            buttonRefresh_Click(null, null);
        }
        private void listViewEx1_MouseDown(object sender, MouseEventArgs e)
        {

        }
        private void contextMenuStripListViewEx1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Only the details item is handled; the menu closes first, then the info handler runs
            // for the current selection.
            if (e.ClickedItem.Equals(toolStripMenuItemShowCertificateDetailsInfo))
            {
                contextMenuStripListViewEx1.Close();
                certInfoToolStripMenuItem_Click(null, null);
            }
        }
    }
}
