/*
 * Base comparer for list view sorting: Compare asks the subclass to compare two rows by the
 * current ColumnName and flips the sign for descending order, so a result of 1 becomes -1. Helper
 * methods compare strings or boxed ints.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SharpLib
  {
  public abstract class ListViewExSorter : IComparer
    {
    public ListSortDirection Direction;
    public string ColumnName;
    public ListViewExSorter()
      {
      Direction = ListSortDirection.Ascending;
      ColumnName = "";
      }
    protected int CompareString(Object x, Object y)
      {
      string s1 = x as string;
      string s2 = y as string;
      return s1.CompareTo(s2);
      }
    protected int CompareInt(Object x, Object y)
      {
      // Unboxing needs values boxed as int exactly; a boxed long or short throws
      // InvalidCastException.
      int i1 = (int)x;
      int i2 = (int)y;
      return i1.CompareTo(i2);
      }
    public int Compare(object x, object y)
      {
      int value = CompareByColumn(x, y, ColumnName);
      if (Direction == ListSortDirection.Descending)
        value *= -1;
      return value;
      }
    public abstract int CompareByColumn(object x, object y, string columnName);
    }
  }
