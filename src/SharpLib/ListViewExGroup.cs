/*
 * Describes one list view group by name, display text and template; XAML child content is assigned
 * to Template. The values sit in plain fields, not dependency properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SharpLib
  {
  [ContentProperty("Template")]
  public class ListViewExGroup : DependencyObject
    {
    public string GroupName
      {
      get { return _groupName; }
      set { _groupName = value; }
      }
    public string GroupText
      {
      get { return _groupText; }
      set { _groupText = value; }
      }
    public DataTemplate Template
      {
      get { return _template; }
      set { _template = value; }
      }
    string _groupName;
    string _groupText;
    DataTemplate _template;
    }
  }
