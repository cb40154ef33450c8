using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalreVo
{
	/// <summary>
	/// Settings > Debug: block highlighting and the wait between blocks that running scripts read.
	/// </summary>
	public partial class DebugWindow : Window
	{
		private Config Config;

		public DebugWindow(Config config)
		{
			Config = config;
			try
			{
				InitializeComponent();
				FillMenuText();

				// Values are set before the handlers are attached, so opening the window saves nothing.
				CheckBoxHighlight.IsChecked = config.HighlightOn;
				CheckBoxHighlight.Checked += new RoutedEventHandler(CheckBoxHighlight_Checked);
				CheckBoxHighlight.Unchecked += new RoutedEventHandler(CheckBoxHighlight_Checked);
				TextBoxWaitBetweenBlocks.Text = config.WaitBetweenBlocks.ToString();
				TextBoxWaitBetweenBlocks.TextChanged += new TextChangedEventHandler(TextBoxWaitBetweenBlocks_TextChanged);
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void CheckBoxHighlight_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				Config.HighlightOn = CheckBoxHighlight.IsChecked ?? false;
				Config.Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void TextBoxWaitBetweenBlocks_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Empty text keeps the saved value, as in the other settings windows. The running
				// scripts wait in whole milliseconds, so the wait is kept to 0 to 60 seconds.
				if (!String.IsNullOrEmpty(TextBoxWaitBetweenBlocks.Text))
				{
					double seconds;
					if (double.TryParse(TextBoxWaitBetweenBlocks.Text, out seconds) && seconds >= 0 && seconds <= 60)
					{
						Config.WaitBetweenBlocks = seconds;
						Config.Save();
						TextError.Visibility = Visibility.Collapsed;
					}
					else
					{
						TextError.Text = Translator.GetText("The wait between blocks must be a number of seconds from 0 to 60");
						TextError.Visibility = Visibility.Visible;
					}
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void HandleError(Exception Ex)
		{
			TextError.Text = "Error: " + Ex.Message + ":" + Ex.StackTrace;
			TextError.Visibility = Visibility.Visible;
			LogHelper.LogError("debugwindow", Ex.Message, Ex.StackTrace);
		}

		private void FillMenuText()
		{
			Title = Translator.GetText("Debug");
			labelHighlight.Content = Translator.GetText("Highlight running blocks") + ":";
			CheckBoxHighlight.ToolTip = Translator.GetText("Check this to light up each block while it runs");
			labelWait.Content = Translator.GetText("Wait between blocks (seconds)") + ":";
			TextBoxWaitBetweenBlocks.ToolTip = Translator.GetText("Slow the programs down to watch them run, or 0 to run at full speed");
		}
	}
}
