using System.Linq;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Class for the simulation preferences.
    /// </summary>
    internal class SimulationPreferences
    {
        #region private variables

        /// <summary>
        /// The enable logging default value.
        /// </summary>
        private const bool enableLoggingDefault = true;
        /// <summary>
        /// The data logger buffer size default value.
        /// </summary>
        private const uint dataLoggerBufferSizeDefault = 100;
        /// <summary>
        /// The number of old simulation results default value.
        /// </summary>
        private const uint numberOfOldSimulationResultsDefault = 10;
        /// <summary>
        /// The keep all old results default value.
        /// </summary>
        private const bool keepAllOldResultsDefault = true;
        /// <summary>
        /// The real time simulation default value.
        /// </summary>
        private const bool realTimeSimulationDefault = false;
        /// <summary>
        /// The real time acceleration factor default value.
        /// </summary>
        private const double realTimeAccelerationFactorDefault = 1.0;
        /// <summary>
        /// The real time plotter plotter window default value.
        /// </summary>
        private const double realTimePlotterWindowDefault = 2.0;
        /// <summary>
        /// The BUS Message Log default value.
        /// </summary>
        private const bool generateBusMessageLogDefault = false;
        /// <summary>
        /// The Step Time default value.
        /// </summary>
        private const double stepTimeDefault = 0.0;
        /// <summary>
        /// The generic instance for the singleton design pattern.
        /// </summary>
        private static SimulationPreferences simulatorPreferencesInstance;
        /// <summary>
        /// The settings type of torneTec.SystemDesk.Components.SimulatorControl.Properties.
        /// </summary>
        private torneTec.SystemDesk.Components.SimulatorControl.Properties.Settings settings;
        /// <summary>
        /// The Property EnableLogging.
        /// </summary>
        private bool enableLogging;
        /// <summary>
        /// The Property DataLoggerBufferSize.
        /// </summary>
        private uint dataLoggerBufferSize;
        /// <summary>
        /// The Property RealTimeSimulation.
        /// </summary>
        private bool realTimeSimulation;
        /// <summary>
        /// The Property RealTimeAccelerationFactor.
        /// </summary>
        private double realTimeAccelerationFactor;
        /// <summary>
        /// The Property RealTimePlotterWindow.
        /// </summary>
        private double realTimePlotterWindow;
        /// <summary>
        /// The Property StepTime.
        /// </summary>
        private double stepTime;
        /// <summary>
        /// The Property NumberOfOldSimulationResults.
        /// </summary>
        private uint numberOfOldSimulationResults;
        /// <summary>
        /// The Property KeepAllOldResults.
        /// </summary>
        private bool keepAllOldResults;
        /// <summary>
        /// Define if the bus message log should be generated.
        /// </summary>
        private bool generateBusMessageLog;
        /// <summary>
        /// The Property DefaultHostPcCompiler.
        /// </summary>
        private string defaultHostPcCompiler;
        /// <summary>
        /// The Property AttachDebuggerAtSimulationStart.
        /// </summary>
        private bool attachDebuggerAtSimulationStart;


        #endregion


        /// <summary>
        /// Prevents a default instance of the simulator preferences class from being created. This is a singleton class.
        /// </summary>
        private SimulationPreferences()
        {
            // Settings load before the instance is published, so no reader sees unloaded fields.
            LoadSettings();
            simulatorPreferencesInstance = this;
        }

        /// <summary>
        /// Gets the instance of the SimulatorPreferences class.
        /// this is a SingleTon class.
        /// </summary>
        /// <returns>A reference to the SimulatorPreferences object.</returns>
        internal static SimulationPreferences Instance
        {
            // The constructor stores itself in the static field, so the object returned by new
            // here is the one later calls get. There is no locking, so two threads arriving at
            // once could each create one.
            get
            {
                if (simulatorPreferencesInstance == null)
                {
                    return new SimulationPreferences();
                }
                return simulatorPreferencesInstance;
            }
        }

        /// <summary>
        /// Gets all available boards.
        /// </summary>
        /// <returns>List of the string for the available boards.</returns>
        internal static System.Collections.Generic.List<string> BoardList()
        {
            // Cast throws if the TSM list holds anything other than TsmInformation. Boards are not
            // de-duplicated, so a board with several compilers appears more than once.
            return SystemBuilderAccess.SystemBuilderInstance.AvailableTsmList.Cast<torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities.TsmInformation>()
                .Select(currenTsmInfo => currenTsmInfo.TargetBoard).ToList();
        }

        /// <summary>
        /// Gets available compilers of a specific board.
        /// </summary>
        /// <param name="board">The specific board</param>
        /// <returns>List of string for all available compilers.</returns>
        internal static System.Collections.Generic.List<string> CompilerList(string board)
        {
            // Equals is ordinal and case-sensitive, and it throws if a TargetBoard is null.
            return SystemBuilderAccess.SystemBuilderInstance.AvailableTsmList.Cast<torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities.TsmInformation>()
                .Where(currentTsmInfo => currentTsmInfo.TargetBoard.Equals(board))
                .Select(currentTsmInfo => currentTsmInfo.CompilerUserName).ToList();
        }
        #region Property of the PreferenceControl
        /// <summary>
        /// Gets or sets the default host pc compiler.
        /// </summary>
        /// <returns>The actual default host pc compiler.</returns>
        internal static string DefaultHostPcCompiler
        {
            // Not loaded from or saved to the settings file; it is computed lazily from the
            // default TSM on first read and then kept for the session.
            get { return Instance.defaultHostPcCompiler ?? (Instance.defaultHostPcCompiler = DefaultHostPcCompilerDefault); }
            set { Instance.defaultHostPcCompiler = value; }
        }

        /// <summary>
        /// Gets the default host pc compiler default.
        /// </summary>
        /// <returns>The default host pc compiler.</returns>
        internal static string DefaultHostPcCompilerDefault
        {
            get
            {
                 // Empty when there is no default TSM; otherwise the format is "Name (Version)".
                 string defaultHostPcCompilerDefault = string.Empty;
                 if (SystemBuilderAccess.SystemBuilderInstance.DefaultTsm != null)
                 {
                     defaultHostPcCompilerDefault = SystemBuilderAccess.SystemBuilderInstance.DefaultTsm.CompilerName + " (" +
                                                    SystemBuilderAccess.SystemBuilderInstance.DefaultTsm.CompilerVersion + ")";
                 }
                 return defaultHostPcCompilerDefault;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether logging is enabled for the simulator.
        /// </summary>
        /// <returns>True if the logging is true.</returns>
        internal static bool EnableLogging
        {
            get { return Instance.enableLogging; }
            set { Instance.enableLogging = value; }
        }

        /// <summary>
        /// Gets the enable logging default value.
        /// </summary>
        /// <value>True if the default value for the EnableLogging is true.</value>
        internal static bool EnableLoggingDefault
        {
            get
            {
                return enableLoggingDefault;
            }
        }

        /// <summary>
        /// Gets or sets the data logger buffer size for the simulation.
        /// </summary>
        internal static uint DataLoggerBufferSize
        {
            get { return Instance.dataLoggerBufferSize; }
            set
            {
                Instance.dataLoggerBufferSize = value;

            }
        }

        /// <summary>
        /// Gets the data logger buffer size default value.
        /// </summary>
        /// <value>The default value for the DataLoggerBufferSize.</value>
        internal static uint DataLoggerBufferSizeDefault
        {
            get
            {
                return dataLoggerBufferSizeDefault;
            }
        }

        /// <summary>
        /// Gets or sets the max number of old simulation results to keep.
        /// </summary>
        internal static uint NumberOfOldSimulationResults
        {
            get { return Instance.numberOfOldSimulationResults; }
            set
            {
                Instance.numberOfOldSimulationResults = value;
            }
        }

        /// <summary>
        /// Gets the number of old simulation results default value.
        /// </summary>
        /// <value>The default value for the NumberOfOldSimulationResults.</value>
        internal static uint NumberOfOldSimulationResultsDefault
        {
            get
            {
                return numberOfOldSimulationResultsDefault;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if we should keep all old results.
        /// </summary>
        internal static bool KeepAllOldResults
        {
            get { return Instance.keepAllOldResults; }
            set
            {
                Instance.keepAllOldResults = value;
            }
        }

        /// <summary>
        /// Gets the keep all old results default.
        /// </summary>
        /// <returns>True if the default value for the KeepAllOldResults is true.</returns>
        internal static bool KeepAllOldResultsDefault
        {
            get
            {
                return keepAllOldResultsDefault;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating weather the real time behaviour has to be simulated or not.
        /// </summary>
        internal static bool RealTimeSimulation
        {
            get { return Instance.realTimeSimulation; }
            set
            {
                Instance.realTimeSimulation = value;
            }
        }

        /// <summary>
        /// Gets the real time simulation default.
        /// </summary>
        /// <returns>True if the default value for the RealTimeSimulation is true.</returns>
        internal static bool RealTimeSimulationDefault
        {
            get
            {
                return realTimeSimulationDefault;
            }
        }

        /// <summary>
        /// Gets or sets the real time acceleration factor.
        /// </summary>
        internal static double RealTimeAccelerationFactor
        {
            get { return Instance.realTimeAccelerationFactor; }
            set
            {
                Instance.realTimeAccelerationFactor = value;
            }
        }

        /// <summary>
        /// Gets the real time acceleration factor default.
        /// </summary>
        /// <value>The real time acceleration factor default.</value>
        internal static double RealTimeAccelerationFactorDefault
        {
            get
            {
                return realTimeAccelerationFactorDefault;
            }
        }

        /// <summary>
        /// Gets or sets the real time plotter window.
        /// </summary>
        internal static double RealTimePlotterWindow
        {
            get { return Instance.realTimePlotterWindow; }
            set
            {
                Instance.realTimePlotterWindow = value;
            }
        }

        /// <summary>
        /// Gets the real time plotter window default.
        /// </summary>
        /// <value>The real time plotter window default.</value>
        internal static double RealTimePlotterWindowDefault
        {
            get
            {
                return realTimePlotterWindowDefault;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bus message log is generated
        /// </summary>
        internal static bool GenerateBusMessageLog
        {
            get { return Instance.generateBusMessageLog; }
            set { Instance.generateBusMessageLog = value; }
        }

        /// <summary>
        /// Gets the generate bus message log default value.
        /// </summary>
        /// <value>True if the default value for the GenerateBusMessageLog is true.</value>
        internal static bool GenerateBusMessageLogDefault
        {
            get { return generateBusMessageLogDefault; }
        }

        /// <summary>
        /// Gets or sets the Variable Step-Size 
        /// </summary>
        internal static double StepTime
        {
            get { return Instance.stepTime; }
            set { Instance.stepTime = value; }
        }

        /// <summary>
        /// Gets the step time default value.
        /// </summary>
        /// <value>The default value for the StepTime.</value>
        internal static double StepTimeDefault
        {
            get
            {
                return stepTimeDefault;
            }
        }

        /// <summary>
        /// Gets or sets the attaching the debugger at simulation start.
        /// </summary>
        /// <value>The attaching of the debugger.</value>
        internal static bool AttachDebuggerAtSimulationStart
        {
            get { return Instance.attachDebuggerAtSimulationStart; }
            set { Instance.attachDebuggerAtSimulationStart = value; }
        }

        /// <summary>
        /// Get the attaching debugger at simulation start property default.
        /// </summary>
        /// <value>True if the default value for the AttachDebuggerAtSimulationStart is true.</value>
        public static bool AttachDebuggerAtSimulationStartDefault
        {
            get { return attachDebuggerAtSimulationStartDefault; }
        }
        private const bool attachDebuggerAtSimulationStartDefault = false;
       
        #endregion

        #region Public Methods
        
        
        /// <summary>
        /// Persists the simulation preferences in user specific configuration file.
        /// </summary>
        internal static void SaveSettings()
        {
            // Save settings in user scope
            torneTec.SystemDesk.Components.SimulatorControl.Properties.Settings settings = Instance.settings;
            // The host compiler is not written here, so it never survives a restart.
            settings.GenerateSimulationLog = Instance.enableLogging;
            settings.DataLoggerBufferSize = Instance.dataLoggerBufferSize;
            settings.NumberOfOldResults = Instance.numberOfOldSimulationResults;
            settings.KeepAllResults = Instance.keepAllOldResults;
            settings.RealTimeSimulation = Instance.realTimeSimulation;
            settings.RealTimeAccelerationFactor = Instance.realTimeAccelerationFactor;
            settings.RealTimePlotterWindow = Instance.realTimePlotterWindow;
            settings.GenerateBusLog = Instance.generateBusMessageLog;
            settings.StepTime = Instance.stepTime;
            settings.AttachDebuggerAtSimulationStart = Instance.attachDebuggerAtSimulationStart;
            // The values go to the user scope through the shared Settings.Default instance.
            settings.Save();
        }

        /// <summary>
        /// Sets the default values for the simulation preferences or reset the defaults.
        /// </summary>
        internal static void SetDefaultValues()
        {
            // Reset happens in memory only; nothing is persisted until SaveSettings is called.
            SimulationPreferences instance = Instance;
            instance.defaultHostPcCompiler = DefaultHostPcCompilerDefault;
            instance.enableLogging = SimulationPreferences.enableLoggingDefault;
            instance.dataLoggerBufferSize = SimulationPreferences.dataLoggerBufferSizeDefault;
            instance.numberOfOldSimulationResults = SimulationPreferences.numberOfOldSimulationResultsDefault;
            instance.keepAllOldResults = SimulationPreferences.keepAllOldResultsDefault;
            instance.realTimeSimulation = SimulationPreferences.realTimeSimulationDefault;
            instance.realTimeAccelerationFactor = SimulationPreferences.realTimeAccelerationFactorDefault;
            instance.realTimePlotterWindow = SimulationPreferences.realTimePlotterWindowDefault;
            instance.attachDebuggerAtSimulationStart = attachDebuggerAtSimulationStartDefault;
            instance.generateBusMessageLog = generateBusMessageLogDefault;
            instance.stepTime = stepTimeDefault;
        }

       
        #endregion

        #region Private methods

        /// <summary>
        /// Loads the torneTec.SystemDesk.Components.SimulatorControl.Properties settings. 
        /// </summary>
        private void LoadSettings()
        {
            // Settings.Default is shared by the whole application, so later saves write through
            // this same object.
            settings = torneTec.SystemDesk.Components.SimulatorControl.Properties.Settings.Default;
            enableLogging = settings.GenerateSimulationLog;
            dataLoggerBufferSize = settings.DataLoggerBufferSize;
            numberOfOldSimulationResults = settings.NumberOfOldResults;
            keepAllOldResults = settings.KeepAllResults;
            realTimeSimulation = settings.RealTimeSimulation;
            realTimeAccelerationFactor = settings.RealTimeAccelerationFactor;
            realTimePlotterWindow = settings.RealTimePlotterWindow;
            generateBusMessageLog = settings.GenerateBusLog;
            stepTime = settings.StepTime;
            attachDebuggerAtSimulationStart = settings.AttachDebuggerAtSimulationStart;
        }

        #endregion
    }
}
