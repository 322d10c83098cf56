namespace LTDClient.Core.Properties {
    using A;

    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        public Settings() {
        }
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://hsm.vendor.example/hsm/default.asmx")]
        public string Signer_Core_HSMService_HSMWebService {
            get {
                return ((string)(this[cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119627)]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://forms.vendor.example/soap/signerInfo.php")]
        public string Signer_Core_FormFlowSignerInfoService_SignerInfo {
            get {
                return ((string)(this[cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119700)]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting {
            get {
                return ((string)(this[cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119797)]));
            }
            set {
                this[cdf737f97909ca679823dea3805220f8d.c08f9929d101551add6612a6850e54c32(119797)] = value;
            }
        }
    }
}
