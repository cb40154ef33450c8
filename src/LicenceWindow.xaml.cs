using System;
using System.Windows;

namespace ZalreVo
{
	/// <summary>
	/// Asks for the e-mail address, organisation and (for a site licence) licence number and
	/// registers them with the licence server. ShowDialog returns true only when the server
	/// accepts them.
	/// </summary>
	public partial class LicenceWindow : Window
	{
		public LicenceWindow()
		{
			try
			{
				InitializeComponent();
				FillMenuText();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		/// <summary>
		/// The server's last refusal, or why the entry was refused; hidden when empty.
		/// </summary>
		public string Message
		{
			get { return TextMessage.Text; }
			set
			{
				TextMessage.Text = value ?? "";
				TextMessage.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		public string EmailAddress { get { return TextBoxEmail.Text.Trim(); } set { TextBoxEmail.Text = value ?? ""; } }
		public string OrgName { get { return TextBoxOrgName.Text.Trim(); } set { TextBoxOrgName.Text = value ?? ""; } }
		public string LicenceNumber { get { return TextBoxLicenceNumber.Text.Trim(); } set { TextBoxLicenceNumber.Text = value ?? ""; } }

		/// <summary>
		/// With a licence number the licence is assigned to the contact, without one the contact
		/// alone is added. An empty answer means accepted; any other answer is shown and the
		/// window stays open.
		/// </summary>
		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				TextError.Visibility = Visibility.Collapsed;
				if (EmailAddress == "" || OrgName == "")
				{
					Message = Translator.GetText("Please enter your e-mail address and organisation");
					return;
				}
				string howHear = ComboBoxHowHear.Text;
				string howUse = TextBoxHowUse.Text;
				string mailList = CheckBoxMailList.IsChecked.ToString();
				string reply = LicenceNumber == ""
					? UseHelper.AddContactToOrms(EmailAddress, OrgName, howHear, howUse, mailList)
					: UseHelper.AssignLicenceToContactAndContactToOrms(EmailAddress, OrgName, LicenceNumber, howHear, howUse, mailList);
				if (string.IsNullOrEmpty(reply))
					DialogResult = true;
				else
					Message = reply;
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
			LogHelper.LogError("licencewindow", Ex.Message, Ex.StackTrace);
		}

		private void FillMenuText()
		{
			Title = Translator.GetText("Licence");
			labelEmail.Content = Translator.GetText("E-mail Address") + ":";
			labelOrgName.Content = Translator.GetText("Organisation") + ":";
			labelLicenceNumber.Content = Translator.GetText("Licence Number") + ":";
			TextBoxLicenceNumber.ToolTip = Translator.GetText("Leave this blank for an individual licence");
			labelHowHear.Content = Translator.GetText("How did you hear about us") + ":";
			ComboBoxHowHear.Items.Add(Translator.GetText("Internet search"));
			ComboBoxHowHear.Items.Add(Translator.GetText("Friend or colleague"));
			ComboBoxHowHear.Items.Add(Translator.GetText("Show or event"));
			ComboBoxHowHear.Items.Add(Translator.GetText("Other"));
			labelHowUse.Content = Translator.GetText("How will you use it") + ":";
			labelMailList.Content = Translator.GetText("Join the mailing list") + ":";
			ButtonOK.Content = Translator.GetText("OK");
			ButtonCancel.Content = Translator.GetText("Cancel");
		}
	}
}
