/*
 * Sorts bench table rows by column name and passes the comparison to BenchItem.CompareTo. Both
 * rows must be BenchItem, or the casts throw.
 */
using System;

using SharpLib;
using SharpLib.Win;

namespace SymeRel
{
	//= Сортировка плат в таблице.
	////////////////////////////////////////////////////////////////////////////////
	public class BenchItemSorter : ListViewExSorter
	{
		//= Методы.
		//////////////////////////////////////////////////////////////////////////
		
		// Сравнение строк.
		public override int CompareByColumn(object x, object y, string field)
		{
			BenchItem d1 = (BenchItem)x;
			BenchItem d2 = (BenchItem)y;
			return d1.CompareTo(d2, field);
		}
	}
}
