/*
 * Settings window for the 3D simulation: robot material, eye colour and refresh interval. Each
 * change is written to the shared Config and saved at once. Material and eye changes recolour the
 * Simulation passed in, and refresh changes retime the DispatcherTimer passed in. Handlers are
 * attached only after the initial values are shown, so filling the controls does not save or
 * recolour anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalreVo
{
    /// <summary>
    /// Interaction logic for SimulationWindow.xaml
    /// </summary>
    public partial class SimulationWindow : Window
    {
        /// <summary>
        /// Config, Simulation and the timer are shared with the caller, so changes made here take
        /// effect on those same objects.
        /// </summary>
        private Config Config;
        private Simulation Simulation;
        private System.Windows.Threading.DispatcherTimer DispatcherGraphics;

        public SimulationWindow(Config config, Simulation simulation, System.Windows.Threading.DispatcherTimer dispatcherGraphics)
        {
            this.Config = config;
            this.Simulation = simulation;
            this.DispatcherGraphics = dispatcherGraphics;

            try
            {
                InitializeComponent();

                FillMenuText();

                textBoxGraphicsRefresh.Text = config.GraphicsRefresh.ToString();
                // Attached after the initial text is set, so showing the stored value does not
                // trigger a save.
                textBoxGraphicsRefresh.TextChanged += textBoxGraphicsRefresh_TextChanged;

                // Items are Translation objects: Alt is shown to the user, and Key is what gets
                // stored in Config.
                this.ComboMaterialModel.DisplayMemberPath = "Alt";
                this.ComboMaterialModel.SelectedValuePath = "Key";
                this.ComboMaterialModel.Items.Add(new Translation("Blue Acrylic"));
                this.ComboMaterialModel.Items.Add(new Translation("Transparent Acrylic"));
                this.ComboMaterialModel.Items.Add(new Translation("Wood"));
                this.ComboMaterialModel.Items.Add(new Translation("Orange"));
                ComboHelper.SelectCombo(this.ComboMaterialModel, this.Config.MaterialModel);

                this.ComboMaterialEye.DisplayMemberPath = "Alt";
                this.ComboMaterialEye.SelectedValuePath = "Key";
                this.ComboMaterialEye.Items.Add(new Translation("Green")); 
                this.ComboMaterialEye.Items.Add(new Translation("Blue"));
                this.ComboMaterialEye.Items.Add(new Translation("Light Brown")); 
                this.ComboMaterialEye.Items.Add(new Translation("Dark Brown"));
                ComboHelper.SelectCombo(this.ComboMaterialEye, this.Config.MaterialEye);

                // Attached after SelectCombo so that selecting the stored value is not treated as
                // a user change.
                this.ComboMaterialModel.SelectionChanged += ComboMaterialModel_SelectionChanged;
                this.ComboMaterialEye.SelectionChanged += ComboMaterialEye_SelectionChanged;
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }

        private void ComboMaterialModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combo = sender as ComboBox;
                if (combo != null)
                {
                    Translation translation = combo.SelectedItem as Translation;
                    if (translation != null)
                    {
                        Config.MaterialModel = translation.Key;
                        this.Config.Save();
                        // The choice is saved even when no simulation is attached.
                        if (this.Simulation != null) this.Simulation.ResetColour(Config.MaterialModel, Config.MaterialEye);
                    }
                }
            }
            catch (Exception Ex) 
            {
                HandleError(Ex);
            }
        }
        
        private void ComboMaterialEye_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combo = sender as ComboBox;
                if (combo != null)
                {
                    Translation translation = combo.SelectedItem as Translation;
                    if (translation != null)
                    {
                        Config.MaterialEye = translation.Key;
                        this.Config.Save();
                        // Both colours are passed together, so changing one reapplies the other as
                        // well.
                        if (this.Simulation != null) this.Simulation.ResetColour(Config.MaterialModel, Config.MaterialEye);
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }

        private void textBoxGraphicsRefresh_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                // Empty text is ignored, so clearing the box keeps the previous interval.
                if (!String.IsNullOrEmpty(tb.Text))
                {
                    // Text that is not a number, such as "0abc", throws and is shown by
                    // HandleError. Config keeps the value unclamped, while the timer is capped at
                    // 2000 ms: 5000 is stored as 5000 but sets an interval of 2000.
                    Config.GraphicsRefresh = Convert.ToInt32("0" + tb.Text);
                    Config.Save();
                    int newTime = Config.GraphicsRefresh;
                    newTime = newTime > 2000 ? 2000 : newTime;
                    this.DispatcherGraphics.Interval = new TimeSpan(0, 0, 0, 0, newTime);
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
        }

        /// <summary>
        /// Shows the message and stack trace in the window and also writes them to the log.
        /// </summary>
        private void HandleError(Exception Ex)
        {
            TextError.Text = "Error: " + Ex.Message + ":" + Ex.StackTrace;
            TextError.Visibility = Visibility.Visible;
            LogHelper.LogError("simulationwindow", Ex.Message, Ex.StackTrace);
        }

        private void FillMenuText()
        {
            this.label6.Content              = Translator.GetText("Robot Material") + ":";
            this.label7.Content              = Translator.GetText("Eye Colour") + ":";
            this.label5.Content              = Translator.GetText("Refresh Speed (ms)") + ":";

            this.textBoxGraphicsRefresh.ToolTip = Translator.GetFormat1Text("Set how often in milliseconds the {0} simulation will be updated.  Maximum is 2000 and minimum is 0 which turns simulation off", "ZalreVo");
        }
   }
}
