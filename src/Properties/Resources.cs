namespace LTDClient.Core.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part of the generated resource class that holds its resource manager and the texts of
    /// Resources.resx.
    /// </summary>
    public partial class Resources {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo cb5eb87e9d82705d87dd99215887993cd;
        
        public static ResourceManager ResourceManager {
            get {
                return resourceMan ??= new ResourceManager("LTDClient.Core.Properties.Resources", typeof(Resources).Assembly);
            }
        }
        
        public static string CertProperties_Storage_HSM {
            get {
                return ResourceManager.GetString("CertProperties_Storage_HSM", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertProperties_Storage_Token {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Token", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string CertProperties_Storage_Windows {
            get {
                return ResourceManager.GetString("CertProperties_Storage_Windows", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_CertDlg_EmptyTag {
            get {
                return ResourceManager.GetString("Error_CertDlg_EmptyTag", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Data_Upload {
            get {
                return ResourceManager.GetString("Error_Data_Upload", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_DocumentUpload_BatchNotActive {
            get {
                return ResourceManager.GetString("Error_DocumentUpload_BatchNotActive", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Document_Upload {
            get {
                return ResourceManager.GetString("Error_Document_Upload", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_Import {
            get {
                return ResourceManager.GetString("Error_Import", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SaveToDestination_Extended {
            get {
                return ResourceManager.GetString("Error_SaveToDestination_Extended", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_SaveToDestination_Path {
            get {
                return ResourceManager.GetString("Error_SaveToDestination_Path", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_WebAPI_CertificateNotFound_SelectDifferent_SingleDocument {
            get {
                return ResourceManager.GetString("Error_WebAPI_CertificateNotFound_SelectDifferent_SingleDocument", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_WebAPI_CertificateNotFound_SelectDifferent_WholeBatch {
            get {
                return ResourceManager.GetString("Error_WebAPI_CertificateNotFound_SelectDifferent_WholeBatch", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_WebAPI_NoGUICompliance_OutputNotSet {
            get {
                return ResourceManager.GetString("Error_WebAPI_NoGUICompliance_OutputNotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Error_WebAPI_NoGUICompliance_SigningCertificateNotSet {
            get {
                return ResourceManager.GetString("Error_WebAPI_NoGUICompliance_SigningCertificateNotSet", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_All {
            get {
                return ResourceManager.GetString("FileDialog_All", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_PKCS12 {
            get {
                return ResourceManager.GetString("FileDialog_PKCS12", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_Title_Open_SelectCertificate {
            get {
                return ResourceManager.GetString("FileDialog_Title_Open_SelectCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string FileDialog_Title_SaveAs {
            get {
                return ResourceManager.GetString("FileDialog_Title_SaveAs", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_AuthMode_602Key {
            get {
                return ResourceManager.GetString("HSM_AuthMode_602Key", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string HSM_AuthMode_PIN {
            get {
                return ResourceManager.GetString("HSM_AuthMode_PIN", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string NotAQualifiedCertificate {
            get {
                return ResourceManager.GetString("NotAQualifiedCertificate", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Seal {
            get {
                return ResourceManager.GetString("QualifiedCertType_Seal", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Sign {
            get {
                return ResourceManager.GetString("QualifiedCertType_Sign", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string QualifiedCertType_Web {
            get {
                return ResourceManager.GetString("QualifiedCertType_Web", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
        
        public static string Unknown_Masculinum {
            get {
                return ResourceManager.GetString("Unknown_Masculinum", cb5eb87e9d82705d87dd99215887993cd);
            }
        }
    }
}
