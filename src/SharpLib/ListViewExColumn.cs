/*
 * Defines a grid view column that can be hidden and shown again without losing its width: hiding
 * saves the current width and shrinks the column to zero, and showing restores the saved width.
 * Its XAML content becomes the cell template, and its title is the header. Name, width limits and
 * alignment are kept for other code to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SharpLib
  {
  [ContentProperty("Content")]
  public class ListViewExColumn : GridViewColumn
    {
    public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(ListViewExColumn), new UIPropertyMetadata(""));
    public DataTemplate Content
      {
      get { return CellTemplate; }
      set { CellTemplate = value; }
      }
    public bool Visible
      {
      get { return _visible; }
      set
        {
        // Only a real change acts; hiding twice would otherwise overwrite the saved width with
        // zero.
        if (_visible != value)
          {
          _visible = value;
          if (value == true)
            {
            // Restores the width saved at hide time, or whatever SaveWidth was set to; NaN there
            // makes a grid view column auto-size.
            Width = _saveWidth;
            }
          else
            {
            _saveWidth = ActualWidth;
            Width = 0.0;
            }
          }
        }
      }
    public string Title
      {
      get { return (string)Header; }
      set { Header = value; }
      }
    public double SaveWidth
      {
      get { return _saveWidth; }
      set { _saveWidth = value; }
      }
    /// <summary>
    /// Min and max width are only stored; this class applies neither of them to Width.
    /// </summary>
    public double MinWidth
      {
      get { return _minWidth; }
      set { _minWidth = value; }
      }
    public double MaxWidth
      {
      get { return _maxWidth; }
      set { _maxWidth = value; }
      }
    public string Name
      {
      get { return (string)GetValue(NameProperty); }
      set { SetValue(NameProperty, value); }
      }
    public HorizontalAlignment HorizontalAlignment
      {
      get { return _horizontalAlignment; }
      set { _horizontalAlignment = value; }
      }
    double _saveWidth = double.NaN;
    bool _visible = true;
    double _minWidth = 10;
    double _maxWidth = double.NaN;
    HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Center;
    }
  }
