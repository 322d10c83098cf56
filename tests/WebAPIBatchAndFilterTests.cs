/*
 * Checks how a batch task's settings pass to the tasks that are read inside it, and how a
 * certificate filter is parsed and applied. Batch builds batch data from XML whose input names a
 * temporary path. Tasks are then built with that batch as their last constructor argument. Filter
 * wraps attribute and child text in a certificateFilter element, and the theories break one rule
 * at a time against the test certificates.
 */
using System.IO;
using LTDClient.Core.CustomUrlScheme.WebAPI;
using Xunit;
using static LTDClient.Core.Tests.WebAPITaskTests;

namespace LTDClient.Core.Tests
{
    public class WebAPIBatchAndFilterTests
    {
        /// <summary>
        /// Only the path is used and no file is created, since nothing here reads the list.
        /// </summary>
        private static WebAPIBatchData Batch(string body) =>
            (WebAPIBatchData)Read("batch", Input(Path.Combine(Path.GetTempPath(), "batch.xml")) + body);

        [Fact]
        public void BatchTaskHoldsItsSettingsAndHandsThemToItsTasks()
        {
            // CertificateKind '3' is read as QualifiedSeal, mode 'perBatch' as FirstOnly_AskUser
            // and 'BATCHBASED' as BatchBased, as the asserts below expect.
            var batch = Batch("<timestamp url='http://tsa.test' required='true'/><certificate id='BATCHCERT' substituteallowed='true'/>"
                + "<reason>Batch reason</reason><locality>Split</locality><noGUI/><noMessageBox/><certificateFilter CertificateKind='3'/>"
                + "<confirmation mode='perBatch'/><pinCache mode='BATCHBASED'/><field/><visualText>Signed by</visualText>"
                + "<visualParams page='1' x='10'/><image type='none'/>");
            Assert.Equal(WebAPIData.IOType.Local, batch.InputType);
            Assert.Equal("http://tsa.test", batch.TSParams.Url);
            Assert.Equal("BATCHCERT", batch.SigningCertID);
            Assert.Equal("Batch reason", batch.Reason);
            Assert.Equal("Split", batch.Locality);
            Assert.True(batch.NoGUIRequested);
            Assert.True(batch.NoGUICompliant);
            Assert.False(batch.MessagesAllowed);
            Assert.Equal(CertDlg.CertDlgOptions.CertificateType.QualifiedSeal, batch.CertificateFilter.CertificateType);
            Assert.Equal(eBatchConfirmationMode.FirstOnly_AskUser, batch.ConfirmationMode);
            Assert.Equal(ePinCacheMode.BatchBased, batch.PinCacheMode);
            Assert.True(batch.PinCacheModeExplicit);
            Assert.True(batch.SignEmptyField);
            Assert.Equal("Signed by", batch.VisualTextData.Text);
            Assert.Equal("10", batch.VisualParams.Values["x"]);
            Assert.Equal(WebAPIVisualData.eImageType.None, batch.ImageType);
            // There is no <cache/> element, so the batch is not cached.
            Assert.False(batch.Cached);

            var task = (WebAPISignData)new WebAPITask(Xml("<task type='sign'>" + Input("/tmp/a.pdf")
                + "<timestamp url='http://own.test'/><certificate id='OWN'/><reason>Own</reason><locality>Own</locality></task>"), false, true, batch).Data;
            // Where the batch sets a value it wins over the task's own: the timestamp,
            // certificate, reason and locality come from the batch, and the timestamp parameters
            // and the filter are the very same objects.
            Assert.True(task.IsPartOfBatch);
            Assert.Same(batch.TSParams, task.TSParams);
            Assert.Equal("BATCHCERT", task.SigningCertID);
            Assert.True(task.SubstituteCertificateAllowed);
            Assert.Equal("Batch reason", task.Reason);
            Assert.Equal("Split", task.Locality);
            Assert.Same(batch.CertificateFilter, task.CertificateFilter);
            // The task has no <noGUI/> or <noMessageBox/> of its own, yet it inherits both from
            // the batch.
            Assert.False(task.MessagesAllowed);
            Assert.True(task.NoGUIRequested);
        }

