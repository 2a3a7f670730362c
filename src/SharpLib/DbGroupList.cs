/*
 * Keeps an in-memory list of objectgroup rows in step with the database. Load replaces the list
 * with a full select ordered by group_id. Insert and Delete each run one statement built by
 * PostgreSqlBuilder and touch the list only on success, and the range methods loop over them.
 * SearchByNumber looks up a group by its number in the loaded list only, without querying the
 * table.
 */
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharpLib
{
    public class DbGroupList
	{
        // ---------------------------------------------------------------------
        // Внутренние переменные
        // ---------------------------------------------------------------------
		DatabasePostgre _database;
		ObservableCollection<DbGroupItem> _items;

        // -------------------------------------------------------------------------
        // Свойства
        // -------------------------------------------------------------------------
		public ObservableCollection<DbGroupItem> Items { get { return _items; } set { _items = value; } }

        // -------------------------------------------------------------------------
        // Конструктор
        // -------------------------------------------------------------------------
		public DbGroupList(DatabasePostgre database)
		{
			_database = database;
			_items = new ObservableCollection<DbGroupItem>();
		}

        // -------------------------------------------------------------------------
        // Методы
        // -------------------------------------------------------------------------
		public void Load()
		{
			// Creates a new collection, so holders of the old Items reference do not see reloaded
			// rows. A null result leaves the list empty.
			_items = new ObservableCollection<DbGroupItem>();
			DataTable tab = _database.ExecuteGetTable("Select * from objectgroup ORDER BY group_id");
			if (tab != null)
			{
				foreach (DataRow row in tab.Rows)
				{
					DbGroupItem item = new DbGroupItem(row);
					_items.Add(item);
				}
			}
		}
		public DbGroupItem Insert(int number, string name, string desc, int autoprocess)
		{
			DbGroupItem item = new DbGroupItem(number, name, desc, autoprocess);

			// Writes every column except group_id. ExtNumber equals Number for a new group.
			PostgreSqlBuilder bld = new PostgreSqlBuilder("objectgroup");
			bld.Add("group_number", item.Number);
			bld.Add("group_ext_number", item.ExtNumber);
			bld.Add("name", item.Name);
			bld.Add("description", item.Desc);
			bld.Add("group_type", item.Typ);
			bld.Add("settings", item.Settings);
			bld.Add("autoprocess", item.Autoprocess);
			bld.Add("server_id", item.ServerId);

			// The scalar result is taken as the new group_id and unboxed as int. A null result
			// leaves the list unchanged, and the method returns null.
			string sql = bld.GetInsertText(DbGroupItem.PRIMARY_KEY);
			object result = _database.ExecuteScalar(sql);
			if (result != null)
			{
				item.Id = (int)result;
				_items.Add(item);
				return item;
			}
			return null;
		}
		public bool InsertRange(int groupFrom, int count, int autoprocess)
		{
			// Numbers run upward from groupFrom. groupFrom 10 with count 2 inserts groups 10 and
			// 11, named "Имя 10" and "Имя 11", both with the same autoprocess. Insertion stops at
			// the first failure, and earlier inserts stay. A count of 0 or less returns true.
			for (int ii = 0; ii < count; ii++)
			{
				int number = groupFrom + ii;
				string name = "Имя " + number.ToString();
				string desc = "Описание " + number.ToString();
				if (Insert(number, name, desc, autoprocess) == null) return false;
			}
			return true;
		}
        public bool Delete(DbGroupItem item)
        {
            PostgreSqlBuilder bld = new PostgreSqlBuilder("objectgroup");
            bld.AddWhere("group_id", item.Id);
            string sql = bld.GetDeleteText();
            // Only -1 from ExecuteNonQuery counts as failure. Zero rows affected still removes the
            // item from the list.
            if (_database.ExecuteNonQuery(sql) != -1)
            {
                _items.Remove(item);
                return true;
            }
            return false;
        }
        public bool DeleteRange(int groupFrom, int groupTo)
        {
			// -1 on either side means unbounded, so DeleteRange(-1, 3) takes every loaded group
			// numbered 3 or less.
			if (groupFrom == -1) groupFrom = int.MinValue;
			if (groupTo == -1) groupTo = int.MaxValue;
			// Matches are collected before deleting, because Delete removes from _items and
			// changing a collection during its own enumeration throws.
			List<DbGroupItem> range = new List<DbGroupItem>();
			foreach (DbGroupItem item in _items)
			{
				if (item.Number >= groupFrom && item.Number <= groupTo)
				{
					range.Add(item);
				}
			}
			foreach (DbGroupItem item in range)
			{
				// Stops at the first failed delete; earlier deletes remain done.
				if (!Delete(item)) return false;
			}
			return true;
		}
        public DbGroupItem SearchByNumber(int number)
        {
            // Returns the first loaded group with that number, or null if none matches.
            DbGroupItem item = (from i in _items where i.Number == number select i).FirstOrDefault();
            return item;
        }

    } // End of class
}
