using System;
using System.Linq;
using System.Windows;

namespace ZalreVo
{
	/// <summary>
	/// Asks for the name of a new variable, list or message. For a message it also asks where the
	/// message travels; Path then holds "" (local), "|" (named pipe) or the shared message folder.
	/// </summary>
	public partial class VariableNameWindow : Window
	{
		public enum NameWindowType { Variable, List, Message }

		private NameWindowType WindowType;
		private Config Config;

		public string VariableName { get; private set; } = "";
		public string Path { get; private set; } = "";

		public VariableNameWindow(NameWindowType type, Config config)
		{
			WindowType = type;
			Config = config;
			try
			{
				InitializeComponent();
				FillMenuText();
				if (type == NameWindowType.Message)
				{
					PanelPath.Visibility = Visibility.Visible;
					// A shared-file message needs the folder set in Settings > Advanced.
					if (config != null && !string.IsNullOrEmpty(config.SharedMessagePath))
						RadioShared.Visibility = Visibility.Visible;
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string name = TextBoxName.Text.Trim();
				if (name == "")
				{
					TextError.Text = Translator.GetText("Please enter a name");
					TextError.Visibility = Visibility.Visible;
					return;
				}
				// A message name becomes a file name in the shared folder and a field of the
				// "name,parameter,id" pipe text.
				if (WindowType == NameWindowType.Message && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars().Concat(new[] { ',', '|' }).ToArray()) >= 0)
				{
					TextError.Text = Translator.GetText("A message name cannot hold any of these") + ": \\ / : * ? \" < > | ,";
					TextError.Visibility = Visibility.Visible;
					return;
				}
				VariableName = name;
				if (WindowType == NameWindowType.Message && RadioPipe.IsChecked == true)
					Path = "|";
				else if (WindowType == NameWindowType.Message && RadioShared.IsChecked == true)
					Path = Config.SharedMessagePath;
				else
					Path = "";
				DialogResult = true;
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
			LogHelper.LogError("variablenamewindow", Ex.Message, Ex.StackTrace);
		}

		private void FillMenuText()
		{
			switch (WindowType)
			{
				case NameWindowType.List:
					Title = Translator.GetText("New list");
					LabelName.Content = Translator.GetText("List name") + ":";
					break;
				case NameWindowType.Message:
					Title = Translator.GetText("New message");
					LabelName.Content = Translator.GetText("Message name") + ":";
					break;
				default:
					Title = Translator.GetText("New variable");
					LabelName.Content = Translator.GetText("Variable name") + ":";
					break;
			}
			RadioLocal.Content = Translator.GetText("Only on this computer");
			RadioShared.Content = Translator.GetText("Shared Message Path") + ": " + (Config == null ? "" : Config.SharedMessagePath);
			RadioPipe.Content = Translator.GetText("Through the named pipe");
			ButtonOK.Content = Translator.GetText("OK");
			ButtonCancel.Content = Translator.GetText("Cancel");
		}
	}
}
