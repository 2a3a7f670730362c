/*
 * Describes saved list view column settings: a config object owns a list of per-column entries,
 * which starts empty. New entries default to visible, an empty name and width 20.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SharpLib
  {
  public class ColumnConfig
    {
    public int Index { get; set; }
    public string Name { get; set; }
    public bool Visible { get; set; }
    public double Width { get; set; }
    public ColumnConfig()
      {
      this.Name = "";
      this.Visible = true;
      this.Width = 20;
      }
    }
  public class ListViewExConfig
    {
    public List<ColumnConfig> Columns { get; set; }
    public ListViewExConfig()
      {
      Columns = new List<ColumnConfig>();
      }
    }
  }
