/*
 * Shows one control per machine input side by side, keeps the controls refreshed from the machine,
 * and lets a preset file overwrite their settings. The constructor builds the grid columns and
 * links each Input to its InputControl through Input.InputControl, which UpdateControls later
 * needs. Once loaded, the window runs one full refresh that includes min, max and name, then a 100
 * ms dispatcher timer repeats a lighter refresh that also marks inputs active. Choosing a preset
 * loads an .ond file from the data folder, or resets every control when Default is chosen. Closing
 * the window marks every input inactive, and errors at each step are shown in TextError and
 * logged.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace ZalreVo
{
    /// <summary>
    /// Interaction logic for InputWindow.xaml
    /// </summary>
    public partial class InputWindow : Window
    {
        private Machine Machine;
        private Config Config;

        public InputWindow(Config config, Machine machine)
        {
            Config = config;
            Machine = machine;
            try
            {
                InitializeComponent();
                int pos = 0;
                InputControl ctrl;
                foreach (Input inp in Machine.Inputs)
                {
                    // Each input gets a fixed 122 px column in the order of Machine.Inputs. pos is
                    // both the grid column and the position handed to the control, so the first
                    // input sits in column 0.
                    myGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(122, GridUnitType.Pixel) });
                    ctrl = new InputControl(pos, inp, config);
                    // UpdateControls reaches each control through this back-reference and throws
                    // for an in-range input that lacks one.
                    inp.InputControl = ctrl;
                    Grid.SetRow(ctrl, 0);
                    Grid.SetColumn(ctrl, pos++);
                    myGrid.Children.Add(ctrl);
                }
                //this one prevents the group box being squist right up against the edge
                myGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
                FillMenuText();
                // The selection handler rebuilds this same translated text to spot the
                // placeholder, so both places must change together.
                string defaultPreset = Translator.GetText("Select") + "...";
                ComboBoxPreset.Items.Add(defaultPreset);
                ComboBoxPreset.Items.Add(Translator.GetText("Default"));
                string datapath = UtilsHelper.GetDataPath();
                if (Directory.Exists(datapath))
                {
                    string[] files = Directory.GetFiles(datapath);
                    // The extension and the excluded InputDefinitionsFile name are compared in
                    // upper case, so case does not matter. Presets are listed without the
                    // extension, and the handler appends ".ond" again when it loads one.
                    foreach (string file in files) if (file.ToUpper().EndsWith(".ond".ToUpper())) if (Path.GetFileName(file).ToUpper() != Properties.Settings.Default.InputDefinitionsFile.ToUpper()) ComboBoxPreset.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
                // The handler is attached only after the placeholder is selected, so this first
                // selection does not trigger a preset load.
                ComboHelper.SelectCombo(ComboBoxPreset, defaultPreset);
                ComboBoxPreset.SelectionChanged += ComboBoxPreset_SelectionChanged;
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first pass includes min, max and name. Timer ticks pass false and refresh
                // only the values.
                UpdateControls(true);
                System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                // 100 ms gives about ten refreshes per second on the UI thread.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                dispatcherTimer.Start();
                // Stopped with the window, so it no longer polls or reactivates the inputs.
                this.Closed += (s, a) => dispatcherTimer.Stop();
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                UpdateControls(false);
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void UpdateControls(bool IncludeMinMaxName)
        {
            try
            {
                // The machine is polled only when inputs are switched on. Otherwise the controls
                // redisplay whatever values the inputs already hold.
                if (Config.InputsOn) Machine.GetVariables();
                if (Machine.Inputs != null)
                {
                    foreach (Input input in Machine.Inputs)
                    {
                        //throws a null error if Channel is higher than 8, which can happen if someone just leaves a microphone connected when changing between motherboards (known bug when someone uses this config)
                        if (input.Channel < 8)
                        {
                            if (input.InputControl == null)
                            {
                                // The exception is caught below and shown, so the remaining inputs
                                // are skipped for this tick only. The next tick tries again.
                                throw new ApplicationException("InputControl is null for " + input.Channel);
                            }
                            // This runs on every tick, so an input marked inactive is switched
                            // back on while the window stays open.
                            if (!input.Active) input.Active = true;
                            input.InputControl.SetFromInput(IncludeMinMaxName);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        /// <summary>
        /// The message and stack trace are joined with a colon into one text, which is both
        /// displayed and logged.
        /// </summary>
        private void HandleError(Exception Ex) { HandleError(Ex.Message + ":" + Ex.StackTrace); }
        private void HandleError(string err)
        {
            TextError.Text = "Error: " + err;
            TextError.Visibility = Visibility.Visible;
            LogHelper.LogError("inputwindow", err, string.Empty);
        }

        private void ComboBoxPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox != null)
                {
                    // If nothing is selected, SelectedItem is null and the exception goes to the
                    // catch block below.
                    string presetname = comboBox.SelectedItem.ToString();
                    if (presetname != Translator.GetText("Select") + "...")
                    {
                        XmlDocument doc = null;
                        if (presetname != Translator.GetText("Default"))
                        {
                            string path = Path.Combine(UtilsHelper.GetDataPath(), presetname + ".ond");
                            string err;
                            // The name shown in the combo box is turned back into a file in the
                            // data folder, so "Fast" loads "Fast.ond".
                            doc = Machine.GetDefinitions(path, true, out err);
                            // A preset that cannot be read changes nothing; only Default resets.
                            if (!string.IsNullOrEmpty(err)) { HandleError(err); return; }
                        }
                        // doc stays null for Default. It is also null if GetDefinitions returns no
                        // document and no error, and both cases fall through to the reset branch.
                        if (doc != null)
                        {
                            int defaultChannel = 0;
                            foreach (XmlElement node in doc.SelectNodes("//Inputs/Input"))
                            {
                                string chan = node.GetAttribute("Channel");
                                // An Input element with no Channel attribute takes its position
                                // among all Input elements, so the third element maps to channel
                                // "2".
                                if (string.IsNullOrEmpty(chan)) chan = defaultChannel.ToString();
                                // The node is applied to every control whose channel text matches
                                // exactly. Nodes that match no control are ignored.
                                foreach (var item in myGrid.Children)
                                {
                                    var ctrl = item as InputControl;
                                    if (ctrl != null)
                                        if (ctrl.textBoxChannel.Text == chan)
                                            ctrl.SetPropertiesFromFile(node);
                                }
                                // The counter advances for every node, including nodes with their
                                // own Channel attribute, so positions always count all elements.
                                defaultChannel++;
                            }
                        }
                        else
                        {
                            // SetPropertiesFromFile(null) is the reset path for each control.
                            foreach (var item in myGrid.Children)
                            {
                                var ctrl = item as InputControl;
                                if (ctrl != null)
                                    ctrl.SetPropertiesFromFile(null);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }

        private void FillMenuText()
        {
            labelPreset.Content = Translator.GetText("Preset") + ":";
            ComboBoxPreset.ToolTip = Translator.GetText("Choose a preset for the inputs");
        }

        private void myWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Machine != null)
            {
                // Inputs are deactivated before the Closed handler stops the timer.
                foreach (Input inp in Machine.Inputs) inp.Active = false;
            }
        }
    }
}
