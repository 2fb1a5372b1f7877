namespace LANNOLOR.Welrilio.MapView {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("40000")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int MapDisplayAllowedCountMax {
            get {
                return ((int)(this["MapDisplayAllowedCountMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int MapDisplayAllowedCountMin {
            get {
                return ((int)(this["MapDisplayAllowedCountMin"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.30")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDisplayThresholdScale {
            get {
                return ((double)(this["MapDisplayThresholdScale"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel1 {
            get {
                return ((double)(this["MapDataExtentScaleLevel1"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel2 {
            get {
                return ((double)(this["MapDataExtentScaleLevel2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel3 {
            get {
                return ((double)(this["MapDataExtentScaleLevel3"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel4 {
            get {
                return ((double)(this["MapDataExtentScaleLevel4"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel5 {
            get {
                return ((double)(this["MapDataExtentScaleLevel5"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapDataExtentScaleLevel6 {
            get {
                return ((double)(this["MapDataExtentScaleLevel6"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.85")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapExtentThresholdFadingLevel1 {
            get {
                return ((double)(this["MapExtentThresholdFadingLevel1"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.7")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapExtentThresholdFadingLevel2 {
            get {
                return ((double)(this["MapExtentThresholdFadingLevel2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapExtentThresholdFadingLevel3 {
            get {
                return ((double)(this["MapExtentThresholdFadingLevel3"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.25")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public double MapExtentThresholdFadingLevel4 {
            get {
                return ((double)(this["MapExtentThresholdFadingLevel4"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int MapZoomOutMinDisplayCount {
            get {
                return ((int)(this["MapZoomOutMinDisplayCount"]));
            }
        }
    }
}
