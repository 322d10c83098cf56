/*
 * Exercises where sign and batch data get their input and deliver their results: downloads from a
 * TestServer, local files, copying or uploading the signed output, and writing the status. Signed
 * builds sign data as if signing had succeeded, so Finish and WriteStatus can be checked without
 * signing anything. The batch tests read a four-entry list from a file or a URL and go through it
 * with Walk, using the same GetNextTask, GetCurrentTaskData and ReleaseTask sequence a caller
 * uses, while counting the batch's events. Changes to the registry and to Common.UserData are
 * undone in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using Microsoft.Win32;
using SBCustomCertStorage;
using Xunit;
using static LTDClient.Core.Tests.WebAPITaskTests;

namespace LTDClient.Core.Tests
{
    public class WebAPIIOTests
    {
        /// <summary>
        /// These bytes are served and written throughout, and the tests compare outputs with them
        /// byte for byte.
        /// </summary>
        private static readonly byte[] Document = Encoding.ASCII.GetBytes("%PDF-1.4 test document");

        internal static string TempFile(string name, byte[] content = null)
        {
            // A fresh directory per call keeps the file name exactly as given, so two files with
            // the same name never collide.
            var dir = Path.Combine(Path.GetTempPath(), "ltdclient-io-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // With no content only the path is returned, and the code under test creates the file.
            if (content != null)
            {
                File.WriteAllBytes(path, content);
            }
            return path;
        }

        /// <summary>
        /// The value is Base64 of UTF-8 like the other task elements, and the I/O type goes in the
        /// attribute.
        /// </summary>
        private static string Element(string name, string value, string type) => $"<{name} type='{type}'>{B64(value)}</{name}>";

        private static TestServer Ok() => new TestServer(r => (200, Document, "application/pdf"));

        [Fact]
        public void UrlInputIsDownloadedAndPrepared()
        {
            using (var server = Ok())
            {
                // Reading with loadDataImmediately set to true fetches the URL at once; the query
                // string does not reach the prepared name, which the test expects to be 'doc.pdf'.
                var data = (WebAPISignData)Read("sign", Input(server.Url + "docs/doc.pdf?v=1", "type='url'"), true);
                Assert.Equal(Document.Length, data.DataLength);
                Assert.Equal("application/pdf", data.InputContentType);
                var request = server.Requests.Single();
                Assert.Equal("GET", request.Method);
                // The download carries the app's user agent and the data's ID.
                Assert.Equal(Common.AppUserAgent, request.Headers["User-Agent"]);
                Assert.Equal(data.ID, request.Headers["X-LTDC-ID"]);

                Assert.True(data.PrepareForProcessing().Success);
                Assert.True(data.IsPrepared());
                Assert.Equal("doc.pdf", data.PreparedLocalDocument.Name);
                Assert.Equal(Document, File.ReadAllBytes(data.PreparedLocalDocument.Path));
            }
        }

        [Fact]
        public void FailedDownloadIsReportedByThePreparation()
        {
            using (var server = new TestServer(r => (404, new byte[0], "text/plain")))
            {
                var data = (WebAPISignData)Read("sign", Input(server.Url + "missing.pdf", "type='url'"), true);
                // A 404 leaves no data, and only the preparation reports the failure.
                Assert.Equal(0, data.DataLength);
                Assert.False(data.PrepareForProcessing().Success);
            }
        }

        [Fact]
        public void LocalInputIsPreparedWhereItIs()
        {
            var path = TempFile("local.pdf", Document);
            var data = (WebAPISignData)Read("sign", Input(path), true);
            // A local file counts as prepared without a call to PrepareForProcessing, and its path
            // is kept as given.
            Assert.True(data.IsPrepared());
            Assert.Equal(path, data.PreparedLocalDocument.Path);
            Assert.Equal("local.pdf", data.PreparedLocalDocument.Name);
        }

        private static WebAPISignData Signed(string body)
        {
            var data = (WebAPISignData)Read("sign", Input("/tmp/in.pdf") + body);
            // Setting a signed file and an OK result lets Finish deliver an output without any
            // signing.
            data.SignedOutputFile = TempFile("signed.pdf", Document);
            data.SigLogInfo.DetailedResult = WebAPIDetailedResult.OK;
            return data;
        }

        [Fact]
        public void FinishCopiesTheOutputAndWritesTheStatusLocally()
        {
            var output = TempFile("out.pdf");
            var status = TempFile("status.txt");
            var data = Signed(Element("output", output, "local") + Element("statusReceiver", status, "local"));

            Assert.True(data.Finish(null));
            Assert.Equal(Document, File.ReadAllBytes(output));
            // The status text is the name of the result.
            Assert.Equal("OK", File.ReadAllText(status));
            Assert.Equal(output, data.SigLogInfo.OutputFilePath);

            // With no output the user chooses where to save; a cancelled choice is no success.
            var unsaved = Signed(Element("statusReceiver", status, "local"));
            // Dialogs.Answering runs Finish while clicking Cancel on the save dialog that Finish
            // opens; the same status file is then overwritten.
            Dialogs.Answering(() => unsaved.Finish(null), form => Dialogs.Click(form, "Cancel"));
            Assert.Equal("SaveDialogCanceled", File.ReadAllText(status));
        }

        [Fact]
        public void FinishUploadsTheOutputAndTheStatus()
        {
            using (var server = Ok())
            {
                var data = Signed(Element("output", server.Url + "out", "url") + Element("statusReceiver", server.Url + "status", "url"));

                Assert.True(data.Finish(null));
                var requests = server.Requests.ToArray();
                // The output is uploaded before the status, both as PUT requests to the given
                // paths.
                Assert.Equal(new[] { "PUT /out", "PUT /status" }, requests.Select(r => r.Method + " " + r.Path));
                Assert.Equal(Document, requests[0].Body);
                Assert.Equal(data.ID, requests[0].Headers["X-LTDC-ID"]);
                Assert.Equal("OK", Encoding.UTF8.GetString(requests[1].Body));
                // The status upload names the input document in X-LTDC-DOC, and both uploads carry
                // the data's ID.
                Assert.Equal("/tmp/in.pdf", requests[1].Headers["X-LTDC-DOC"]);
                Assert.Equal(data.ID, requests[1].Headers["X-LTDC-ID"]);

                // The signed-in user's name goes with the status only to the trusted host.
                Common.UserData = new CurrentUserData { Type = CurrentUserData.LoginType.Login602ID, UserName = "ana" };
                try
                {
                    // Only WriteStatus runs, so the last request is the status sent to the test
                    // server while the output points at the Common.HWEI_URL_PREFIX address; no
                    // Remote-User header is expected.
                    Signed(Element("output", Common.HWEI_URL_PREFIX + "out", "url") + Element("statusReceiver", server.Url + "status", "url")).WriteStatus();
                    Assert.Null(server.Requests.Last().Headers["Remote-User"]);
                }
                finally
                {
                    // Common.UserData is static, so it is cleared whatever the asserts did.
                    Common.UserData = null;
                }
            }
        }

        [Fact]
        public void UploadAnswered499EndsTheBatchWithoutDialogs()
        {
            // Only the output upload gets 499; the status upload still succeeds.
            using (var server = new TestServer(r => (r.Path == "/out" ? 499 : 200, new byte[0], "text/plain")))
            {
                var data = Signed("<noGUI/>" + Element("output", server.Url + "out", "url") + Element("statusReceiver", server.Url + "status", "url"));
                // A signing certificate chain together with the output makes the no-GUI task
                // compliant, which the next assert checks.
                var chain = new TElMemoryCertStorage();
                chain.Add(TestCerts.El("self"), false);
                data.UpdateSigningCertificateChain(chain);
                Assert.True(data.NoGUICompliant);

                Assert.False(data.Finish(null));
                Assert.Equal(499, data.UploadStatusCode);
                Assert.True(data.ShouldTerminateBatch);
                Assert.True(data.HasResult(WebAPIDetailedResult.FailedToUploadSignedDocument));
                // The failure reaches the status receiver by its name.
                Assert.Equal("FailedToUploadSignedDocument", Encoding.UTF8.GetString(server.Requests.Last().Body));
            }
        }

        [Fact]
        public void FinishAsyncUploadsWhileItsOwnerWaits()
        {
            using (var server = Ok())
            using (var owner = new FormWithWait())
            {
                var data = Signed(Element("output", server.Url + "out", "url"));
                bool called = false;
                // The wait cursor is on as soon as FinishAsync returns, and the callback comes
                // later.
                data.FinishAsync(owner, null, () => called = true);
                Assert.True(owner.UseWaitCursor);
                // Pumps the message queue for up to 200 rounds of 25 ms, about 5 s, so that work
                // posted to this thread can run.
                for (int i = 0; i < 200 && !called; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(25);
                }
                Assert.True(called);
                Assert.False(owner.UseWaitCursor);
                Assert.Equal("PUT /out", server.Requests.Select(r => r.Method + " " + r.Path).Single());
            }
        }

        [Fact]
        public void GlobalTimeoutComesFromTheRegistry()
        {
            try
            {
                // With only the user key set, the sign task reads 300.
                Registry.SetValue(Constants.Registry.Keys.User.SIGNER, "Timeout", 300);
                Assert.Equal(300, Read("sign", Input("/tmp/a.pdf")).GetTimeout());
                Registry.SetValue(Constants.Registry.Keys.Machine.SIGNER, "Timeout", 700);
                // With both keys set, the batch reads 700, the value under the machine key.
                var batch = (WebAPIBatchData)Read("batch", Input("/tmp/list.xml"));
                Assert.Equal(700, batch.GetTimeout());
                Registry.SetValue(Constants.Registry.Keys.Machine.SIGNER, "Timeout", 300);
                // The machine value is set back to 300, yet a task read within the batch still
                // reports the batch's 700.
                var task = new WebAPITask(Xml("<task type='sign'>" + Input("/tmp/a.pdf") + "</task>"), false, true, batch);
                Assert.Equal(700, task.Data.GetTimeout());

                using (var server = new TestServer(r => { Thread.Sleep(1500); return (200, Document, "application/pdf"); }))
                {
                    // Both keys now hold 300 and the handler waits 1500 ms before answering, so
                    // the preparation is expected to fail with a WebException.
                    var slow = (WebAPISignData)Read("sign", Input(server.Url + "slow.pdf"), true);
                    Assert.IsType<WebException>(slow.PrepareForProcessing().Error);
                }
            }
            finally
            {
                // Passing false means a missing tree raises no error.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\LTDClient", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\LTDClient", false);
            }
        }
        /// <summary>
        /// Of the four entries, the choosecert one has neither an input nor an output; the tests
        /// below expect only the three documents to become tasks.
        /// </summary>
        private static readonly string BatchList = "<batch><execute type='sign'>" + Input("/tmp/one.pdf") + "</execute>"
            + "<execute type='visual'>" + Input("/tmp/two.pdf") + "</execute><execute type='choosecert'/>"
            + "<execute type='sign'>" + Input("/tmp/three.pdf") + "</execute></batch>";

        /// <summary>
        /// Walks the batch as its caller does, giving each task the next result; returns the
        /// inputs of the tasks in the order they came.
        /// </summary>
        private static string[] Walk(WebAPIBatchData batch, params WebAPIDetailedResult[] results)
        {
            var inputs = new System.Collections.Generic.List<string>();
            // The loop stops when GetNextTask returns null; results needs at least one entry per
            // task, or the indexing fails.
            for (int i = 0; batch.GetNextTask() != null; i++)
            {
                var data = batch.GetCurrentTaskData();
                inputs.Add(data.Input);
                data.SigLogInfo.DetailedResult = results[i];
                // Each result is set before its task is released.
                batch.ReleaseTask();
            }
            return inputs.ToArray();
        }

        [Fact]
        public void BatchRunsEachTaskOfItsListInOrder()
        {
            var batch = (WebAPIBatchData)Read("batch", Input(TempFile("list.xml", Encoding.UTF8.GetBytes(BatchList))));
            int obtained = 0, loadingStarted = 0, loadingEnded = 0, downloaded = 0;
            batch.OnBatchInputXMLObtained = () => obtained++;
            batch.OnTaskLoadingStart = (sender, data) => loadingStarted++;
            batch.OnTaskLoadingEnd = (sender, data) => loadingEnded++;
            batch.OnTaskDownloaded += (sender, task) => downloaded++;

            batch.DownloadInput();
            Assert.Equal(3, batch.TotalTaskCount);
            Assert.Equal(new[] { "/tmp/one.pdf", "/tmp/two.pdf", "/tmp/three.pdf" },
                Walk(batch, WebAPIDetailedResult.OK, WebAPIDetailedResult.OK, WebAPIDetailedResult.OK));
            Assert.Equal(WebAPIDetailedResult.BatchResultDone, batch.GetOverallResult());
            // The list-obtained and download events fire once for the whole batch, and the loading
            // events once per task.
            Assert.Equal(new[] { 1, 3, 3, 1 }, new[] { obtained, loadingStarted, loadingEnded, downloaded });
        }

        [Fact]
        public void CachedBatchFromAUrlWithFewerTasksThanItsQueue()
        {
            using (var server = new TestServer(r => (200, Encoding.UTF8.GetBytes(BatchList), "text/xml")))
            {
                var batch = (WebAPIBatchData)Read("batch", Input(server.Url + "list.xml") + "<cache/>");
                // DownloadInput runs off the test thread and must finish within 10 s.
                var download = System.Threading.Tasks.Task.Run(() => batch.DownloadInput());
                Assert.True(download.Wait(10000));
                Assert.Equal(3, Walk(batch, WebAPIDetailedResult.OK, WebAPIDetailedResult.SaveDialogCanceled, WebAPIDetailedResult.OK).Length);
                // One SaveDialogCanceled among the OK results makes the overall result
                // BatchResultDoneWithErrors.
                Assert.Equal(WebAPIDetailedResult.BatchResultDoneWithErrors, batch.GetOverallResult());
            }

            // A task released while the list still downloads leaves the others in their order.
            var released = (WebAPIBatchData)Read("batch", Input(TempFile("list.xml", Encoding.UTF8.GetBytes(BatchList))) + "<cache/>");
            string first = null;
            System.Threading.Tasks.Task release = null;
            // When the second task starts loading, another thread takes the first task and
            // releases it, and this handler waits up to 1 s for that to happen.
            released.OnTaskLoadingStart = (sender, data) =>
            {
                if (data.Input == "/tmp/two.pdf")
                {
                    release = System.Threading.Tasks.Task.Run(() => { first = released.GetNextTask().Data.Input; released.ReleaseTask(); });
                    release.Wait(1000);
                }
            };
            released.DownloadInput();
            Assert.True(release.Wait(10000));
            // The task taken early is one.pdf, and the walk then yields the other two in list
            // order.
            Assert.Equal(new[] { "/tmp/one.pdf", "/tmp/two.pdf", "/tmp/three.pdf" },
                new[] { first }.Concat(Walk(released, WebAPIDetailedResult.OK, WebAPIDetailedResult.OK)));
        }

        [Fact]
        public void CancelProcessingStopsTheDownloads()
        {
            var batch = (WebAPIBatchData)Read("batch", Input(TempFile("list.xml", Encoding.UTF8.GetBytes(BatchList))) + "<cache/>");
            int loaded = 0;
            // Cancelling in the first loading-end handler stops any later task from loading, so
            // the count stays at 1.
            batch.OnTaskLoadingEnd = (sender, data) => { loaded++; batch.CancelProcessing(); };
            batch.DownloadInput();
            Assert.True(batch.Cancelled);
            Assert.Equal(1, loaded);
        }

        [Fact]
        public void BatchImageIsCopiedOrDownloaded()
        {
            var image = TempFile("sig.png", Document);
            using (var server = new TestServer(r => r.Path == "/sig.png" ? (200, Document, "image/png") : (404, new byte[0], "text/plain")))
            {
                // Both the 'local' and the upper-case 'URL' types give a local file with the same
                // bytes.
                foreach (var (type, source) in new[] { ("local", image), ("URL", server.Url + "sig.png") })
                {
                    var batch = (WebAPIBatchData)Read("batch", Input("/tmp/list.xml") + Element("image", source, type));
                    Assert.Equal(Document, File.ReadAllBytes(batch.GetProcessedImageLocalFile()));
                }
                // A missing local file or a 404 answer gives no image file.
                foreach (var (type, source) in new[] { ("local", image + ".missing"), ("url", server.Url + "missing.png") })
                {
                    var batch = (WebAPIBatchData)Read("batch", Input("/tmp/list.xml") + Element("image", source, type));
                    Assert.Null(batch.GetProcessedImageLocalFile());
                }
            }
        }
    }
}
