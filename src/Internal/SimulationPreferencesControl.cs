/*
 * Provides a settings page for simulator preferences: it copies values from the static
 * SimulationPreferences into private fields, shows them through a BindingSource whose data source
 * is the control itself, and writes them back only when Apply runs. Initialize has to run before
 * the page shows useful values, because it points the binding source at this instance. Until then
 * the binding source holds only the type the designer set. Edits reach the public properties
 * through data binding, except for two check boxes that are read and written directly. Each change
 * handler sets or clears PreferencesModified on the IPreference passed to the constructor.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
  using System;
  using System.Windows.Forms;
  using torneTec.SystemDesk.Components;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Overrides the ConfigurationBaseControl members Initialize, Ok, Apply, Cancel, CanClose and
  /// Help. The public properties below serve as targets for the bindings created in
  /// InitializeComponent.
  /// </summary>
  internal class SimulationPreferencesControl : ConfigurationBaseControl
  {
    /// <summary>
    /// Holds the object whose PreferencesModified flag Initialize, Apply and every change handler
    /// write; nothing in this class reads that flag back.
    /// </summary>
    private readonly IPreference rpPreferenceManager;

    /// <summary>
    /// The manager is stored first because the change handlers wired up in InitializeComponent all
    /// dereference it.
    /// </summary>
    public SimulationPreferencesControl(string controlTitle, IPreference rpPreferenceManager)
      : base(controlTitle)
    {
      this.rpPreferenceManager = rpPreferenceManager;
      this.InitializeComponent();

      this.HelpButtonEnabled = true;
    }

#region IConfigurationComponentControl implementations

    /// <summary>
    /// Loads the stored preferences into the backing fields, then attaches the binding source to
    /// this instance so the bound controls can read them.
    /// </summary>
    public override void Initialize()
    {
      this.dataLoggerBufferSize = SimulationPreferences.DataLoggerBufferSize;
      this.numberOfOldResults = SimulationPreferences.NumberOfOldSimulationResults;
      this.keepAllResults = SimulationPreferences.KeepAllOldResults;
      this.realTimePlotterWindow = SimulationPreferences.RealTimePlotterWindow;
      this.generateBusMessageLog = SimulationPreferences.GenerateBusMessageLog;
      this.singleStepTime = SimulationPreferences.StepTime;
      this.realTimeAccelerationFactor = SimulationPreferences.RealTimeAccelerationFactor;
      this.attachDebuggerAtSimulationStart = SimulationPreferences.AttachDebuggerAtSimulationStart;

      // Replaces the type set by the designer with this instance; the bindings have no object to
      // read until this line, so the fields assigned above become visible only now.
      this.simulatorPreferencesBindingSource.DataSource = this;
      // Sets the two unbound check boxes and refreshes the bindings; if realTimeSimulationCheckBox
      // changes value, checkBox_CheckedChanged runs and updates the real-time text boxes.
      this.UpdateControl();

      // Removes error icons left from earlier edits and rebinds the provider to the binding
      // source, which now holds this instance.
      this.errorProvider.Clear();
      this.errorProvider.UpdateBinding();

      // Binding and UpdateControl above change text box contents. That raises TextChanged, which
      // runs OnValueChanged and sets this flag, so it is cleared only after them.
      this.rpPreferenceManager.PreferencesModified = false;
    }

    /// <summary>
    /// Commits exactly as Apply does.
    /// </summary>
    public override void Ok()
    {
      this.Apply();
    }

    /// <summary>
    /// Copies the check box states and the backing fields into SimulationPreferences and persists
    /// them. Text that failed to parse never reached a field, so the field's last accepted value is
    /// the one saved.
    /// </summary>
    public override void Apply()
    {
      // These two check boxes have no data binding, so their Checked values are read here directly
      // rather than from a field.
      SimulationPreferences.EnableLogging = this.debugFileCheckBox.Checked;
      SimulationPreferences.RealTimeSimulation = this.realTimeSimulationCheckBox.Checked;
      SimulationPreferences.RealTimePlotterWindow = this.realTimePlotterWindow;
      SimulationPreferences.RealTimeAccelerationFactor = this.realTimeAccelerationFactor;
      SimulationPreferences.StepTime = this.singleStepTime;
      SimulationPreferences.DataLoggerBufferSize = this.dataLoggerBufferSize;
      SimulationPreferences.NumberOfOldSimulationResults = this.numberOfOldResults;
      SimulationPreferences.KeepAllOldResults = this.keepAllResults;
      SimulationPreferences.GenerateBusMessageLog = this.generateBusMessageLog;
      SimulationPreferences.AttachDebuggerAtSimulationStart = this.attachDebuggerAtSimulationStart;

      // Saving comes before the flag is cleared, so if SaveSettings throws, the page stays marked
      // as modified.
      SimulationPreferences.SaveSettings();
      this.rpPreferenceManager.PreferencesModified = false;
    }

    /// <summary>
    /// Edits live only in this control's fields and check boxes until Apply copies them, so not
    /// calling Apply already discards them.
    /// </summary>
    public override void Cancel()
    {
      // not needed
    }

    /// <summary>
    /// Closing is never blocked, even while a text box holds text that does not parse.
    /// </summary>
    public override bool CanClose()
    {
      return true;
    }

    public override void Help()
    {
      // The help context may come back null, so Show runs only when one is returned.
      IHelpContext oHelpContext = HelpManager.CreateHelpContext(100, 1000, 115);
      if (oHelpContext != null)
      {
        oHelpContext.Show();
      }
    }
#endregion

#region Control Methods

    /// <summary>
    /// The fields change without raising any notification, so the ResetBindings call at the end is
    /// what makes the bound controls show the new values.
    /// </summary>
    private void UpdateControl()
    {
      this.debugFileCheckBox.Checked = SimulationPreferences.EnableLogging;
      this.realTimeSimulationCheckBox.Checked = SimulationPreferences.RealTimeSimulation;
      this.realTimePlotterWindow = SimulationPreferences.RealTimePlotterWindow;
      this.singleStepTime = SimulationPreferences.StepTime;
      this.realTimeAccelerationFactor = SimulationPreferences.RealTimeAccelerationFactor;

      // The enabled state is set here too, because assigning Checked its current value raises no
      // CheckedChanged and the handler would not run.
      this.numericTextBoxRealTimePlotterWindow.Enabled = this.realTimeSimulationCheckBox.Checked;
      this.numericTextBoxRealTimeAccelerationFactor.Enabled = this.realTimeSimulationCheckBox.Checked;
      this.dataLoggerBufferSize = SimulationPreferences.DataLoggerBufferSize;
      this.keepAllResults = SimulationPreferences.KeepAllOldResults;
      this.numberOfOldResults = SimulationPreferences.NumberOfOldSimulationResults;

      this.generateBusMessageLog = SimulationPreferences.GenerateBusMessageLog;
      
      // false signals that only the values changed, not the set of properties; the text updates it
      // causes raise TextChanged and therefore OnValueChanged.
      this.simulatorPreferencesBindingSource.ResetBindings(false);
    }

    /// <summary>
    /// Loads the default values into the same fields and check boxes; SimulationPreferences stays
    /// untouched until Apply.
    /// </summary>
    private void UpdateControlWithDefaultValues()
    {
      this.debugFileCheckBox.Checked = SimulationPreferences.EnableLoggingDefault;
      this.realTimeSimulationCheckBox.Checked = SimulationPreferences.RealTimeSimulationDefault;
      this.numericTextBoxRealTimePlotterWindow.Enabled = this.realTimeSimulationCheckBox.Checked;
      this.numericTextBoxRealTimeAccelerationFactor.Enabled = this.realTimeSimulationCheckBox.Checked;
      this.realTimePlotterWindow = SimulationPreferences.RealTimePlotterWindowDefault;
      this.singleStepTime = SimulationPreferences.StepTimeDefault;
      this.realTimeAccelerationFactor = SimulationPreferences.RealTimeAccelerationFactorDefault;
      this.dataLoggerBufferSize = SimulationPreferences.DataLoggerBufferSizeDefault;
      this.numberOfOldResults = SimulationPreferences.NumberOfOldSimulationResultsDefault;
      this.keepAllResults = SimulationPreferences.KeepAllOldResultsDefault;

      this.generateBusMessageLog = SimulationPreferences.GenerateBusMessageLogDefault;
      
      this.attachDebuggerAtSimulationStart = SimulationPreferences.AttachDebuggerAtSimulationStartDefault;

      this.simulatorPreferencesBindingSource.ResetBindings(false);
    }
#endregion

#region Properties
    /// <summary>
    /// Bound to buffersizeTextBox with formatting enabled, so the binding parses the text as uint;
    /// text such as "-1" or "12a" fails to parse and leaves the field at its previous value.
    /// </summary>
    public uint DataLoggerBufferSize
    {
      get
      {
        return (this.dataLoggerBufferSize);
      }

      set
      {
        this.dataLoggerBufferSize = value;
      }
    }

    public uint NumberOfOldResults
    {
      get
      {
        return (this.numberOfOldResults);
      }

      set
      {
        this.numberOfOldResults = value;
      }
    }

    public bool KeepAllResults
    {
      get
      {
        return (this.keepAllResults);
      }

      set
      {
        this.keepAllResults = value;
      }
    }

    public double RealTimePlotterWindow
    {
      get
      {
        return (this.realTimePlotterWindow);        
      }

      set
      {
        this.realTimePlotterWindow = value;
      }
    }

    public bool GenerateBusMessageLog
    {
      get
      {
        return (this.generateBusMessageLog);
      }

      set
      {
        this.generateBusMessageLog = value;
      }
    }
    /// <summary>
    /// Read-only and bound to a read-only text box; it reads SimulationPreferences on each access
    /// instead of keeping a copy, so Apply has nothing to write back for it.
    /// </summary>
    public string DefaultHostPcCompiler
    {
      get
      {
        return SimulationPreferences.DefaultHostPcCompiler;
      }
    }

    public double SingleStepTime
    {
      get
      {
        return (this.singleStepTime);        
      }

      set
      {
        this.singleStepTime = value;
      }
    }

    public double RealTimeAccelerationFactor
    {
      get
      {
        return (this.realTimeAccelerationFactor);        
      }

      set
      {
        this.realTimeAccelerationFactor = value;
      }
    }

    public bool AttachDebuggerAtSimulationStart
    {
      get
      {
        return (this.attachDebuggerAtSimulationStart);
      }

      set
      {
        this.attachDebuggerAtSimulationStart = value;
      }
    }

#endregion

#region Control events
    /// <summary>
    /// Runs on every text change in any of the five numeric boxes and re-checks all five, not only
    /// the sender. The flag becomes true only if every text parses: "1.5" or an empty string in the
    /// buffer box fails uint.TryParse and sets it false.
    /// </summary>
    private void OnValueChanged(object sender, EventArgs e)
    {
      uint temp;
      double tempDouble;
      if(uint.TryParse(this.buffersizeTextBox.Text, out temp) && uint.TryParse(this.numberOfOldResultsTextbox.Text, out temp) && double.TryParse(this.numericTextBoxRealTimePlotterWindow.Text, out tempDouble)
        && double.TryParse(this.numericTextBoxRealTimeAccelerationFactor.Text, out tempDouble) && double.TryParse(this.numericTextBoxSingleStepTime.Text, out tempDouble))
      {
        this.rpPreferenceManager.PreferencesModified = true;
      }
      else
      {
        // This also drops a modified state that a check box set earlier, so the page counts as
        // unmodified while any numeric field is invalid.
        this.rpPreferenceManager.PreferencesModified = false;
      }
    }

    private void DefaultValues_Click(object sender, EventArgs e)
    {
      this.UpdateControlWithDefaultValues();
      // Set after the reset because ResetBindings changes the text boxes, which runs
      // OnValueChanged and may set the flag false; with this order, loading defaults always marks
      // the page modified.
      this.rpPreferenceManager.PreferencesModified = true;
    }

    private void keepAllOldResultsCheckbox_CheckedChanged(object sender, EventArgs e)
    {
      // The count is not used while all results are kept, so its box is disabled. Because the
      // bound check box also raises this event when its loaded value changes, the enabled state
      // stays in step without code in UpdateControl.
      this.numberOfOldResultsTextbox.Enabled = !this.keepAllOldResultsCheckbox.Checked;
      this.rpPreferenceManager.PreferencesModified = true;
    }

    /// <summary>
    /// Shared by debugFileCheckBox and realTimeSimulationCheckBox; whichever one fired, the enabled
    /// state follows realTimeSimulationCheckBox.
    /// </summary>
    private void checkBox_CheckedChanged(object sender, EventArgs e)
    {
      if (this.realTimeSimulationCheckBox.Checked)
      {
        this.numericTextBoxRealTimePlotterWindow.Enabled = true;
        this.numericTextBoxRealTimeAccelerationFactor.Enabled = true;
      }
      else
      {
        this.numericTextBoxRealTimePlotterWindow.Enabled = false;
        this.numericTextBoxRealTimeAccelerationFactor.Enabled = false;
      }

      this.rpPreferenceManager.PreferencesModified = true;
    }

    private void busMessageLogCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.rpPreferenceManager.PreferencesModified = true;
    }

    private void debugGroupBox_Enter(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// The check box binding uses the default update mode, so AttachDebuggerAtSimulationStart is
    /// written when the check box validates, not when this event fires.
    /// </summary>
    private void attachDebuggerCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.rpPreferenceManager.PreferencesModified = true;
    }
#endregion

#region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			this.components = new System.ComponentModel.Container();
			this.compilerLable = new System.Windows.Forms.Label();
			this.tsmGroupBox = new System.Windows.Forms.GroupBox();
			this.textBoxDefaultCompilerName = new System.Windows.Forms.TextBox();
			this.simulatorPreferencesBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.simulationOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.busMessageLogCheckBox = new System.Windows.Forms.CheckBox();
			this.debugFileCheckBox = new System.Windows.Forms.CheckBox();
			this.numericTextBoxRealTimePlotterWindow = new System.Windows.Forms.TextBox();
			this.labelRealTimePlotterWindowUnit = new System.Windows.Forms.Label();
			this.labelRealTimePlotterWindow = new System.Windows.Forms.Label();
			this.realTimeSimulationCheckBox = new System.Windows.Forms.CheckBox();
			this.keepAllOldResultsCheckbox = new System.Windows.Forms.CheckBox();
			this.numberOfOldResultsTextbox = new System.Windows.Forms.TextBox();
			this.automaticCleanupLabel = new System.Windows.Forms.Label();
			this.buffersizeTextBox = new System.Windows.Forms.TextBox();
			this.mbytesLable = new System.Windows.Forms.Label();
			this.bufferSizeLable = new System.Windows.Forms.Label();
			this.DefaultValuesButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.numericTextBoxRealTimeAccelerationFactor = new System.Windows.Forms.TextBox();
			this.numericTextBoxSingleStepTime = new System.Windows.Forms.TextBox();
			this.realtimeApproximationGroupBox = new System.Windows.Forms.GroupBox();
			this.labelRealTimeAccelerationFactorUnit = new System.Windows.Forms.Label();
			this.labelRealTimeAccelerationFactor = new System.Windows.Forms.Label();
			this.labelSingleStepTimeUnit = new System.Windows.Forms.Label();
			this.labelStepTime = new System.Windows.Forms.Label();
			this.resultsGroupBox = new System.Windows.Forms.GroupBox();
			this.stepSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.debugGroupBox = new System.Windows.Forms.GroupBox();
			this.attachDebuggerCheckBox = new System.Windows.Forms.CheckBox();
			this.tsmGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.simulatorPreferencesBindingSource)).BeginInit();
			this.simulationOptionsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.realtimeApproximationGroupBox.SuspendLayout();
			this.resultsGroupBox.SuspendLayout();
			this.stepSettingsGroupBox.SuspendLayout();
			this.debugGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// compilerLable
			// 
			this.compilerLable.AutoSize = true;
			this.compilerLable.Location = new System.Drawing.Point(17, 29);
			this.compilerLable.Name = "compilerLable";
			this.compilerLable.Size = new System.Drawing.Size(126, 13);
			this.compilerLable.TabIndex = 1;
			this.compilerLable.Text = "&Default host PC compiler:";
			// 
			// tsmGroupBox
			// 
			this.tsmGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tsmGroupBox.Controls.Add(this.textBoxDefaultCompilerName);
			this.tsmGroupBox.Controls.Add(this.compilerLable);
			this.tsmGroupBox.Location = new System.Drawing.Point(24, 13);
			this.tsmGroupBox.Name = "tsmGroupBox";
			this.tsmGroupBox.Size = new System.Drawing.Size(537, 66);
			this.tsmGroupBox.TabIndex = 0;
			this.tsmGroupBox.TabStop = false;
			this.tsmGroupBox.Text = "Target simulation module (TSM)";
			// 
			// textBoxDefaultCompilerName
			// 
			this.textBoxDefaultCompilerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDefaultCompilerName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "DefaultHostPcCompiler", true));
			this.textBoxDefaultCompilerName.Location = new System.Drawing.Point(154, 26);
			this.textBoxDefaultCompilerName.Name = "textBoxDefaultCompilerName";
			this.textBoxDefaultCompilerName.ReadOnly = true;
			this.textBoxDefaultCompilerName.Size = new System.Drawing.Size(206, 20);
			this.textBoxDefaultCompilerName.TabIndex = 0;
			// 
			// simulatorPreferencesBindingSource
			// 
			this.simulatorPreferencesBindingSource.DataSource = typeof(torneTec.SystemDesk.Components.SimulatorControl.Internal.SimulationPreferencesControl);
			// 
			// simulationOptionsGroupBox
			// 
			this.simulationOptionsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.simulationOptionsGroupBox.Controls.Add(this.busMessageLogCheckBox);
			this.simulationOptionsGroupBox.Controls.Add(this.debugFileCheckBox);
			this.simulationOptionsGroupBox.Location = new System.Drawing.Point(24, 85);
			this.simulationOptionsGroupBox.Name = "simulationOptionsGroupBox";
			this.simulationOptionsGroupBox.Size = new System.Drawing.Size(537, 70);
			this.simulationOptionsGroupBox.TabIndex = 1;
			this.simulationOptionsGroupBox.TabStop = false;
			this.simulationOptionsGroupBox.Text = "Simulation log files";
			// 
			// busMessageLogCheckBox
			// 
			this.busMessageLogCheckBox.AutoSize = true;
			this.busMessageLogCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.simulatorPreferencesBindingSource, "GenerateBusMessageLog", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.busMessageLogCheckBox.Location = new System.Drawing.Point(154, 42);
			this.busMessageLogCheckBox.Name = "busMessageLogCheckBox";
			this.busMessageLogCheckBox.Size = new System.Drawing.Size(197, 17);
			this.busMessageLogCheckBox.TabIndex = 2;
			this.busMessageLogCheckBox.Text = "G&enerate bus communication log file";
			this.busMessageLogCheckBox.UseVisualStyleBackColor = true;
			this.busMessageLogCheckBox.CheckedChanged += new System.EventHandler(this.busMessageLogCheckBox_CheckedChanged);
			// 
			// debugFileCheckBox
			// 
			this.debugFileCheckBox.AutoSize = true;
			this.debugFileCheckBox.Location = new System.Drawing.Point(154, 19);
			this.debugFileCheckBox.Name = "debugFileCheckBox";
			this.debugFileCheckBox.Size = new System.Drawing.Size(147, 17);
			this.debugFileCheckBox.TabIndex = 1;
			this.debugFileCheckBox.Text = "&Generate simulator log file";
			this.debugFileCheckBox.UseVisualStyleBackColor = true;
			this.debugFileCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// numericTextBoxRealTimePlotterWindow
			// 
			this.numericTextBoxRealTimePlotterWindow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.numericTextBoxRealTimePlotterWindow.CausesValidation = false;
			this.numericTextBoxRealTimePlotterWindow.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "RealTimePlotterWindow", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.errorProvider.SetIconPadding(this.numericTextBoxRealTimePlotterWindow, -18);
			this.numericTextBoxRealTimePlotterWindow.Location = new System.Drawing.Point(154, 68);
			this.numericTextBoxRealTimePlotterWindow.Name = "numericTextBoxRealTimePlotterWindow";
			this.numericTextBoxRealTimePlotterWindow.Size = new System.Drawing.Size(207, 20);
			this.numericTextBoxRealTimePlotterWindow.TabIndex = 6;
			this.numericTextBoxRealTimePlotterWindow.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// labelRealTimePlotterWindowUnit
			// 
			this.labelRealTimePlotterWindowUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelRealTimePlotterWindowUnit.AutoSize = true;
			this.labelRealTimePlotterWindowUnit.Location = new System.Drawing.Point(367, 71);
			this.labelRealTimePlotterWindowUnit.Name = "labelRealTimePlotterWindowUnit";
			this.labelRealTimePlotterWindowUnit.Size = new System.Drawing.Size(12, 13);
			this.labelRealTimePlotterWindowUnit.TabIndex = 3;
			this.labelRealTimePlotterWindowUnit.Text = "s";
			// 
			// labelRealTimePlotterWindow
			// 
			this.labelRealTimePlotterWindow.AutoSize = true;
			this.labelRealTimePlotterWindow.Location = new System.Drawing.Point(9, 71);
			this.labelRealTimePlotterWindow.Name = "labelRealTimePlotterWindow";
			this.labelRealTimePlotterWindow.Size = new System.Drawing.Size(125, 13);
			this.labelRealTimePlotterWindow.TabIndex = 1;
			this.labelRealTimePlotterWindow.Text = "&Real time plotter window:";
			// 
			// realTimeSimulationCheckBox
			// 
			this.realTimeSimulationCheckBox.AutoSize = true;
			this.realTimeSimulationCheckBox.Location = new System.Drawing.Point(154, 19);
			this.realTimeSimulationCheckBox.Name = "realTimeSimulationCheckBox";
			this.realTimeSimulationCheckBox.Size = new System.Drawing.Size(175, 17);
			this.realTimeSimulationCheckBox.TabIndex = 4;
			this.realTimeSimulationCheckBox.Text = "A&pproximate real time simulation";
			this.realTimeSimulationCheckBox.UseVisualStyleBackColor = true;
			this.realTimeSimulationCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// keepAllOldResultsCheckbox
			// 
			this.keepAllOldResultsCheckbox.AutoSize = true;
			this.keepAllOldResultsCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.simulatorPreferencesBindingSource, "KeepAllResults", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.keepAllOldResultsCheckbox.Location = new System.Drawing.Point(154, 45);
			this.keepAllOldResultsCheckbox.Name = "keepAllOldResultsCheckbox";
			this.keepAllOldResultsCheckbox.Size = new System.Drawing.Size(114, 17);
			this.keepAllOldResultsCheckbox.TabIndex = 8;
			this.keepAllOldResultsCheckbox.Text = "&Keep all old results";
			this.keepAllOldResultsCheckbox.UseVisualStyleBackColor = true;
			this.keepAllOldResultsCheckbox.CheckedChanged += new System.EventHandler(this.keepAllOldResultsCheckbox_CheckedChanged);
			// 
			// numberOfOldResultsTextbox
			// 
			this.numberOfOldResultsTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.numberOfOldResultsTextbox.CausesValidation = false;
			this.numberOfOldResultsTextbox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "NumberOfOldResults", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.errorProvider.SetIconPadding(this.numberOfOldResultsTextbox, -18);
			this.numberOfOldResultsTextbox.Location = new System.Drawing.Point(154, 68);
			this.numberOfOldResultsTextbox.Name = "numberOfOldResultsTextbox";
			this.numberOfOldResultsTextbox.Size = new System.Drawing.Size(207, 20);
			this.numberOfOldResultsTextbox.TabIndex = 9;
			this.numberOfOldResultsTextbox.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// automaticCleanupLabel
			// 
			this.automaticCleanupLabel.AutoSize = true;
			this.automaticCleanupLabel.Location = new System.Drawing.Point(9, 71);
			this.automaticCleanupLabel.Name = "automaticCleanupLabel";
			this.automaticCleanupLabel.Size = new System.Drawing.Size(98, 13);
			this.automaticCleanupLabel.TabIndex = 4;
			this.automaticCleanupLabel.Text = "O&ld results to keep:";
			// 
			// buffersizeTextBox
			// 
			this.buffersizeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buffersizeTextBox.CausesValidation = false;
			this.buffersizeTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "DataLoggerBufferSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.errorProvider.SetIconPadding(this.buffersizeTextBox, -18);
			this.buffersizeTextBox.Location = new System.Drawing.Point(154, 19);
			this.buffersizeTextBox.Name = "buffersizeTextBox";
			this.buffersizeTextBox.Size = new System.Drawing.Size(207, 20);
			this.buffersizeTextBox.TabIndex = 7;
			this.buffersizeTextBox.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// mbytesLable
			// 
			this.mbytesLable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.mbytesLable.AutoSize = true;
			this.mbytesLable.Location = new System.Drawing.Point(367, 22);
			this.mbytesLable.Name = "mbytesLable";
			this.mbytesLable.Size = new System.Drawing.Size(42, 13);
			this.mbytesLable.TabIndex = 2;
			this.mbytesLable.Text = "MBytes";
			// 
			// bufferSizeLable
			// 
			this.bufferSizeLable.AutoSize = true;
			this.bufferSizeLable.Location = new System.Drawing.Point(9, 22);
			this.bufferSizeLable.Name = "bufferSizeLable";
			this.bufferSizeLable.Size = new System.Drawing.Size(138, 13);
			this.bufferSizeLable.TabIndex = 0;
			this.bufferSizeLable.Text = "&Size of measurement buffer:";
			// 
			// DefaultValuesButton
			// 
			this.DefaultValuesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.DefaultValuesButton.Location = new System.Drawing.Point(457, 484);
			this.DefaultValuesButton.Name = "DefaultValuesButton";
			this.DefaultValuesButton.Size = new System.Drawing.Size(104, 23);
			this.DefaultValuesButton.TabIndex = 10;
			this.DefaultValuesButton.Text = "De&fault values";
			this.DefaultValuesButton.UseVisualStyleBackColor = true;
			this.DefaultValuesButton.Click += new System.EventHandler(this.DefaultValues_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			this.errorProvider.DataSource = this.simulatorPreferencesBindingSource;
			// 
			// numericTextBoxRealTimeAccelerationFactor
			// 
			this.numericTextBoxRealTimeAccelerationFactor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.numericTextBoxRealTimeAccelerationFactor.CausesValidation = false;
			this.numericTextBoxRealTimeAccelerationFactor.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "RealTimeAccelerationFactor", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.errorProvider.SetIconPadding(this.numericTextBoxRealTimeAccelerationFactor, -18);
			this.numericTextBoxRealTimeAccelerationFactor.Location = new System.Drawing.Point(154, 42);
			this.numericTextBoxRealTimeAccelerationFactor.Name = "numericTextBoxRealTimeAccelerationFactor";
			this.numericTextBoxRealTimeAccelerationFactor.Size = new System.Drawing.Size(207, 20);
			this.numericTextBoxRealTimeAccelerationFactor.TabIndex = 5;
			this.numericTextBoxRealTimeAccelerationFactor.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// numericTextBoxSingleStepTime
			// 
			this.numericTextBoxSingleStepTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.numericTextBoxSingleStepTime.CausesValidation = false;
			this.numericTextBoxSingleStepTime.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.simulatorPreferencesBindingSource, "SingleStepTime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.errorProvider.SetIconPadding(this.numericTextBoxSingleStepTime, -18);
			this.numericTextBoxSingleStepTime.Location = new System.Drawing.Point(153, 22);
			this.numericTextBoxSingleStepTime.Name = "numericTextBoxSingleStepTime";
			this.numericTextBoxSingleStepTime.Size = new System.Drawing.Size(207, 20);
			this.numericTextBoxSingleStepTime.TabIndex = 3;
			this.numericTextBoxSingleStepTime.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// realtimeApproximationGroupBox
			// 
			this.realtimeApproximationGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.realtimeApproximationGroupBox.Controls.Add(this.labelRealTimeAccelerationFactorUnit);
			this.realtimeApproximationGroupBox.Controls.Add(this.numericTextBoxRealTimeAccelerationFactor);
			this.realtimeApproximationGroupBox.Controls.Add(this.labelRealTimeAccelerationFactor);
			this.realtimeApproximationGroupBox.Controls.Add(this.realTimeSimulationCheckBox);
			this.realtimeApproximationGroupBox.Controls.Add(this.labelRealTimePlotterWindowUnit);
			this.realtimeApproximationGroupBox.Controls.Add(this.numericTextBoxRealTimePlotterWindow);
			this.realtimeApproximationGroupBox.Controls.Add(this.labelRealTimePlotterWindow);
			this.realtimeApproximationGroupBox.Location = new System.Drawing.Point(24, 273);
			this.realtimeApproximationGroupBox.Name = "realtimeApproximationGroupBox";
			this.realtimeApproximationGroupBox.Size = new System.Drawing.Size(537, 99);
			this.realtimeApproximationGroupBox.TabIndex = 3;
			this.realtimeApproximationGroupBox.TabStop = false;
			this.realtimeApproximationGroupBox.Text = "Realtime approximation";
			// 
			// labelRealTimeAccelerationFactorUnit
			// 
			this.labelRealTimeAccelerationFactorUnit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelRealTimeAccelerationFactorUnit.AutoSize = true;
			this.labelRealTimeAccelerationFactorUnit.Location = new System.Drawing.Point(367, 45);
			this.labelRealTimeAccelerationFactorUnit.Name = "labelRealTimeAccelerationFactorUnit";
			this.labelRealTimeAccelerationFactorUnit.Size = new System.Drawing.Size(12, 13);
			this.labelRealTimeAccelerationFactorUnit.TabIndex = 8;
			this.labelRealTimeAccelerationFactorUnit.Text = "s";
			// 
			// labelRealTimeAccelerationFactor
			// 
			this.labelRealTimeAccelerationFactor.AutoSize = true;
			this.labelRealTimeAccelerationFactor.Location = new System.Drawing.Point(9, 45);
			this.labelRealTimeAccelerationFactor.Name = "labelRealTimeAccelerationFactor";
			this.labelRealTimeAccelerationFactor.Size = new System.Drawing.Size(145, 13);
			this.labelRealTimeAccelerationFactor.TabIndex = 5;
			this.labelRealTimeAccelerationFactor.Text = "Re&al time acceleration factor:";
			// 
			// labelSingleStepTimeUnit
			// 
			this.labelSingleStepTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelSingleStepTimeUnit.AutoSize = true;
			this.labelSingleStepTimeUnit.Location = new System.Drawing.Point(367, 25);
			this.labelSingleStepTimeUnit.Name = "labelSingleStepTimeUnit";
			this.labelSingleStepTimeUnit.Size = new System.Drawing.Size(12, 13);
			this.labelSingleStepTimeUnit.TabIndex = 7;
			this.labelSingleStepTimeUnit.Text = "s";
			// 
			// labelStepTime
			// 
			this.labelStepTime.AutoSize = true;
			this.labelStepTime.Location = new System.Drawing.Point(9, 25);
			this.labelStepTime.Name = "labelStepTime";
			this.labelStepTime.Size = new System.Drawing.Size(84, 13);
			this.labelStepTime.TabIndex = 4;
			this.labelStepTime.Text = "S&ingle step time:";
			// 
			// resultsGroupBox
			// 
			this.resultsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.resultsGroupBox.Controls.Add(this.buffersizeTextBox);
			this.resultsGroupBox.Controls.Add(this.bufferSizeLable);
			this.resultsGroupBox.Controls.Add(this.keepAllOldResultsCheckbox);
			this.resultsGroupBox.Controls.Add(this.mbytesLable);
			this.resultsGroupBox.Controls.Add(this.numberOfOldResultsTextbox);
			this.resultsGroupBox.Controls.Add(this.automaticCleanupLabel);
			this.resultsGroupBox.Location = new System.Drawing.Point(24, 378);
			this.resultsGroupBox.Name = "resultsGroupBox";
			this.resultsGroupBox.Size = new System.Drawing.Size(537, 97);
			this.resultsGroupBox.TabIndex = 4;
			this.resultsGroupBox.TabStop = false;
			this.resultsGroupBox.Text = "Result management";
			// 
			// stepSettingsGroupBox
			// 
			this.stepSettingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.stepSettingsGroupBox.Controls.Add(this.numericTextBoxSingleStepTime);
			this.stepSettingsGroupBox.Controls.Add(this.labelSingleStepTimeUnit);
			this.stepSettingsGroupBox.Controls.Add(this.labelStepTime);
			this.stepSettingsGroupBox.Location = new System.Drawing.Point(24, 217);
			this.stepSettingsGroupBox.Name = "stepSettingsGroupBox";
			this.stepSettingsGroupBox.Size = new System.Drawing.Size(537, 50);
			this.stepSettingsGroupBox.TabIndex = 2;
			this.stepSettingsGroupBox.TabStop = false;
			this.stepSettingsGroupBox.Text = "Single step settings";
			// 
			// debugGroupBox
			// 
			this.debugGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.debugGroupBox.Controls.Add(this.attachDebuggerCheckBox);
			this.debugGroupBox.Location = new System.Drawing.Point(24, 161);
			this.debugGroupBox.Name = "debugGroupBox";
			this.debugGroupBox.Size = new System.Drawing.Size(537, 50);
			this.debugGroupBox.TabIndex = 11;
			this.debugGroupBox.TabStop = false;
			this.debugGroupBox.Text = "Debugging";
			this.debugGroupBox.Enter += new System.EventHandler(this.debugGroupBox_Enter);
			// 
			// attachDebuggerCheckBox
			// 
			this.attachDebuggerCheckBox.AutoSize = true;
			this.attachDebuggerCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.simulatorPreferencesBindingSource, "AttachDebuggerAtSimulationStart", true));
			this.attachDebuggerCheckBox.Location = new System.Drawing.Point(153, 19);
			this.attachDebuggerCheckBox.Name = "attachDebuggerCheckBox";
			this.attachDebuggerCheckBox.Size = new System.Drawing.Size(189, 17);
			this.attachDebuggerCheckBox.TabIndex = 5;
			this.attachDebuggerCheckBox.Text = "&Attach debugger at simulation start";
			this.attachDebuggerCheckBox.UseVisualStyleBackColor = true;
			this.attachDebuggerCheckBox.CheckedChanged += new System.EventHandler(this.attachDebuggerCheckBox_CheckedChanged);
			// 
			// SimulationPreferencesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.debugGroupBox);
			this.Controls.Add(this.stepSettingsGroupBox);
			this.Controls.Add(this.resultsGroupBox);
			this.Controls.Add(this.realtimeApproximationGroupBox);
			this.Controls.Add(this.simulationOptionsGroupBox);
			this.Controls.Add(this.DefaultValuesButton);
			this.Controls.Add(this.tsmGroupBox);
			this.Name = "SimulationPreferencesControl";
			this.Size = new System.Drawing.Size(590, 531);
			this.tsmGroupBox.ResumeLayout(false);
			this.tsmGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.simulatorPreferencesBindingSource)).EndInit();
			this.simulationOptionsGroupBox.ResumeLayout(false);
			this.simulationOptionsGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.realtimeApproximationGroupBox.ResumeLayout(false);
			this.realtimeApproximationGroupBox.PerformLayout();
			this.resultsGroupBox.ResumeLayout(false);
			this.resultsGroupBox.PerformLayout();
			this.stepSettingsGroupBox.ResumeLayout(false);
			this.stepSettingsGroupBox.PerformLayout();
			this.debugGroupBox.ResumeLayout(false);
			this.debugGroupBox.PerformLayout();
			this.ResumeLayout(false);

    }
#endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The container, which owns the binding source and error provider created with it, is
      // released only on a managed disposal.
      if (disposing)
      {
        if (null != this.components )
        {
          this.components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label compilerLable;
    private System.Windows.Forms.GroupBox tsmGroupBox;
    private System.Windows.Forms.GroupBox simulationOptionsGroupBox;
    private System.Windows.Forms.Button DefaultValuesButton;
    private System.Windows.Forms.Label bufferSizeLable;
    private System.Windows.Forms.Label mbytesLable;
    private System.Windows.Forms.BindingSource simulatorPreferencesBindingSource;
    private System.Windows.Forms.ErrorProvider errorProvider;
    private System.Windows.Forms.TextBox buffersizeTextBox;
    private System.Windows.Forms.TextBox numberOfOldResultsTextbox;
    private System.Windows.Forms.Label automaticCleanupLabel;
    private System.Windows.Forms.CheckBox keepAllOldResultsCheckbox;
    private System.Windows.Forms.CheckBox debugFileCheckBox;
    private System.Windows.Forms.CheckBox realTimeSimulationCheckBox;
    private System.Windows.Forms.Label labelRealTimePlotterWindowUnit;
    private System.Windows.Forms.Label labelRealTimePlotterWindow;
    private TextBox numericTextBoxRealTimePlotterWindow;
    private System.Windows.Forms.CheckBox busMessageLogCheckBox;
    private System.Windows.Forms.TextBox textBoxDefaultCompilerName;
    private GroupBox resultsGroupBox;
    private GroupBox realtimeApproximationGroupBox;
    private Label labelRealTimeAccelerationFactorUnit;
    private Label labelSingleStepTimeUnit;
    private TextBox numericTextBoxRealTimeAccelerationFactor;
    private Label labelRealTimeAccelerationFactor;
    private Label labelStepTime;
    private TextBox numericTextBoxSingleStepTime;
    private GroupBox stepSettingsGroupBox;
    /// <summary>
    /// Working copies behind the bound properties. Initialize fills them from
    /// SimulationPreferences, UpdateControlWithDefaultValues fills them from the defaults, and only
    /// Apply copies them back.
    /// </summary>
    private uint dataLoggerBufferSize;
    private uint numberOfOldResults;
    private bool keepAllResults;
    private double realTimePlotterWindow;
    private bool generateBusMessageLog;
    private GroupBox debugGroupBox;
    private double singleStepTime;
    private double realTimeAccelerationFactor;
    private bool attachDebuggerAtSimulationStart;
    private CheckBox attachDebuggerCheckBox;
  }
}
