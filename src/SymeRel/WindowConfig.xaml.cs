/*
 * Dialog for editing the shared Program.Config settings. The constructor makes the main window the
 * owner and runs Load, which copies each config value into its text box through the private
 * properties. Those properties read and write the controls directly, parsing numeric text with
 * ToIntEx or ToUInt32Ex. The OK handler runs Save, which copies every property back into
 * Program.Config, persists it with Program.SaveConfig, and then closes the dialog. Only the OK
 * handler shown here saves, so any other close leaves Program.Config unchanged.
 */
using System.Windows;
using System.Windows.Controls;

using SharpLib;


namespace SymeRel
{
  public partial class WindowConfig
  {
    #region Property

    /// <summary>
    /// The text box is the only storage for these settings; nothing is cached in fields, so Save
    /// reads whatever the user last typed.
    /// </summary>
    private string Host
    {
      get { return PART_textEditHost.Text; }
      set { PART_textEditHost.Text = value; }
    }


    private string AdminLogin
    {
      get { return PART_textEditAdminLogin.Text; }
      set { PART_textEditAdminLogin.Text = value; }
    }


    private string AdminPassword
    {
      get { return PART_textEditAdminPassword.Text; }
      set { PART_textEditAdminPassword.Text = value; }
    }


    /// <summary>
    /// Numbers round-trip as text: Load formats with ToStringEx and Save parses with ToIntEx, with
    /// no range check on the port here.
    /// </summary>
    private int Port
    {
      get { return PART_textEditPort.Text.ToIntEx(); }
      set { PART_textEditPort.Text = value.ToStringEx(); }
    }


    private int PortCli
    {
      get { return PART_textEditPortCli.Text.ToIntEx(); }
      set { PART_textEditPortCli.Text = value.ToStringEx(); }
    }

    private int Serial
    {
      get { return PART_textEditSerial.Text.ToIntEx(); }
      set { PART_textEditSerial.Text = value.ToStringEx(); }
    }


    /// <summary>
    /// Counts and start numbers are unsigned and are written in base 10 (ToStringEx(10)), then read
    /// back with ToUInt32Ex.
    /// </summary>
    private uint TestAmountOfUsers
    {
      get { return PART_textAmountOfUsers.Text.ToUInt32Ex(); }
      set { PART_textAmountOfUsers.Text = value.ToStringEx( 10 ); }
    }


    private uint TestAmountOfGroups
    {
      get { return PART_textAmountOfGroups.Text.ToUInt32Ex(); }
      set { PART_textAmountOfGroups.Text = value.ToStringEx( 10 ); }
    }


    private uint TestAmountOfDevices
    {
      get { return PART_textAmountOfDevices.Text.ToUInt32Ex(); }
      set { PART_textAmountOfDevices.Text = value.ToStringEx( 10 ); }
    }


    private uint TestAmountOfPartitions
    {
      get { return PART_textAmountOfPartitions.Text.ToUInt32Ex(); }
      set { PART_textAmountOfPartitions.Text = value.ToStringEx( 10 ); }
    }


    private uint TestStartNumberOfGroups
    {
      get { return PART_textStartNumberOfGroups.Text.ToUInt32Ex(); }
      set { PART_textStartNumberOfGroups.Text = value.ToStringEx( 10 ); }
    }


    private uint TestStartNumberOfObjects
    {
      get { return PART_textStartNumberOfObjects.Text.ToUInt32Ex(); }
      set { PART_textStartNumberOfObjects.Text = value.ToStringEx( 10 ); }
    }


    private uint TestStartNumberOfDevices
    {
      get { return PART_textStartNumberOfDevices.Text.ToUInt32Ex(); }
      set { PART_textStartNumberOfDevices.Text = value.ToStringEx( 10 ); }
    }

    #endregion

    public WindowConfig()
    {
      InitializeComponent();
      // The owner is set before Load so the dialog is tied to the current main window, which keeps
      // it above that window.
      this.Owner = Program.CurrentWindow;
      Load();
    }


    /// <summary>
    /// Each property setter writes into a control, so Load must run after InitializeComponent has
    /// created the controls.
    /// </summary>
    private void Load()
    {
      Host = Program.Config.Host;
      AdminLogin = Program.Config.AdminLogin;
      AdminPassword = Program.Config.AdminPassword;
      Port = Program.Config.Port;
      PortCli = Program.Config.PortCli;
      Serial = Program.Config.TestSerial;

      TestAmountOfUsers = Program.Config.AmountOfUsers;
      TestAmountOfGroups = Program.Config.AmountOfGroups;
      TestAmountOfDevices = Program.Config.AmountOfDevices;
      TestAmountOfPartitions = Program.Config.AmountOfPartitions;

      TestStartNumberOfGroups = Program.Config.StartNumberOfGroups;
      TestStartNumberOfObjects = Program.Config.StartNumberOfObjects;
      TestStartNumberOfDevices = Program.Config.StartNumberOfDevices;

      // The serial field is shown only when mirevel.ini exists in the program folder. When hidden,
      // it still holds the loaded value, so Save writes that value back unchanged.
      if ( !Files.IsExists( Program.DirName + "\\mirevel.ini" ) )
      {
        PART_labelSerial.Visibility = Visibility.Collapsed;
        PART_textEditSerial.Visibility = Visibility.Collapsed;
      }
    }


    /// <summary>
    /// Every field is assigned before SaveConfig, so one persist call writes all edits together,
    /// including the hidden serial field.
    /// </summary>
    private void Save()
    {
      Program.Config.Host = Host;
      Program.Config.AdminLogin = AdminLogin;
      Program.Config.AdminPassword = AdminPassword;
      Program.Config.Port = Port;
      Program.Config.PortCli = PortCli;
      Program.Config.TestSerial = Serial;

      Program.Config.AmountOfUsers = TestAmountOfUsers;
      Program.Config.AmountOfGroups = TestAmountOfGroups;
      Program.Config.AmountOfDevices = TestAmountOfDevices;
      Program.Config.AmountOfPartitions = TestAmountOfPartitions;

      Program.Config.StartNumberOfGroups = TestStartNumberOfGroups;
      Program.Config.StartNumberOfObjects = TestStartNumberOfObjects;
      Program.Config.StartNumberOfDevices = TestStartNumberOfDevices;

      Program.SaveConfig();
    }

    private void OkCancelControl_OkClick( object sender, RoutedEventArgs e )
    {
      Save();
      // Setting DialogResult closes a dialog opened with ShowDialog, and the call then returns
      // true.
      this.DialogResult = true;
    }
  }
}