        [Fact]
        public void BatchWithoutSettingsLeavesTheTaskItsOwn()
        {
            var batch = Batch("<confirmation/><cache/>");
            // A confirmation element without a mode gives FirstOnly_UseFirst; with no pinCache
            // element the mode stays InstanceBased and is not marked explicit.
            Assert.Equal(eBatchConfirmationMode.FirstOnly_UseFirst, batch.ConfirmationMode);
            Assert.Equal(ePinCacheMode.InstanceBased, batch.PinCacheMode);
            Assert.False(batch.PinCacheModeExplicit);
            Assert.True(batch.Cached);

            var task = (WebAPISignData)new WebAPITask(Xml("<task type='sign'>" + Input("/tmp/a.pdf")
                + "<timestamp url='http://own.test'/><reason>Own</reason><noGUI/><noMessageBox/></task>"), false, true, batch).Data;
            Assert.Equal("http://own.test", task.TSParams.Url);
            Assert.Equal("Own", task.Reason);
            // The task's <noMessageBox/> still turns messages off, but its <noGUI/> alone does not
            // request no-GUI mode inside a batch that lacks it.
            Assert.False(task.MessagesAllowed);
            Assert.False(task.NoGUIRequested);
        }

        /// <summary>
        /// The argument must close the start tag itself, so Filter("&gt;") builds an empty filter.
        /// </summary>
        private static WebAPICertificateFilter Filter(string xml) => new WebAPICertificateFilter(Xml("<certificateFilter " + xml + "</certificateFilter>"));

        [Fact]
        public void CertificateFilterAcceptsACertificateMeetingEveryRule()
        {
            var ana = TestCerts.El("ana");
            // The serial number is taken from the same certificate, so that rule always matches
            // 'ana'.
            var filter = Filter("CertificateKind='QualifiedSigning' HSMAllowed='false'><Subject C='hr' CN='ana' GN='AN' SN='tes' L='zag' O='org one' OU='UNIT'/>"
                + "<Issuer CN='test ca' O='Trust'/><Serial>" + TestCerts.X509("ana").SerialNumber + "</Serial>");
            Assert.False(filter.HSMAllowed);
            Assert.True(filter.EvaluateCertificate(ana));
            // A null certificate is rejected.
            Assert.False(filter.EvaluateCertificate(null));
            // An empty filter has no detailed text.
            Assert.Equal("", Filter(">").GetAsDetailedText());
        }

        [Theory]
        [InlineData("CertificateKind='3'>")]
        [InlineData("CertificateKind='1'>", "self")]
        [InlineData("><Subject C='H'/>")]
        [InlineData("><Subject CN='bob'/>")]
        [InlineData("><Subject GN='Bo'/>")]
        [InlineData("><Subject SN='Smith'/>")]
        [InlineData("><Subject L='Split'/>")]
        [InlineData("><Subject O='Org Two'/>")]
        [InlineData("><Subject OU='Other'/>")]
        [InlineData("><Issuer CN='Other CA'/>")]
        [InlineData("><Issuer C='SI'/>", "plain")]
        [InlineData("><Serial>0a</Serial>")]
        public void CertificateFilterRejectsACertificateFailingOneRule(string xml, string cert = "ana")
        {
            // Each row sets a single rule that the named certificate fails; rows without a second
            // value use 'ana'.
            Assert.False(Filter(xml).EvaluateCertificate(TestCerts.El(cert)));
        }

        [Theory]
        [InlineData("Public", CertDlg.CertDlgOptions.CertificateType.Public)]
        [InlineData("public", CertDlg.CertDlgOptions.CertificateType.All)]
        [InlineData("2", CertDlg.CertDlgOptions.CertificateType.QualifiedSigning)]
        [InlineData("QualifiedSeal", CertDlg.CertDlgOptions.CertificateType.QualifiedSeal)]
        public void CertificateKindIsReadByCodeOrName(string kind, CertDlg.CertDlgOptions.CertificateType type)
        {
            Assert.Equal(type, Filter("CertificateKind='" + kind + "'>").CertificateType);
        }
    }
}
