/*
 * Drives the certificate chooser CertDlg through its controls over the certificate stores that
 * CertificateTests.Stores prepares, raising control events through the Dialogs helpers and passing
 * Answering one handler for each window that a step opens. The assertions read the results back
 * from the list rows, the states of the controls and the dialog's properties. Common.UserData is
 * shared static state, so every test that sets it puts it back to null in a finally block. The
 * last test runs Example.Program.Main on task files and checks the response that it writes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LTDClient.Core.ClassExtensions;
using LTDClient.Core.Windows;
using SBX509;
using Xunit;
using static LTDClient.Core.CertDlg.CertDlgOptions;
using static LTDClient.Core.Tests.Dialogs;

namespace LTDClient.Core.Tests
{
    public class CertDlgTests
    {
        /// <summary>
        /// Fails at once when the test stores could not be prepared; Show opens the dialog without
        /// blocking, so the test can drive its controls directly, and null options fall back to the
        /// defaults.
        /// </summary>
        private static CertDlg Open(CertDlg.CertDlgOptions options = null)
        {
            Assert.True(CertificateTests.Stores.Value);
            var dlg = new CertDlg(options ?? new CertDlg.CertDlgOptions());
            dlg.Show();
            return dlg;
        }

        private static ListViewEx List(CertDlg dlg) => Get<ListViewEx>(dlg, "listViewEx1");

        /// <summary>
        /// First-column texts in the order of the Items collection; the sorting test relies on that
        /// order following the sort.
        /// </summary>
        private static string[] Subjects(CertDlg dlg) => List(dlg).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        [Fact]
        public void OpensWithTheSuitableCertificatesOfTheStore()
        {
            using (var dlg = Open())
            {
                // Single fails when the name is missing or listed twice; the row's Tag must carry
                // the certificate, which is compared here by its DER bytes.
                var row = List(dlg).Items.Cast<ListViewItem>().Single(i => i.Text == "Ana Test");
                Assert.Equal("Test CA", row.SubItems[1].Text);
                Assert.Equal(TestCerts.El("ana").CertificateBinary, ((TElX509Certificate)row.Tag).CertificateBinary);
                Assert.DoesNotContain("Plain User", Subjects(dlg));

                // Emptying the list first proves that Refresh reads the store again instead of
                // keeping the old rows.
                List(dlg).Items.Clear();
                Get<Button>(dlg, "buttonRefresh").PerformClick();
                Assert.Contains("Ana Test", Subjects(dlg));
            }
        }

        [Fact]
        public void ColumnClickSortsAndUseBestSuitableShowsAll()
        {
            // A qualified seal filter that also allows a missing private key, self-signed
            // certificates and any store; Ana Test must still not pass it.
            using (var dlg = Open(new CertDlg.CertDlgOptions { CertType = CertificateType.QualifiedSeal,
                SuitabilityOptions = CertSuitabilityOptions.AllowMissingPrivateKey | CertSuitabilityOptions.AllowSelfSigned | CertSuitabilityOptions.AllowAnyStore }))
            {
                Assert.DoesNotContain("Ana Test", Subjects(dlg));
                // Clicking buttonUseSelected is expected to switch CertType to All, which brings
                // in the Test CA row.
                Get<Button>(dlg, "buttonUseSelected").PerformClick();
                Assert.Equal(CertificateType.All, dlg.Options.CertType);
                Assert.Contains("Test CA", Subjects(dlg));

                // The first click on column 0 must give ascending order; OrderBy with the default
                // string comparer uses the current culture, as string.Compare in ListViewEx's
                // comparer does, so the two orders agree.
                Raise(List(dlg), "OnColumnClick", new ColumnClickEventArgs(0));
                var sorted = Subjects(dlg);
                Assert.Equal(sorted.OrderBy(s => s).ToArray(), sorted);
                // ListViewEx.ColumnClicked handles a repeated column by flipping Descending on its
                // comparer and sorting again, so the rows must come back in exactly the reverse
                // order.
                Raise(List(dlg), "OnColumnClick", new ColumnClickEventArgs(0));
                Assert.Equal(Enumerable.Reverse(sorted).ToArray(), Subjects(dlg));
            }
        }

        [Fact]
        public void ImportAsksForAFileAndItsPassword()
        {
            var p12 = TestCerts.P12("seal", "right");
            // Types the PKCS#12 path into the first combo box of the file window whose text is
            // empty, then presses Open.
            Action<Form> chooseFile = form =>
            {
                All(form).OfType<ComboBox>().First(c => c.Text == "").Text = p12;
                Click(form, "Open");
            };
            using (var dlg = Open())
            {
                // The handlers answer the file window, then the password prompt with the wrong
                // password, then the error message; the last window's text must report the failed
                // MAC check, and nothing may be imported.
                var texts = Answering(() => Get<Button>(dlg, "buttonImport").PerformClick(),
                    chooseFile, form => { All(form).OfType<TextBox>().Single().Text = "wrong"; Click(form, "OK"); }, form => Click(form, "OK"));
                Assert.Contains("Invalid MAC", texts.Last());
                Assert.DoesNotContain("Org One Seal", Subjects(dlg));

                Answering(() => Get<Button>(dlg, "buttonImport").PerformClick(),
                    chooseFile, form => { All(form).OfType<TextBox>().Single().Text = "right"; Click(form, "OK"); });
                Assert.Contains("Org One Seal", Subjects(dlg));
            }
        }

        [Fact]
        public void ImportCallbackThatImportedOnlyRefreshes()
        {
            using (var dlg = Open())
            {
                // An OnImportCert callback takes over the import: Cancel must leave the emptied
                // list as it is, while OK must refresh it from the store.
                dlg.Callbacks.OnImportCert = d => DialogResult.Cancel;
                List(dlg).Items.Clear();
                Answering(() => Get<Button>(dlg, "buttonImport").PerformClick());
                Assert.Empty(Subjects(dlg));

                dlg.Callbacks.OnImportCert = d => DialogResult.OK;
                Answering(() => Get<Button>(dlg, "buttonImport").PerformClick());
                Assert.Contains("Ana Test", Subjects(dlg));
            }
        }

        [Fact]
        public void ImageCheckBoxEnablesThePickerUnlessTheImageIsLocked()
        {
            using (var dlg = Open(new CertDlg.CertDlgOptions { ShowVisualImagePreview = true, AllowImageChange = true }))
            {
                Get<CheckBox>(dlg, "checkBoxImg").Checked = true;
                Assert.True(Get<Button>(dlg, "buttonSigImageFileSelect").Enabled);
                Assert.True(Get<CheckBox>(dlg, "checkBoxSigDisableImg").Enabled);
                Assert.True(Get<PictureBox>(dlg, "pictureBoxSigImg").Enabled);
                Assert.NotNull(Get<PictureBox>(dlg, "pictureBoxSigImg").Image);

                // Unchecking and then checking again is needed because setting Checked to the
                // value it already has raises no CheckedChanged, so the lock would never reach the
                // controls.
                dlg.TEMPORARY_API_PARAMETER_lockedSigImage = true;
                dlg.Options.AllowImageChange = false;
                Get<CheckBox>(dlg, "checkBoxImg").Checked = false;
                Get<CheckBox>(dlg, "checkBoxImg").Checked = true;
                Assert.False(Get<Button>(dlg, "buttonSigImageFileSelect").Enabled);
                Assert.False(Get<PictureBox>(dlg, "pictureBoxSigImg").Enabled);
            }
        }

        [Fact]
        public void PreviewImageComesFromTheOptionsThenTheUserThenTheDefault()
        {
            // A 200 by 100 PNG, so that the scaled preview further down can be checked against its
            // 2:1 ratio.
            var image = WebAPIIOTests.TempFile("sig.png");
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(image, ImageFormat.Png);
            }
            var options = new CertDlg.CertDlgOptions { ShowVisualImagePreview = true };
            var dlg = new CertDlg(options) { SignatureOptions = new CertDlg.SignatureImageOptions { SignatureImageFilePath = image } };
            dlg.Show();
            Assert.Equal(image, Get<PictureBox>(dlg, "pictureBoxSigImg").ImageLocation);
            Assert.Equal(image, dlg.VisualSignatureImage);
            dlg.Close();

            // Common.UserData is static and shared, so it is reset in finally for the tests that
            // follow.
            Common.UserData = new CurrentUserData { SigImagePath = image };
            try
            {
                using (dlg = Open(options))
                {
                    Assert.Equal(image, Get<PictureBox>(dlg, "pictureBoxSigImg").ImageLocation);
                    dlg.ShowVisualSignatureImage(image);
                    // The 200 by 100 image must appear at 68 by 34, which keeps its 2:1 ratio; a
                    // path to no file must then clear the image instead of throwing.
                    Assert.Equal(new Size(68, 34), Get<PictureBox>(dlg, "pictureBoxSigImg").Image.Size);
                    dlg.ShowVisualSignatureImage(image + ".missing");
                    Assert.Null(Get<PictureBox>(dlg, "pictureBoxSigImg").Image);
                }
            }
            finally
            {
                Common.UserData = null;
            }
            using (dlg = Open(new CertDlg.CertDlgOptions()))
            {
                Assert.False(Get<PictureBox>(dlg, "pictureBoxSigImg").Visible);
            }
        }

        [Fact]
        public void TimestampBoxNeedsASubscriptionAndASignedInAccount()
        {
            using (var dlg = Open(new CertDlg.CertDlgOptions { TimeStampRequired = true }))
            {
                Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked = true;
                Assert.True(Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked);
            }
            using (var dlg = Open())
            {
                // Under default options and with Common.UserData unset, checking the box must show
                // exactly one message and leave the box unchecked.
                var texts = Answering(() => Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked = true, form => Click(form, "OK"));
                Assert.False(Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked);
                Assert.Single(texts);

                // A signed-in account with a subscription mode passes that mode to
                // OnCheckValidSubscription; the box stays checked only when the callback returns
                // true.
                Common.UserData = new CurrentUserData { Type = CurrentUserData.LoginType.LoginSofa, SignerSubscriptionMode = "basic" };
                try
                {
                    string asked = null;
                    dlg.Callbacks.OnCheckValidSubscription = (mode, timestamp, d) => { asked = mode; return false; };
                    Answering(() => Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked = true);
                    Assert.Equal("basic", asked);
                    Assert.False(Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked);

                    dlg.Callbacks.OnCheckValidSubscription = (mode, timestamp, d) => true;
                    Answering(() => Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked = true);
                    Assert.True(Get<CheckBox>(dlg, "checkBoxWSTimeStamp").Checked);
                }
                finally
                {
                    Common.UserData = null;
                }
            }
        }

        [Fact]
        public void CustomReasonIsAskedForWhenItsEntryIsChosen()
        {
            using (var dlg = Open())
            {
                var combo = Get<ComboBox>(dlg, "comboReason");
                // Without a custom reason callback, choosing entry 1 must fall back to entry 0.
                combo.SelectedIndex = 0;
                combo.SelectedIndex = 1;
                Assert.Equal(0, combo.SelectedIndex);

                dlg.CustomReason = "Earlier";
                // The callback receives the previous CustomReason, and its answer becomes both
                // Reason and CustomReason.
                dlg.Callbacks.OnCertDlgCustomReason = (previous, d) => previous == "Earlier" ? "Reviewed" : null;
                combo.SelectedIndex = 1;
                Assert.Equal(1, combo.SelectedIndex);
                Assert.Equal("Reviewed", dlg.Reason);
                Assert.Equal("Reviewed", dlg.CustomReason);

                combo.SelectedIndex = 0;
                // An answer of a single space counts as no reason, so the selection returns to
                // entry 0.
                dlg.Callbacks.OnCertDlgCustomReason = (previous, d) => " ";
                combo.SelectedIndex = 1;
                Assert.Equal(0, combo.SelectedIndex);

                combo.Enabled = false;
                Get<ComboBox>(dlg, "comboEx1").SelectedIndex = 1;
                Assert.False(Get<TextBox>(dlg, "textBoxPolicyId").Enabled);
            }
        }

        [Fact]
        public void DetailsOfARowAndThePreviewOpenInTheirWindows()
        {
            using (var dlg = Open())
            {
                var menuItem = Get<ToolStripMenuItem>(dlg, "toolStripMenuItemShowCertificateDetailsInfo");
                // Raises the context menu's ItemClicked event with the details item, so the
                // details window opens for the current selection.
                var showDetails = new Action(() => Raise(Get<ContextMenuStrip>(dlg, "contextMenuStripListViewEx1"), "OnItemClicked",
                    new ToolStripItemClickedEventArgs(menuItem)));
                List(dlg).Items.Cast<ListViewItem>().First(i => i.Text == "Ana Test").Selected = true;
                Assert.Contains("Ana Test", Answering(showDetails, form => Click(form, "OK")).Single());

                // A row without a Tag becomes the only selected row, so asking for details must
                // report the empty-tag error instead of showing a certificate.
                List(dlg).Items.Insert(0, new ListViewItem("no certificate")).Selected = true;
                List(dlg).Items.Cast<ListViewItem>().First(i => i.Text == "Ana Test").Selected = false;
                Assert.Contains(Properties.Resources.Error_CertDlg_EmptyTag, Answering(showDetails, form => Click(form, "OK")).Single());

                // SignDataPreviewDlg puts the document's path in its label, so the preview window
                // opened by clicking the canvas must contain that path.
                dlg.documentToSignPreview = new CustomUrlScheme.WebAPI.WebAPIFileInput("/tmp/in.pdf", "in.pdf");
                var preview = Answering(() => Raise(Get<PictureBox>(dlg, "pictureBoxSignatureDrawingCanvas"), "OnClick", EventArgs.Empty),
                    form => { Assert.IsType<SignDataPreviewDlg>(form); Click(form, "OK"); });
                Assert.Contains("/tmp/in.pdf", preview.Single());
            }
        }

        [Fact]
        public void ClosingTellsHowTheDialogWasLeft()
        {
            var dlg = new CertDlg(new CertDlg.CertDlgOptions());
            // ShowDialog blocks, so the row is selected and OK is pressed from inside the handler
            // for the dialog itself.
            Answering(() => Assert.Equal(DialogResult.OK, dlg.ShowDialog()), form =>
            {
                List(dlg).Items.Cast<ListViewItem>().First(i => i.Text == "Ana Test").Selected = true;
                Get<Button>(dlg, "buttonOK").PerformClick();
            });
            Assert.Equal("Ana Test", dlg.SelectedCertificate.SubjectName.CommonName);

            dlg = new CertDlg(new CertDlg.CertDlgOptions());
            // The task ends only when its token is cancelled, so finishing within five seconds
            // proves that closing the dialog cancels the hashing; the field must be cleared
            // afterwards.
            var hashing = new CertDlg.HashingTask(token => token.WaitHandle.WaitOne());
            dlg._hashingTask = hashing;
            Answering(() => dlg.ShowDialog(), form => form.Close());
            Assert.True(dlg.WasClosedPrematurely);
            Assert.True(hashing.Task.Wait(5000));
            Assert.Null(dlg._hashingTask);

            dlg = new CertDlg(new CertDlg.CertDlgOptions());
            Answering(() => dlg.ShowDialog(), form => Get<Button>(dlg, "buttonDetails").PerformClick());
            Assert.False(dlg.WasClosedPrematurely);
        }
        [Fact]
        public void ExampleWritesTheChosenCertificateToTheTaskOutput()
        {
            Assert.True(CertificateTests.Stores.Value);
            var output = WebAPIIOTests.TempFile("response.xml");
            var status = WebAPIIOTests.TempFile("status.txt");
            var task = WebAPIIOTests.TempFile("task.xml", System.Text.Encoding.UTF8.GetBytes("<task type='choosecert'><output type='local'>"
                + WebAPITaskTests.B64(output) + "</output><statusReceiver type='local'>" + WebAPITaskTests.B64(status) + "</statusReceiver></task>"));
            // Main runs the whole example flow, and the handler answers the CertDlg it opens by
            // choosing Ana Test.
            Answering(() => Example.Program.Main(new[] { task }), form =>
            {
                List((CertDlg)form).Items.Cast<ListViewItem>().First(i => i.Text == "Ana Test").Selected = true;
                Click(form, "OK");
            });
            var response = WebAPITaskTests.Xml(File.ReadAllText(output));
            Assert.Equal("OK", response.GetAttribute("Result"));
            // The response must carry OK and the certificate ID that CreateCertificateID gives for
            // the same test certificate, and the status file must hold OK.
            Assert.Equal(TestCerts.El("ana").CreateCertificateID(), response["CertID"].InnerText);
            Assert.Equal("OK", File.ReadAllText(status));

            // This task asks for JSON and filters on a common name that no test certificate has,
            // so the list opens empty; closing the dialog must then give a Cancel result with a
            // null certificate and a null ID.
            File.WriteAllText(task, "<task type='choosecert'><output type='local'>" + WebAPITaskTests.B64(output) + "</output>"
                + "<ChooseCertProperties outputFormat='JSON'/><certificateFilter><Subject CN='nobody'/></certificateFilter></task>");
            Answering(() => Example.Program.Main(new[] { task }), form =>
            {
                Assert.Empty(List((CertDlg)form).Items);
                form.Close();
            });
            Assert.Equal("{\"Result\":\"Cancel\",\"Certificate\":null,\"CertID\":null}", File.ReadAllText(output));
        }
    }
}
