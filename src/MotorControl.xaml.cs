/*
 * Provides a WPF panel that edits one servo's settings and shows its live position. SetFromServo
 * copies the servo into the text boxes, check box and avoid list. While it does so it raises
 * DontSave, so the change handlers fired by those writes do not write the definitions file. When
 * the user edits a box, its handler parses and range-checks the text, writes the value onto the
 * servo and saves the servo to the default definitions file; the slider moves the servo instead.
 * Save failures are left in ErrorString for the owning window to pick up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace ZalreVo
{
  public partial class MotorControl : UserControl
  {
    /// <summary>
    /// Only SaveServo sets this, when Servo.Save returns a non-empty message; nothing in this class
    /// clears it.
    /// </summary>
    public string ErrorString = string.Empty; // this allows a readthread that is writing to a form to display errors

    /// <summary>
    /// Null until SetFromServo is first called, and every handler checks it first, so edits made
    /// before then change nothing.
    /// </summary>
    private ServoMotor Servo = null;

    /// <summary>
    /// Passed to Servo.Move by the slider and used to colour labelActive; the window supplies it on
    /// each refresh.
    /// </summary>
    private bool MotorsOn = false;
    /// <summary>
    /// While true, SaveServo and SetServoProperties do nothing. SetFromServo holds it for the
    /// length of a refresh.
    /// </summary>
    private bool DontSave = false;
    /// <summary>
    /// Picks the upper limit for speed and acceleration: 255 for Pololu, 250 otherwise.
    /// </summary>
    private Machine.MachineType MachType = Machine.MachineType.Pololu;

    public MotorControl(Machine.MachineType machType, Translation translation, List<ServoMotor> servoMotors)
    {
      MachType = machType;

      // InitializeComponent must run first, since FillMenuText and the list setup use the controls
      // it creates.
      InitializeComponent();
      FillMenuText(machType);

      labelName.Content = translation.Alt;
      AvoidList.DisplayMemberPath = "Alt";
      AvoidList.SelectedValuePath = "Key";
      AvoidList.Items.Clear();
      // Index 0 is an empty entry, which stands for avoiding no motor; the Avoid setter falls back
      // to it when nothing matches.
      AvoidList.Items.Add(new Translation(string.Empty));
      // Every servo is listed, including the one this panel shows.
      foreach (ServoMotor servoMotor in servoMotors)
        AvoidList.Items.Add(servoMotor.Translation);
    }

    public string ServoName
    {
      get
      {
        // Other code uses this to find the panel for a motor by name, which gives an empty string
        // until a servo is set.
        return Servo == null ? string.Empty : Servo.Translation.Key;
      }
    }

    /// <summary>
    /// Called once with IncludeMinMaxSpeed true for a full fill, then every timer tick with false,
    /// which refreshes only Norm, Raw and the active colour.
    /// </summary>
    public void SetFromServo(ServoMotor Servo, bool IncludeMinMaxSpeed, bool MotorsOn)
    {
      // Writing the text boxes below fires their TextChanged handlers. Those still copy the shown
      // values back onto the servo, but this flag stops them saving the file.
      DontSave = true;

      this.Servo = Servo;
      this.MotorsOn = MotorsOn;

      // Gray when motors are off; when they are on, red if the servo reports IsAttached and green
      // if it does not.
      labelActive.Background = MotorsOn ? (Servo.IsAttached ? Brushes.Red : Brushes.Green) : Brushes.Gray;
      Norm = Servo.Norm;
      Raw = Servo.Raw;

      if (IncludeMinMaxSpeed)
      {
        Speed = Servo.Speed;
        Acceleration = Servo.Acceleration;
        Min = Servo.Min;
        Max = Servo.Max;
        Motor = Servo.MotorIndex;
        Avoid = Servo.Avoid;
        Reverse = Servo.Reverse;
        RestPos = Servo.RestPosition;

        // The acceleration box and its label are hidden rather than collapsed, so the panel layout
        // does not shift.
        if (Servo.HasAcceleration)
        {
          textBoxAcceleration.Visibility = Visibility.Visible;
          label7.Visibility = Visibility.Visible;
        }
        else
        {
          textBoxAcceleration.Visibility = Visibility.Hidden;
          label7.Visibility = Visibility.Hidden;
        }
      }

      DontSave = false;
    }

    /// <summary>
    /// Reads back the one-decimal text, so a slider value of 73 gives 7.3. Unparsable text reads as
    /// 0.
    /// </summary>
    public double Norm
    {
      get
      {
        double val;
        if (double.TryParse(textBoxNorm.Text, out val))
          return val;
        else
          return 0.0;
      }
      set
      {
        // The slider runs in tenths of a Norm unit, so 5.5 puts the thumb at 55.
        textBoxNorm.Text = value.ToString("0.0");
        // The Scroll handler is detached around the assignment, so this update does not go back
        // through vScrollBarNorm_Scroll to move the servo.
        vScrollBarNorm.Scroll -= vScrollBarNorm_Scroll;
        vScrollBarNorm.Value = value * 10.0;
        vScrollBarNorm.Scroll += vScrollBarNorm_Scroll;
      }
    }

    public int Raw
    {
      get
      {
        int val;
        if (int.TryParse(textBoxRaw.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxRaw.Text = value.ToString("0");
      }
    }

    public double RestPos
    {
      get
      {
        double val;
        if (double.TryParse(textBoxRestPos.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxRestPos.Text = value.ToString("0.0");
      }
    }

    public int Min
    {
      get
      {
        int val;
        if (int.TryParse(textBoxMin.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxMin.Text = value.ToString("0");
      }
    }
    public int Max
    {
      get
      {
        int val;
        if (int.TryParse(textBoxMax.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxMax.Text = value.ToString("0");
      }
    }
    public int Speed
    {
      get
      {
        int val;
        if (int.TryParse(textBoxSpeed.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxSpeed.Text = value.ToString("0");
      }
    }
    public int Acceleration
    {
      get
      {
        int val;
        if (int.TryParse(textBoxAcceleration.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxAcceleration.Text = value.ToString("0");
      }
    }
    public int Motor
    {
      get
      {
        int val;
        if (int.TryParse(textBoxMotor.Text, out val))
          return val;
        else
          return 0;
      }
      set
      {
        textBoxMotor.Text = value.ToString("0");
      }
    }
    /// <summary>
    /// The getter returns the selected item's ToString, while the setter matches on Key.
    /// </summary>
    public string Avoid
    {
      get
      {
        return AvoidList.SelectedItem.ToString();
      }
      set
      {
        // Starts at the empty entry, so a value that matches no Key selects index 0.
        int item = 0;
        for (int i = 0; i < AvoidList.Items.Count; i++)
        {
          Translation trans = AvoidList.Items[i] as Translation;
          // The match ignores case, so "lip" selects an entry whose Key is "LIP".
          if (value.ToUpper() == trans.Key.ToUpper())
          {
            item = i;
            break;
          }
        }
        if (AvoidList.Items.Count > 0)
          AvoidList.SelectedIndex = item;
      }
    }
    public bool Reverse
    {
      get
      {
        // A null (indeterminate) state is read as false.
        return checkBoxReverse.IsChecked.HasValue ? (bool)checkBoxReverse.IsChecked : false;
      }
      set
      {
        checkBoxReverse.IsChecked = value;
      }
    }

    private void vScrollBarNorm_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
    {
      System.Windows.Controls.Primitives.ScrollBar scroll = sender as System.Windows.Controls.Primitives.ScrollBar;
      if (scroll != null)
      {
        // Routes through the Norm setter, which rounds the text to one decimal and resets the
        // thumb; the servo is then moved to the value read back from the text.
        Norm = scroll.Value / 10.0;

        if (Servo != null)
          Servo.Move(Norm, MotorsOn, double.NaN, double.NaN);
      }
    }

    private void textBoxRestPos_TextChanged(object sender, TextChangedEventArgs e)
    {
      double val;
      // Text that does not parse counts as 0, which is in range. Clearing the box therefore sets
      // the rest position to 0 and saves it.
      if (!double.TryParse(textBoxRestPos.Text, out val))
        val = 0;
      // Rest position is in model units, 0 to 10 inclusive. Out-of-range text shows a message and
      // leaves the servo unchanged.
      if (val < 0.0 || val > 10.0)
        MessageBox.Show("Enter a value between 0 and 10");
      else
      {
        if (Servo != null)
        {
          Servo.RestPosition = val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }

    private void textBoxMin_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val;
      if (!int.TryParse(textBoxMin.Text, out val))
        val = 0;
      // Min and Max both accept 0 to 1000 servo units. No check ties Min to Max here.
      if (val < 0 || val > 1000)
        MessageBox.Show("Enter a value between 0 and 1000");
      else
      {
        if (Servo != null)
        {
          Servo.Min = (short)val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }

    private void textBoxMax_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val;
      if (!int.TryParse(textBoxMax.Text, out val))
        val = 0;
      if (val < 0 || val > 1000)
        MessageBox.Show("Enter a value between 0 and 1000");
      else
      {
        if (Servo != null)
        {
          Servo.Max = (short)val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }

    private void textBoxSpeed_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val;
      if (!int.TryParse(textBoxSpeed.Text, out val))
        val = 0;

      // Kept in step with the tooltip chosen in FillMenuText, so both name the same limit.
      int maximum = (MachType == Machine.MachineType.Pololu) ? 255 : 250;
      if (val < 0 || val > maximum)
        MessageBox.Show(@"Enter a value between 0 and "+ maximum);
      else
      {
        if (Servo != null)
        {
          Servo.Speed = (short)val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }
    private void textBoxAcceleration_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val;
      if (!int.TryParse(textBoxAcceleration.Text, out val))
        val = 0;

      int maximum = (MachType == Machine.MachineType.Pololu) ? 255 : 250;
      if (val < 0 || val > maximum)
        MessageBox.Show(@"Enter a value between 0 and " + maximum);
      else
      {
        if (Servo != null)
        {
          Servo.Acceleration = (short)val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }

    private void textBoxMotor_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val;
      if (!int.TryParse(textBoxMotor.Text, out val))
        val = 0;

      // Accepts -1 through 31 and 90 through 93; anything else shows the message and is not
      // stored.
      if (val < -1 || (val>31 && val<90) || val>93)
        MessageBox.Show("Enter a value between -1 and 31");
      else
      {
        if (Servo != null)
        {
          Servo.MotorIndex = (short)val;
          SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
        }
      }
    }

    private void AvoidList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A null selection, such as while the list is being cleared, changes nothing.
      if (AvoidList.SelectedItem != null && Servo != null)
      {
        Translation trans = AvoidList.SelectedItem as Translation;
        // Stores the entry's Key, not its display text, so the empty first entry stores an empty
        // string.
        if (trans != null)
          Servo.Avoid = trans.Key;
        else
          Servo.Avoid = AvoidList.SelectedItem.ToString();

        SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
      }
    }

    private void checkBoxReverse_Click(object sender, RoutedEventArgs e)
    {
      if (Servo != null)
      {
        // Reads the box after the click has toggled it, and treats a null state as false.
        Servo.Reverse = checkBoxReverse.IsChecked.HasValue?(bool)checkBoxReverse.IsChecked:false;
        SaveServo(Properties.Settings.Default.MotorDefinitionsFile);
      }
    }

    /// <summary>
    /// Used with the default definitions file by every edit handler, and with a user-chosen file by
    /// the window's Save As.
    /// </summary>
    public void SaveServo(string fileName)
    {
      if (!DontSave)
      {
        if (Servo != null)
        {
          // Servo.Save reports failure by returning a message rather than throwing. The message is
          // kept for the window's next refresh, because it is shown there.
          string err = Servo.Save(fileName);
          if (!string.IsNullOrEmpty(err))
            ErrorString = err;
        }
      }
    }

    /// <summary>
    /// Applies settings read from an XML motor element, then refills every field, including min,
    /// max and speed, from the updated servo.
    /// </summary>
    public void SetServoProperties( XmlElement node)
    {
      if (!DontSave)
      {
        if (Servo != null)
        {
          Servo.SetProperties(node);
          SetFromServo(Servo, true, MotorsOn);
        }
      }
    }
    /// <summary>
    /// Every caption and tooltip passes through Translator.GetText. The speed and acceleration
    /// tooltips depend on the machine type so that they state the limits the handlers enforce.
    /// </summary>
    private void FillMenuText(Machine.MachineType machType)
    {
      label1.Content = Translator.GetText("Norm");
      textBoxNorm.ToolTip = Translator.GetText("This shows the current value of the motor between 0 and 10 in model units. You can't set this directly.");
      label2.Content = Translator.GetText("Raw");
      textBoxRaw.ToolTip = Translator.GetText("This shows the current value of the motor in servo units. You can't set this directly.");
      label3.Content = Translator.GetText("Rest Pos.");
      textBoxRestPos.ToolTip = Translator.GetText("A value between 0 and 10 in model units which sets the default position for the motor");
      label4.Content = Translator.GetText("Min");
      textBoxMin.ToolTip = Translator.GetText("A value between 0 and 1000 in servo units which sets the minimum position for the motor");
      label5.Content = Translator.GetText("Max");
      textBoxMax.ToolTip = Translator.GetText("A value between 0 and 1000 in servo units which sets the maximum position for the motor");
      label6.Content = Translator.GetText("Speed");
      if (machType == Machine.MachineType.Pololu)
        textBoxSpeed.ToolTip = Translator.GetText("A value between 0 and 255 in servo units which sets the speed of the motor");
      else // original device
        textBoxSpeed.ToolTip = Translator.GetText("A value between 0 and 250 in servo units which sets the speed of the motor");
      label7.Content = Translator.GetText("Accel.");
      if (machType == Machine.MachineType.Pololu)
        textBoxAcceleration.ToolTip = Translator.GetText("A value between 0 and 255 in servo units which sets the acceleration of the motor");
      else // original device
        textBoxAcceleration.ToolTip = Translator.GetText("A value between 0 and 250 in servo units which sets the acceleration of the motor");
      label8.Content = Translator.GetText("Motor");
      textBoxMotor.ToolTip = Translator.GetText("This sets which set of pins on the board the motor is connected to");
      checkBoxReverse.Content = Translator.GetText("Reverse");
      checkBoxReverse.ToolTip = Translator.GetText("Check this to make the motor move the other way");
      label9.Content = Translator.GetText("Avoid");
      AvoidList.ToolTip = Translator.GetText("This is used for the lip motors to stop motors crashing into each other.  It limits this motor to the position of any motor selected here.");
      labelActive.ToolTip = Translator.GetText("This goes red when the motor is powered");
    }
  }
}
