namespace LTDClient.Core.Properties {
    using A;

    public partial class Resources {
        
        public static string Warning_Document_NoPages {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(115969), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Document_NotPDF {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116018), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentFresh_Close {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116065), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentFresh_Exit {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116120), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentFresh_Logout {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116173), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentFresh_Open {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116230), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentModified_Close {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116283), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentModified_Exit {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116344), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentModified_Logout {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116403), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_DocumentModified_Open {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116466), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Export_DisplayOutput_Detail {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116525), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_FAC_DocumentUpload_Threshold {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116596), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_FormFlow_OrganizationHasNoRmsId {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116669), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_ISDS_AttachmentLimitExceeded {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116748), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_ISDS_PasswordExpiration {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116821), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_LocalZFO_ZippedForm {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116884), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Login_Busy {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116939), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_LoginRequired {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(116976), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_OperationInProgress {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117019), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_PostSignum_CertificateNotImported {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117074), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_PostSignum_Renewal_PrivateKeyMissing {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117157), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Print_UnsupportedCopiesAmount {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117246), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_ProfileCertDoesntMatchWebAPICertFilter {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117321), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Proxy_EmptyURL {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117414), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_RemoveSignatures_Detail {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117459), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Scan_NoData {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117522), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Sett_TSA_NotSet {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117561), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Sett_WS_NotSet {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117608), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignatureBreach {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117653), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignatureConfigFile_InvalidArea {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117700), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignatureRemove {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117779), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignatureReport_Encrypted {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117826), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignedDocumentRemove {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117893), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateExpired {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(117950), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SigningProfile_CertificateNotYetValid {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118033), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_SignMaster_Request_CertIssued {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118124), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_StoredLogin_AliasExists {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118199), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_TimestampingProfileNotAllowedForCurrentAction {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118262), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_Trial_Expired {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118369), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_VisualizationNotAvailableForSelectedCertificate {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118412), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSBusy {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118523), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118552), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_Action {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118597), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_Secusign_Action {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118656), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Warning_WSNotAvailable_URL {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118733), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Downloading_BatchList {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118786), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Downloading_Document {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118843), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Opening_Document {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118898), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPI_Uploading_Document {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118945), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_C {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(118996), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_CN {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119047), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_GN {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119100), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_Issuer {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119153), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_L {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119214), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_O {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119265), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_OU {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119316), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_SerialNumber {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119369), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_SN {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119442), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebAPICertFilter_Detail_Subject {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119495), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WebArchive_Language {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119558), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string WS_Language {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119597), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString(cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119620), cb5eb87e9d82705d87dd99215887993cd);
            }
        }
    }
}
