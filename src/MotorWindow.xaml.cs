/*
 * Shows a window that lays out one MotorControl panel per servo and keeps the panels in step with
 * the servos. After loading, it turns the motors on and fills every panel fully once. From then
 * on, a 100 ms timer refreshes only the live values and reports any panel's stored save error.
 * Editing stays locked until the password box matches a fixed word; after that, the File menu can
 * load motor settings from an .omd file into matching panels or save every panel's servo into a
 * chosen file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;

namespace ZalreVo
{
  public partial class MotorWindow : Window
  {
    private Machine Machine;
    private Config Config;

    public MotorWindow(Machine Machine, Config Config)
    {
      try
      {
        this.Machine = Machine;
        this.Config = Config;

        InitializeComponent();

        int col = 0;
        foreach (ServoMotor servoMotor in Machine.ServoMotors)
        {
          // Each servo gets its own fixed 152-pixel column, in the order of Machine.ServoMotors.
          myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(152, GridUnitType.Pixel) });

          MotorControl motor = new MotorControl(Machine.MachType,servoMotor.Translation, Machine.ServoMotors);
          // UpdateControls depends on this link and throws if it is missing for any servo.
          servoMotor.MotorControl = motor; // save for the machine to access ServoMotor from motor control.
          Grid.SetRow(motor, 0);
          Grid.SetColumn(motor, col++);
          myGrid.Children.Add(motor);
        }

        FillMenuText();
      }
      catch (Exception ex)
      {
        HandleError(ex);
      }
    }

    // Window

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Setting IsChecked raises the Checked handler, which sets the same config flag; the
        // direct assignment also covers the case where the box was already checked.
        checkBoxMotorsOn.IsChecked = true;
        this.Config.MotorsOn = true;

        this.checkBoxPowerSave.IsChecked = this.Config.PowerSave;

        // One full fill, including min, max and speed, before the timer starts the light
        // refreshes.
        UpdateControls(true);

        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        // Days, hours, minutes, seconds, milliseconds: a tick every 100 ms.
        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        dispatcherTimer.Start();
        // Stopped with the window, so it no longer updates the closed window's controls.
        this.Closed += (s, a) => dispatcherTimer.Stop();

        // focus on password box which is enabled and others are disabled.
        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(Password), Password);
      }
      catch (Exception ex)
      {
        HandleError(ex);
      }
    }
    // Update screen

    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      try
      {
        UpdateControls(false);
      }
      catch (Exception ex)
      {
        HandleError(ex);
      }
    }
    private void UpdateControls(bool IncludeMinMaxSpeed)
    {
      try
      {
        // Keeps the box in step with Config. Changing it here raises its Checked or Unchecked
        // handler, so a flag cleared elsewhere also ends in Machine.Stop.
        checkBoxMotorsOn.IsChecked = this.Config.MotorsOn;
        foreach (ServoMotor servoMotor in this.Machine.ServoMotors)
        {
          // Throwing leaves the loop, so the servos after this one are not refreshed on this tick.
          if (servoMotor.MotorControl == null) throw new ApplicationException("MotorControl is null for "+servoMotor.Translation.Key);
          // A panel's save error is reported before the refresh, on every tick while ErrorString
          // is non-empty.
          if (!string.IsNullOrEmpty(servoMotor.MotorControl.ErrorString))
            HandleError(servoMotor.Translation.Key + ":" + servoMotor.MotorControl.ErrorString);
          servoMotor.MotorControl.SetFromServo(servoMotor, IncludeMinMaxSpeed, this.Config.MotorsOn);
        }
      }
      catch (Exception ex) 
      {
        HandleError(ex);
      }
    }

    // Settings

    private void checkBoxMotorsOn_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        this.Config.MotorsOn = true;
      }
      catch (Exception ex) 
      {
        HandleError(ex);
      }
    }

    private void checkBoxMotorsOn_Unchecked(object sender, RoutedEventArgs e)
    {
      try 
      {
        this.Config.MotorsOn = false;
        // The config flag is cleared before stopping, so refreshes show the motors as off.
        this.Machine.Stop();
      }
      catch(Exception ex){HandleError(ex);}
    }
    private void checkBoxPowerSave_Checked(object sender, RoutedEventArgs e)
    {
      try 
      {
        this.Config.PowerSave = true;
      }
      catch (Exception ex) { HandleError(ex); }
    }

    private void checkBoxPowerSave_Unchecked(object sender, RoutedEventArgs e)
    {
      try 
      {
        this.Config.PowerSave = false;
      }
      catch (Exception ex) { HandleError(ex); }
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      try
      {
        // The comparison ignores case. A match enables the menu, every panel and both check boxes;
        // nothing here disables them again.
        if (Password.Password.ToUpper() == "EINSTEIN")
        {
          mainMenu.IsEnabled = true;
          foreach (var o in myGrid.Children)
          {
            MotorControl m = o as MotorControl;
            if (m != null)
            {
              m.IsEnabled = true;
            }
          }
          checkBoxMotorsOn.IsEnabled = true;
          checkBoxPowerSave.IsEnabled = true;
        }
      }
      catch (Exception ex) { HandleError(ex); }
    }

    // Utility

    private void HandleError(Exception Ex)
    {
      // The stack trace is appended to the message, so the text shown and logged tells where the
      // error came from.
      HandleError(Ex.Message + ":" + Ex.StackTrace);
    }
    private void HandleError(string err)
    {
      // Only the latest error is shown; once made visible, the error text is not hidden again in
      // this class.
      TextError.Text = "Error: " + err;
      TextError.Visibility = Visibility.Visible;

      LogHelper.LogError("motorwindow",err, string.Empty);
    }

    private void Password_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Ctrl+Alt+E fills in the password. That raises PasswordChanged and unlocks the window, and
      // Handled stops the E from reaching the box.
      if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
      {
        if (e.Key == Key.E)
        {
          Password.Password = "einstein";
          e.Handled = true;
        }
      }
    }
    
    private void File_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.IsEnabled)
        {
          // OriginalSource is the clicked item even if this handler sits on a parent menu. The
          // item is told apart by its Name, and other names are ignored.
          MenuItem menuItem = e.OriginalSource as MenuItem;
          if (menuItem != null)
          {
            switch (menuItem.Name)
            {
              case "MenuOpen":
                OpenSettings();
                break;
              case "MenuSaveAs":
                SaveSettings();
                break;
            }
          }
        }
      }
      catch (Exception ex) 
      {
        HandleError(ex);
      }
    }
    private void OpenSettings()
    {
      string err=string.Empty;
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.InitialDirectory = UtilsHelper.GetDataPath();
      dlg.Filter = @"omd files (*.omd)|*.omd";
      dlg.FilterIndex = 1;
      dlg.RestoreDirectory = true;

      if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      
      // The whole chosen path is passed on, so the folder picked in the dialog is kept.
      XmlDocument doc = Machine.GetDefinitions(dlg.FileName,false, out err);
      if (!string.IsNullOrEmpty(err)) HandleError(err);
      if (doc != null)
      {
        foreach (XmlElement node in doc.SelectNodes("//Motors/Motor"))
        {
          string name = node.GetAttribute("Name");
          // Motors that this version of the machine does not support are skipped before any panel
          // is searched.
          if (Machine.MotorSupportedInThisVersion(Config,name))
          {
            foreach (var o in myGrid.Children)
            {
              MotorControl m = o as MotorControl;
              if (m != null)
              {
                // Matches panels to motor elements by name, ignoring case. A motor name with no
                // matching panel is ignored.
                if (m.ServoName.ToUpper() == name.ToUpper())
                {
                  m.SetServoProperties(node);
                  // After a load, each matched servo is also written to the default definitions
                  // file, so the loaded settings stay after the window closes.
                  m.SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
                }
              }
            }
          }
        }
      }
    }
    private void SaveSettings()
    {
      System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
      dlg.InitialDirectory = UtilsHelper.GetDataPath();
      dlg.FileName = string.Empty;
      dlg.Filter = @"omd files (*.omd)|*.omd";
      dlg.FilterIndex = 1;
      dlg.RestoreDirectory = true;

      if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;

      // As with Open, the whole chosen path is used. Each panel saves its own servo into it.
      string fileName = dlg.FileName;
      foreach (var o in myGrid.Children)
          {
              MotorControl m = o as MotorControl;
        if (m != null)
        {
					// Each panel writes its own servo into the same chosen file in turn, and what
					// that file ends up holding depends on Servo.Save.
					m.SaveServo(fileName);
        }
      }
    }
      /// <summary>
      /// The leading underscore makes the first letter of each menu header its access key.
      /// </summary>
      private void FillMenuText()
      {
          MenuFileMain.Header = "_" + Translator.GetText("File");
          MenuOpen.Header = "_" + Translator.GetText("Open");
          MenuSaveAs.Header = "_" + Translator.GetText("Save As");

          checkBoxMotorsOn.Content = Translator.GetText("Motors On");
          checkBoxMotorsOn.ToolTip = Translator.GetText("Check this to power up the motors so that you can move them with the sliders");
          lblPassword.Content = Translator.GetText("Password");
          Password.ToolTip = Translator.GetText("You need to type a password in here to make any changes to motor settings");
          checkBoxPowerSave.Content = Translator.GetText("Power Save");
          checkBoxPowerSave.ToolTip = Translator.GetText("Check this to turn the motors off when they're not moving.  This is useful if you're running off batteries");
      }
  }
}
