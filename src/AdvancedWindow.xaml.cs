/*
 * Shows a settings window that edits a shared Config and saves it again after each change to a
 * setting. The constructor loads every control from the config before it attaches that control's
 * change handler, so filling the form saves nothing. Each handler writes one config field and
 * calls Save. Every handler and the constructor catch exceptions and pass them to HandleError,
 * which shows the error in the window and logs it. A change to the version, interface board or
 * serial port also shows the restart notice in TextInfo, and a version change resets the
 * Simulation when one was given.
 */
namespace ZalreVo {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.IO;

    public partial class AdvancedWindow : Window
    {
        /// <summary>
        /// Shared with the caller. Every handler writes one of its fields and calls Save at once,
        /// so there is no separate apply step.
        /// </summary>
        Config Config;
        /// <summary>
        /// May be null. Only the version handler uses it, and it checks for null first.
        /// </summary>
        Simulation Simulation;
        public AdvancedWindow(Config config, Simulation simulation)
        {
            this.Config = config;
            this.Simulation = simulation;
            // A failure during setup is shown in TextError instead of escaping the constructor, so
            // the window still opens.
            try
            {
                InitializeComponent();

                // Needs the named controls that InitializeComponent creates, so it must run after
                // that call.
                FillMenuText();

                // These items are enum values, not Translation objects. SelectCombo matches them
                // by ToString, ignoring case, and the handler saves the ToString result. The
                // config therefore holds enum names such as "Pololu".
                ComboBoxMachineType.Items.Add(Machine.MachineType.Arduino);
                ComboBoxMachineType.Items.Add(Machine.MachineType.Pololu);
                ComboBoxRGBType.Items.Add(Machine.RGBType.GRB);
                ComboBoxRGBType.Items.Add(Machine.RGBType.RGB);
                // Items are Translation objects. The list shows the translated Alt text, while Key
                // is the value stored in Config.ZalrevoVersion.
                ComboVersion.DisplayMemberPath = "Alt";
                ComboVersion.SelectedValuePath = "Key";
                ComboVersion.Items.Add(new Translation("Version 1"));
                ComboVersion.Items.Add(new Translation("Version 2"));
                ComboVersion.Items.Add(new Translation("Version 2.1"));
                // The selections are made before the SelectionChanged handlers are attached. If no
                // item matches, SelectCombo picks index 0, and that fallback is not saved until
                // the user changes the selection.
                ComboHelper.SelectCombo(ComboVersion, this.Config.ZalrevoVersion);
                ComboHelper.SelectCombo(ComboBoxMachineType, config.MachineType);
                ComboBoxMachineType.SelectionChanged += new SelectionChangedEventHandler(ComboBoxMachineType_SelectionChanged);
                ComboHelper.SelectCombo(ComboBoxRGBType, config.IlluminatedEyesRGBOrder);
                ComboBoxRGBType.SelectionChanged += new SelectionChangedEventHandler(ComboBoxRGBType_SelectionChanged);
                ComboVersion.SelectionChanged += new SelectionChangedEventHandler(ComboVersion_SelectionChanged);

                // The text is set before TextChanged is attached, so loading the value does not
                // save the config or show the restart notice.
                TextBoxComPort.Text = config.ComPort.ToString();
                TextBoxComPort.TextChanged += new TextChangedEventHandler(textBoxComPort_TextChanged);
                TextBoxRemoteControlID.Text = config.RemoteControlID;
                TextBoxRemoteControlID.TextChanged += new TextChangedEventHandler(TextBoxRemoteControlID_TextChanged);
                // Runs after the machine type is selected, so the port box starts disabled when
                // the stored board is Pololu.
                SetComPortEnabled();
                TextBoxMinutesToSleep.Text = config.MinutesToSleep.ToString();
                TextBoxMinutesToSleep.TextChanged += new TextChangedEventHandler(textBoxMinutesToSleep_TextChanged);
                TextBoxMaxThreadCount.Text = config.MaxThreadCount.ToString();
                TextBoxMaxThreadCount.TextChanged += new TextChangedEventHandler(TextBoxMaxThreadCount_TextChanged);
                TextBoxSharedMessagePath.Text = config.SharedMessagePath;
                TextBoxSharedMessagePath.TextChanged += new TextChangedEventHandler(TextBoxSharedMessagePath_TextChanged);
                TextBoxAutoSaveMinutes.Text = config.AutoSaveMinutes.ToString();
                TextBoxAutoSaveMinutes.TextChanged += new TextChangedEventHandler(TextBoxAutoSaveMinutes_TextChanged);
                CheckBoxPreventDuplicateThreads.IsChecked = config.PreventDuplicateThreads;
                // The same handler serves Checked and Unchecked because it reads IsChecked rather
                // than relying on which event fired.
                CheckBoxPreventDuplicateThreads.Checked += new RoutedEventHandler(CheckBoxPreventDuplicateThreads_Checked);
                CheckBoxPreventDuplicateThreads.Unchecked += new RoutedEventHandler(CheckBoxPreventDuplicateThreads_Checked);

            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        /// <summary>
        /// Saves the chosen board, shows the restart notice, and enables or disables the serial
        /// port box to match the new board.
        /// </summary>
        private void ComboBoxMachineType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb != null)
                {
                    // SelectedItem.ToString gives the enum name, which SetComPortEnabled later
                    // parses back with Enum.TryParse.
                    this.Config.MachineType = cb.SelectedItem.ToString();
                    this.Config.Save();
                    TextInfo.Visibility = Visibility.Visible;
                    SetComPortEnabled();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void ComboBoxRGBType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb != null)
                {
                    this.Config.IlluminatedEyesRGBOrder = cb.SelectedItem.ToString();
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        /// <summary>
        /// Saves the chosen version key, shows the restart notice when the change involves Version
        /// 1, and tells the simulation about the new version.
        /// </summary>
        private void ComboVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb != null)
                {
                    Translation t = cb.SelectedItem as Translation;
                    if (t != null)
                    {
                        if (this.Config.ZalrevoVersion == "Version 1" || t.Key == "Version 1")
                            TextInfo.Visibility = Visibility.Visible;

                        this.Config.ZalrevoVersion = t.Key;
                        this.Config.Save();

                        if (this.Simulation != null)
                            this.Simulation.ResetVersion(this.Config.ZalrevoVersion);
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        /// <summary>
        /// Saves the raw text on every keystroke, with no check. Empty text is saved as well, and
        /// the notice appears on each edit.
        /// </summary>
        private void textBoxComPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                this.Config.ComPort = txt.Text;
                this.Config.Save();
                TextInfo.Visibility = Visibility.Visible;
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void textBoxMinutesToSleep_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                if (!String.IsNullOrEmpty(txt.Text))
                {
                    this.Config.MinutesToSleep = Convert.ToInt32("0" + txt.Text);
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void TextBoxMaxThreadCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                if (!String.IsNullOrEmpty(txt.Text))
                {
                    // Same parsing as MinutesToSleep: empty text keeps the old value, and
                    // non-digit input goes to HandleError.
                    this.Config.MaxThreadCount = Convert.ToInt32("0" + txt.Text);
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void TextBoxSharedMessagePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                // An empty string passes this check, so clearing the box saves an empty path. The
                // numeric boxes skip empty text instead.
                if(txt.Text!=null)
                {
                    this.Config.SharedMessagePath = txt.Text;
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void TextBoxRemoteControlID_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                // As with the shared path, empty text is saved as an empty ID.
                if (txt.Text != null)
                {
                    this.Config.RemoteControlID = txt.Text;
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void TextBoxAutoSaveMinutes_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                if (!String.IsNullOrEmpty(txt.Text))
                {
                    // Same "0" prefix parsing. Typing 0 saves zero, which the tooltip describes as
                    // turning autosave off.
                    this.Config.AutoSaveMinutes = Convert.ToInt32("0" + txt.Text);
                    this.Config.Save();
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        private void CheckBoxPreventDuplicateThreads_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is nullable; an indeterminate state is saved as false.
                this.Config.PreventDuplicateThreads = CheckBoxPreventDuplicateThreads.IsChecked ?? false;
                this.Config.Save();
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }
        /// <summary>
        /// Starts enabled and disables the box only when the stored machine type parses as Pololu.
        /// Arduino, an empty string or an unknown name leaves it enabled. Enum.TryParse without the
        /// ignoreCase flag is case sensitive.
        /// </summary>
        private void SetComPortEnabled()
        {
            TextBoxComPort.IsEnabled = true;
            Machine.MachineType mt;
            if (Enum.TryParse(this.Config.MachineType, out mt))
            {
                if (mt == Machine.MachineType.Pololu)
                    TextBoxComPort.IsEnabled = false;
            }
        }
        /// <summary>
        /// Shows the message and stack trace, and hides the restart notice so the error is not
        /// confused with it. Logs under the "threadingwindow" category.
        /// </summary>
        private void HandleError(Exception Ex)
        {
            TextError.Text = "Error: " + Ex.Message + ":" + Ex.StackTrace;
            TextError.Visibility = Visibility.Visible;
            TextInfo.Visibility = Visibility.Hidden;
            LogHelper.LogError("threadingwindow", Ex.Message, Ex.StackTrace);
        }
        /// <summary>
        /// Sets every label and tooltip through Translator. The product name goes in as a format
        /// argument, so the translated strings carry {0} and {1} placeholders.
        /// </summary>
        private void FillMenuText()
        {
            label4.Content = "ZalreVo " + Translator.GetText("Version") + ":";
            ComboVersion.ToolTip =  Translator.GetFormat2Text("If you are using {0} 1 or {1} 2 set this to get the correct simulation and list of blocks", "ZalreVo", "ZalreVo");
            label13.Content = "ZalreVo " + Translator.GetText("Unique Name") + ":";
            TextBoxRemoteControlID.ToolTip = Translator.GetFormat1Text("Use this to identify your {0} in messages", "ZalreVo");
            label5.Content = Translator.GetText("Interface Board") + ":";
            ComboBoxMachineType.ToolTip = Translator.GetFormat2Text("Choose the interface board you're using - Arduino for {0} and Pololu for {1}", "ZalreVo2","ZalreVo1");
            label15.Content =  Translator.GetText("Serial Port")+ ":";
            TextBoxComPort.ToolTip =  Translator.GetText("If you're using an Arduino Interface board leave this blank to auto-detect the port or set it to a port e.g. COM19 to override auto-detect");
            label16.Content =  Translator.GetText("Minutes to Sleep")+ ":";
            TextBoxMinutesToSleep.ToolTip =  Translator.GetFormat1Text("Set how many minutes {0} will run before going to sleep and turning motors off", "ZalreVo") ;
            label6.Content = Translator.GetText("Maximum Threads") + ":";
            TextBoxMaxThreadCount.ToolTip =  Translator.GetText("This sets the maximum number of program blocks (threads) that can run at once.  This defaults to 12 but can be limited if there are performance problems."); ;
            label7.Content = Translator.GetText("Prevent Duplicate Threads") + ":";
            CheckBoxPreventDuplicateThreads.ToolTip =  Translator.GetText("Check this to stop a program block (thread) from starting if it's already running.");
            label8.Content = Translator.GetText("Shared Message Path") + ":";
            TextBoxSharedMessagePath.ToolTip = Translator.GetText("This sets the UNC path or network path where shared messages are saved");
            label14.Content = Translator.GetText("AutoSave Minutes") + ":";
            TextBoxAutoSaveMinutes.ToolTip =  Translator.GetText("How often to autosave or 0 to turn this off"); ;
            label12.Content =  Translator.GetText("Illuminated Eyes RGB order") + ":";
            ComboBoxRGBType.ToolTip =  Translator.GetText("Older illuminated eyes have red and green swapped");
            // TextInfo is made visible by the version, interface board and serial port handlers.
            // HandleError hides it again.
            TextInfo.Text = Translator.GetFormat2Text("Changes to the {0} Version, Interface Board or Serial Port will take effect when you next restart {1} software", "ZalreVo","ZalreVo");
        }
    }
}
