using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace ZalreVo
{
	/// <summary>
	/// The column for one input in Settings > Inputs: its live reading and the settings the
	/// scripts use (Min, Max, on/off input, own block in the palette). Edits go to the Input and
	/// into its element of the input definitions file.
	/// </summary>
	public partial class InputControl : UserControl
	{
		private Input Input;
		private Config Config;
		private bool DontSave;

		public InputControl(int position, Input input, Config config)
		{
			Input = input;
			Config = config;
			InitializeComponent();
			FillMenuText();
		}

		/// <summary>
		/// Refreshes the reading and the active mark; with includeMinMaxName (once on Loaded and
		/// after a preset) also the name and the editable boxes, which the 100 ms refresh leaves to
		/// the user.
		/// </summary>
		public void SetFromInput(bool includeMinMaxName)
		{
			textBoxChannel.Text = Input.Channel.ToString();
			textBoxRaw.Text = Input.Raw.ToString();
			textBoxValue.Text = Input.GetValue().ToString("0.0");
			// Green while the window polls this input, gray when inputs are off.
			labelActive.Background = Config.InputsOn && Input.Active ? Brushes.Green : Brushes.Gray;
			if (includeMinMaxName)
			{
				DontSave = true;
				labelName.Content = Input.InputName;
				textBoxMin.Text = Input.Min.ToString();
				textBoxMax.Text = Input.Max.ToString();
				checkBoxBoolean.IsChecked = Input.Boolean;
				checkBoxShow.IsChecked = Input.Show;
				DontSave = false;
			}
		}

		/// <summary>
		/// Applies an &lt;Input&gt; element of a preset file; null is the "Default" preset, which
		/// restores the element from the input definitions file.
		/// </summary>
		public void SetPropertiesFromFile(XmlElement node)
		{
			Input.SetProperties(node ?? Input.Definition);
			SetFromInput(true);
			Save();
		}

		/// <summary>
		/// Writes the input's settings into the definitions file, but not while SetFromInput
		/// fills the boxes.
		/// </summary>
		private void Save()
		{
			if (DontSave) return;
			string err = Input.Save(Properties.Settings.Default.InputDefinitionsFile);
			if (!string.IsNullOrEmpty(err)) HandleError(new ApplicationException(err));
		}

		private void textBoxMinMax_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox box = (TextBox)sender;
				short val;
				if (!short.TryParse(box.Text, out val))
				{
					TextError.Text = Translator.GetText("Enter a whole number");
					TextError.Visibility = Visibility.Visible;
					return;
				}
				if (box == textBoxMin) Input.Min = val; else Input.Max = val;
				TextError.Visibility = Visibility.Collapsed;
				Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxBoolean_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Input.Boolean = checkBoxBoolean.IsChecked == true;
				Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxShow_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Input.Show = checkBoxShow.IsChecked == true;
				Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void HandleError(Exception Ex)
		{
			TextError.Text = "Error: " + Ex.Message;
			TextError.Visibility = Visibility.Visible;
			LogHelper.LogError("inputcontrol", Ex.Message, Ex.StackTrace);
		}

		private void FillMenuText()
		{
			labelChannel.Content = Translator.GetText("Channel");
			textBoxChannel.ToolTip = Translator.GetText("The channel on the board that this input is connected to");
			labelRaw.Content = Translator.GetText("Raw");
			textBoxRaw.ToolTip = Translator.GetText("This shows the current reading of the input from the board. You can't set this directly.");
			labelValue.Content = Translator.GetText("Value");
			textBoxValue.ToolTip = Translator.GetText("This shows the reading between 0 and 10 as the program sees it. You can't set this directly.");
			labelMin.Content = Translator.GetText("Min");
			textBoxMin.ToolTip = Translator.GetText("The reading that gives 0 in the program");
			labelMax.Content = Translator.GetText("Max");
			textBoxMax.ToolTip = Translator.GetText("The reading that gives 10 in the program");
			checkBoxBoolean.Content = Translator.GetText("On/off");
			checkBoxBoolean.ToolTip = Translator.GetText("Check this for an input that is either on or off, such as a switch");
			checkBoxShow.Content = Translator.GetText("Show");
			checkBoxShow.ToolTip = Translator.GetText("Check this to give the input its own block in the Sensing blocks");
			labelActive.ToolTip = Translator.GetText("This goes green when the input is being read");
		}
	}
}
