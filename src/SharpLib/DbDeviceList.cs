/*
 * Keeps an in-memory list of device table rows in step with the database. Load replaces the list
 * with a full select ordered by key. Insert and Delete each run one SQL statement and change the
 * list only when the statement reports success, and the range methods loop over Insert and Delete.
 * Because Items is an ObservableCollection, bound views see each add and remove.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharpLib
{
	public class DbDeviceList
	{
        // ---------------------------------------------------------------------
        // Внутренние переменные
        // ---------------------------------------------------------------------
		DatabasePostgre _database;
		ObservableCollection<DbDeviceItem> _items;

        // -------------------------------------------------------------------------
        // Свойства
        // -------------------------------------------------------------------------
		public ObservableCollection<DbDeviceItem> Items { get { return _items; } set { _items = value; } }

        // -------------------------------------------------------------------------
        // Конструктор
        // -------------------------------------------------------------------------
		public DbDeviceList(DatabasePostgre database)
		{
			_database = database;
			_items = new ObservableCollection<DbDeviceItem>();
		}

        // -------------------------------------------------------------------------
        // Методы
        // -------------------------------------------------------------------------
		public void Load()
		{
			// Creates a new collection instead of clearing the old one. Anyone still holding the
			// old Items reference, or its change events, will not see the reloaded rows. If the
			// query returns null, the list stays empty.
			_items = new ObservableCollection<DbDeviceItem>();
			DataTable tab = _database.ExecuteGetTable("Select * from device ORDER BY device_id");
			if (tab != null)
			{
				foreach (DataRow row in tab.Rows)
				{
					DbDeviceItem item = new DbDeviceItem(row);
					_items.Add(item);
				}
			}
		}
		public DbDeviceItem Insert(MirevelDeviceTyp typ, int serial, string name, string desc)
		{
			DbDeviceItem item = new DbDeviceItem(typ, serial, name, desc);

			// Lists every column except the key. device_data_size comes from the buffer length,
			// which is 0 for a new item.
			PostgreSqlBuilder bld = new PostgreSqlBuilder("device");
			bld.Add("device_number", item.Serial);
			bld.Add("type", item.Typ);
			bld.Add("state", item.State);
			bld.Add("flags", item.Flags);
			bld.Add("name", item.Name);
			bld.Add("description", item.Desc);
			bld.Add("password", item.Pass);
			bld.Add("capture_time", item.CaptureTime);
			bld.Add("settings", item.Settings);
			bld.Add("device_data_size", item.Data.Length);
			bld.Add("device_data", item.Data);
			bld.Add("device_info", item.Info);
			bld.Add("signal_info", item.Signal);

			// The scalar result of the insert is taken as the new device_id. A non-null result is
			// unboxed as int, so it must come back as a 32-bit integer.
			string sql = bld.GetInsertText(DbDeviceItem.PRIMARY_KEY);
			object result = _database.ExecuteScalar(sql);
			if (result != null)
			{
				item.Id = (int)result;
				_items.Add(item);
				return item;
			}
			// A null scalar means no key came back: the item is not added to the list and null is
			// returned.
			return null;
		}
		public bool InsertRange(MirevelDeviceTyp typ, int serialFrom, int count)
		{
			// Serials run upward from serialFrom. serialFrom 100 with count 3 inserts 100, 101 and
			// 102, named "Имя 100" and so on. The loop stops at the first failed insert, and rows
			// already inserted stay. A count of 0 or less inserts nothing and returns true.
			for (int ii = 0; ii < count; ii++)
			{
				int serial = serialFrom + ii;
				string name = "Имя " + serial.ToString();
				string desc = "Описание " + serial.ToString();
				if (Insert(typ, serial, name, desc) == null) return false;
			}
			return true;
		}
        public bool Delete(DbDeviceItem item)
        {
            PostgreSqlBuilder bld = new PostgreSqlBuilder("device");
            bld.AddWhere("device_id", item.Id);
            string sql = bld.GetDeleteText();
            // Any return other than -1 counts as success, including 0 rows affected. The item is
            // then dropped from the list.
            if (_database.ExecuteNonQuery(sql) != -1)
            {
                _items.Remove(item);
                return true;
            }
            return false;
        }
        public bool DeleteRange(int serialFrom, int serialTo)
        {
			// -1 on either side means no bound. DeleteRange(-1, -1) takes every loaded item, and
			// DeleteRange(5, -1) takes serials 5 and up.
			if (serialFrom == -1) serialFrom = int.MinValue;
			if (serialTo == -1) serialTo = int.MaxValue;
			// Matches are collected first because Delete removes from _items, and removing while
			// enumerating _items would throw. Only items in the loaded list are considered.
			List<DbDeviceItem> range = new List<DbDeviceItem>();
			foreach (DbDeviceItem item in _items)
			{
				if (item.Serial >= serialFrom && item.Serial <= serialTo)
				{
					range.Add(item);
				}
			}
			foreach (DbDeviceItem item in range)
			{
				// Stops at the first failed delete; earlier deletes remain done.
				if (!Delete(item)) return false;
			}
			return true;
        }

	} // End of class
}
