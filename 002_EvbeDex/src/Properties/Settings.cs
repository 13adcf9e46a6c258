/*
 * Typed access to the add-in's settings through a single synchronised instance. Each getter reads
 * the settings store by a key string equal to its property name and casts the result. Most
 * settings are application-scoped and read-only at run time, with default values given in their
 * attributes; only EditGridAuthKey is user-scoped and can be set.
 */
namespace EvbeDex.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads go through
        /// one lock.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller shares this one instance, so a value set here is seen by all.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// A value in the configuration file takes precedence over the default in the attribute.
        /// The key string must match the property name exactly, or the lookup fails.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/")]
        public string EditGridURL {
            get {
                return ((string)(this["EditGridURL"]));
            }
        }
        
        /// <summary>
        /// The address used for secure connections, kept apart from EditGridURL.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/")]
        public string EditGridSslURL {
            get {
                return ((string)(this["EditGridSslURL"]));
            }
        }
        
        /// <summary>
        /// Each endpoint, EditGrid, Eventd and version checking, has a login and password setting
        /// beside its URL.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EditGridURLLogin {
            get {
                return ((string)(this["EditGridURLLogin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EditGridURLPassword {
            get {
                return ((string)(this["EditGridURLPassword"]));
            }
        }
        
        /// <summary>
        /// The address of the event service.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/eventd/")]
        public string EventdURL {
            get {
                return ((string)(this["EventdURL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EventdURLLogin {
            get {
                return ((string)(this["EventdURLLogin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EventdURLPassword {
            get {
                return ((string)(this["EventdURLPassword"]));
            }
        }
        
        /// <summary>
        /// The address checked for the latest version of the add-in.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/version.txt")]
        public string VersionCheckingURL {
            get {
                return ((string)(this["VersionCheckingURL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VersionCheckingLogin {
            get {
                return ((string)(this["VersionCheckingLogin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VersionCheckingPassword {
            get {
                return ((string)(this["VersionCheckingPassword"]));
            }
        }
        
        /// <summary>
        /// A fixed application key; it has no setter, like every application-scoped setting here.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EvbeDex")]
        public string EditGridAppKey {
            get {
                return ((string)(this["EditGridAppKey"]));
            }
        }
        
        /// <summary>
        /// The lower-case name is the key itself, so renaming the property means renaming the key
        /// string too.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0")]
        public string versionNumber {
            get {
                return ((string)(this["versionNumber"]));
            }
        }
        
        /// <summary>
        /// The address of the online documentation.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/documentation.html")]
        public string documentationURL {
            get {
                return ((string)(this["documentationURL"]));
            }
        }
        
        /// <summary>
        /// The settings store converts the text default to a bool, so the cast succeeds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProxyUseIESettings {
            get {
                return ((bool)(this["ProxyUseIESettings"]));
            }
        }
        
        /// <summary>
        /// The only user-scoped setting, so each Windows user keeps a separate value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EditGridAuthKey {
            get {
                return ((string)(this["EditGridAuthKey"]));
            }
            // Setting it changes only the in-memory value, which persists only when Save is called
            // on the settings.
            set {
                this["EditGridAuthKey"] = value;
            }
        }
    }
}
