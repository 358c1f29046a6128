namespace torneTec.SystemDesk.Components.SimulatorControl.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Silent")]
        public string LevelOfNotificationDetail {
            get {
                return ((string)(this["LevelOfNotificationDetail"]));
            }
            set {
                this["LevelOfNotificationDetail"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public uint DataLoggerBufferSize {
            get {
                return ((uint)(this["DataLoggerBufferSize"]));
            }
            set {
                this["DataLoggerBufferSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public uint NumberOfOldResults {
            get {
                return ((uint)(this["NumberOfOldResults"]));
            }
            set {
                this["NumberOfOldResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool KeepAllResults {
            get {
                return ((bool)(this["KeepAllResults"]));
            }
            set {
                this["KeepAllResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RealTimeSimulation {
            get {
                return ((bool)(this["RealTimeSimulation"]));
            }
            set {
                this["RealTimeSimulation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double RealTimePlotterWindow {
            get {
                return ((double)(this["RealTimePlotterWindow"]));
            }
            set {
                this["RealTimePlotterWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GenerateBusLog {
            get {
                return ((bool)(this["GenerateBusLog"]));
            }
            set {
                this["GenerateBusLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GenerateSimulationLog {
            get {
                return ((bool)(this["GenerateSimulationLog"]));
            }
            set {
                this["GenerateSimulationLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double RealTimeAccelerationFactor {
            get {
                return ((double)(this["RealTimeAccelerationFactor"]));
            }
            set {
                this["RealTimeAccelerationFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double StepTime {
            get {
                return ((double)(this["StepTime"]));
            }
            set {
                this["StepTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AttachDebuggerAtSimulationStart {
            get {
                return ((bool)(this["AttachDebuggerAtSimulationStart"]));
            }
            set {
                this["AttachDebuggerAtSimulationStart"] = value;
            }
        }
    }
}
