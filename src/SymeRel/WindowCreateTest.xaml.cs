/*
 * Dialog that collects the parameters for generating a test configuration. The user picks an
 * object count, objects per device, objects per group, a device type and whether to create plans.
 * UpdateCounts derives the device and group counts by integer division and writes them into
 * labels. DeviceCount and GroupCount then read those labels back. The OK handler only sets
 * DialogResult, so the caller reads the public properties after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SharpLib;


namespace SymeRel
{
  public partial class WindowCreateTest
  {
    /// <summary>
    /// Object count at or above which a checked plan box triggers a warning.
    /// </summary>
    private const int MAX_OBJECTS_WITH_PLAN = 1000;

    #region Property

    public int GroupCount
    {
      get { return PART_labelGroups.Content.ToIntEx(); }
    }


    /// <summary>
    /// The value comes from the text of the selected ComboBoxItem.
    /// </summary>
    public int ObjectCount
    {
      get
      {
        int res = 0;

        if ( PART_comboBoxObjects != null )
          res = ( ( (ComboBoxItem)PART_comboBoxObjects.SelectedItem ).Content as string ).ToIntEx();

        return res;
      }
    }


    public int RazdelCount
    {
      get
      {
        int res = 0;

        if ( PART_comboBoxRazdels != null )
          res = ( ( (ComboBoxItem)PART_comboBoxRazdels.SelectedItem ).Content as string ).ToIntEx();

        return res;
      }
    }


    public int DeviceCount
    {
      get { return PART_labelDevices.Content.ToIntEx(); }
    }


    public int ObjectByGroupCount
    {
      get
      {
        int res = 0;

        if ( PART_comboBoxObjectsByGroup != null )
          res = ( ( (ComboBoxItem)PART_comboBoxObjectsByGroup.SelectedItem ).Content as string ).ToIntEx();

        return res;
      }
    }


    public MirevelDeviceTyp DeviceTyp
    {
      get { return ( PART_comboBoxTyp.SelectedItem as MirevelDeviceInfo ).Typ; }
    }


    public bool IsCreatePlan
    {
      get { return PART_checkBoxPlan.IsChecked == true; }
    }
    #endregion


    public WindowCreateTest()
    {
      InitializeComponent();

      this.Owner = Program.CurrentWindow;

      PART_comboBoxTyp.ItemsSource = MirevelDevices.Devices;
      // The device type box lists MirevelDevices.Devices, and UpdateCounts runs once so the labels
      // match the initial selections.
      PART_comboBoxTyp.SelectedItem = MirevelDevices.IndexOf( MirevelDeviceTyp.Mirag_M8_03 );

      UpdateCounts();
    }


    private void UpdateCounts()
    {
      // The handler can run while InitializeComponent is still creating controls, before the
      // labels exist, so updates are skipped until then.
      if ( PART_labelDevices != null )
      {
        // Integer division truncates. For example, 1000 objects with 4 per device gives 250
        // devices, and 1000 objects with 30 per group gives 33 groups.
        PART_labelDevices.Content = ( ObjectCount / RazdelCount );
        PART_labelGroups.Content = ( ObjectCount / ObjectByGroupCount );

        if ( ObjectCount >= MAX_OBJECTS_WITH_PLAN && IsCreatePlan )
          WindowMessageBox.ShowWarning( "Для большого количества объектов рекомендуется не создавать планы. Уберите 'галку' в настройке 'Создавать план для объекта'" );

        // GroupCount reads back the label just set, so it is zero whenever ObjectCount is smaller
        // than ObjectByGroupCount.
        if ( GroupCount == 0 )
          WindowMessageBox.ShowWarning( "Количество объектов в группе равно 0, т.к. количество объектов меньше количества групп. Увеличьте количество объектов или уменьшите количество групп" );
      }
    }


    private void PART_comboBoxObjects_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      UpdateCounts();
    }


    private void OkCancelControl_OkClick( object sender, RoutedEventArgs e )
    {
      this.DialogResult = true;
    }
  }
}
