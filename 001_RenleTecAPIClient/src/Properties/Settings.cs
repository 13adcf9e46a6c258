/*
 * Exposes read-only, application-scoped string settings through one shared Default instance. They
 * hold the service base URL used when a caller gives none, and the namespace URIs that element
 * checks compare against. Each property looks up its value by name through the settings base
 * class, which supplies the attribute default when configuration holds no override.
 */
namespace RenleTec.API.Client.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized, and
        /// every caller reaches this same wrapper through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://1.api.sheetservice.example/")]
        public string DefaultRenleTecURL {
            get {
                // The cast assumes the stored value is a string, and the value is compared
                // elsewhere by exact text.
                return ((string)(this["DefaultRenleTecURL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.w3.org/2005/Atom")]
        public string AtomNS {
            get {
                return ((string)(this["AtomNS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.renletec.com/schemas/2007")]
        public string RenleTecNS {
            get {
                return ((string)(this["RenleTecNS"]));
            }
        }

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("http://a9.com/-/spec/opensearch/1.1/")]
		public string OpenSearchNS
		{
			get
			{
				return ((string)(this["OpenSearchNS"]));
			}
		}
    }
}
