/*
 * Maps rows of the client table to DbStaffItem objects and keeps them in an observable list that
 * DbStaffList changes along with the table. Load replaces the list with every row read. Insert and
 * Delete run a generated statement first and change the list only when the database call reports
 * success. The range methods loop over these single-row calls and stop at the first failure, which
 * leaves the earlier rows already written.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharpLib
{
	public class DbStaffItem
	{
		public const string TABLE_NAME = "client";
		public const string PRIMARY_KEY = "client_id";

		private int _id;
		private int _objectId;
		private int _number;
		private int _typ;
		private int _state;
		private int _flags;
		private string _name;
		private string _settings;

		public int Id
		{
			get { return _id; } 
			set { _id = value; }
		}
		
		public int ObjectId
		{
			get { return _objectId; } 
			set { _objectId = value; }
		}
		
		public int Number
		{
			get { return _number; } 
			set { _number = value; }
		}
		
		public int Typ
		{
			get { return _typ; } 
			set { _typ = value; }
		}
		
		public int State
		{
			get { return _state; } 
			set { _state = value; }
		}
		
		public int Flags
		{
			get { return _flags; } 
			set { _flags = value; }
		}
		
		public string Name
		{
			get { return _name; } 
			set { _name = value; }
		}

		public string Settings
		{
			get { return _settings; }
			set { _settings = value; }
		}

		public DbStaffItem(DataRow row)
		{
			Load(row);
		}

		/// <summary>
		/// Builds an unsaved item: Id stays 0 until Insert stores the key returned by the database,
		/// and type, state and flags start at 0.
		/// </summary>
		public DbStaffItem(int objectId, int number, string name, string settings)
		{
			_id = 0;
			_objectId = objectId;
			_number = number;
			_typ = 0;
			_state = 0;
			_flags = 0;
			_name = name;
			_settings = settings;
		}
		
		void Load(DataRow row)
		{
			_id = row.ToIntEx(PRIMARY_KEY);
			_objectId = row.ToIntEx("object_id");
			_number = row.ToIntEx("client_number");
			_typ = row.ToIntEx("type");
			_state = row.ToIntEx("state");
			_flags = row.ToIntEx("flags");
			_name = row.ToStringEx("name");
			_settings = row.ToStringEx("settings");
		}

		/// <summary>
		/// Compares this item with x by the property whose name is given; an unknown name gives 0,
		/// so the items count as equal. The Name and Settings cases need a non-null value on this
		/// item.
		/// </summary>
		public int CompareTo(DbStaffItem x, string field)
		{
			switch (field)
			{
			case "Id": return Id.CompareTo(x.Id);
			case "ObjectId": return ObjectId.CompareTo(x.ObjectId);
			case "Number": return Number.CompareTo(x.Number);
			case "Typ": return Typ.CompareTo(x.Typ);
			case "State": return State.CompareTo(x.State);
			case "Flags": return Flags.CompareTo(x.Flags);
			case "Name": return Name.CompareTo(x.Name);
			case "Settings": return Settings.CompareTo(x.Settings);
			}
			return 0;
		}
		
		/// <summary>
		/// The primary key is not added here; Insert passes its name to GetInsertText and reads the
		/// new id from the scalar result.
		/// </summary>
		public PostgreSqlBuilder GetBuilder()
		{
			PostgreSqlBuilder builder = new PostgreSqlBuilder(TABLE_NAME);
			
			builder.Add("object_id", ObjectId);
			builder.Add("client_number", Number);
			builder.Add("type", Typ);
			builder.Add("state", State);
			builder.Add("flags", Flags);
			builder.Add("name", Name);
			builder.Add("settings", Settings);

			return builder;
		}
	}

	public class DbStaffList
	{
		private DatabasePostgre _database;
		private ObservableCollection<DbStaffItem> _items;

		public ObservableCollection<DbStaffItem> Items
		{
			get { return _items; }
			set { _items = value; }
		}

		public DbStaffList(DatabasePostgre database)
		{
			_database = database;
			_items = new ObservableCollection<DbStaffItem>();
		}

		public void Load()
		{
			// Load assigns a fresh collection, so code holding the previous Items reference keeps
			// the old contents; when no table comes back, the list stays empty.
			_items = new ObservableCollection<DbStaffItem>();

			DataTable dataTable = _database.ExecuteGetTable("Select * from client");
			if (dataTable != null)
			{
				foreach (DataRow row in dataTable.Rows)
				{
					DbStaffItem item = new DbStaffItem(row);
					_items.Add(item);
				}
			}
		}

		public DbStaffItem Insert(int objectId, int number, string name, string settings)
		{
			DbStaffItem item = new DbStaffItem(objectId, number, name, settings);

			string query = item.GetBuilder().GetInsertText(DbStaffItem.PRIMARY_KEY);
			object scalar = _database.ExecuteScalar(query);
			// A null scalar counts as failure, so nothing is added and null is returned; the cast
			// requires the returned key to be a boxed int.
			if (scalar != null)
			{
				item.Id = (int)scalar;
				_items.Add(item);
				return item;
			}
			return null;
		}

		/// <summary>
		/// Inserts count items numbered upward from staffFrom: staffFrom 5 and count 3 add numbers
		/// 5, 6 and 7, each named from its number. A count of zero or less inserts nothing and
		/// returns true.
		/// </summary>
		public bool InsertRange(int objectId, int staffFrom, int count)
		{
			for(int i = 0; i < count; i++)
			{
				int number = staffFrom + i;
				string name = "Персонал " + number.ToString();
				if (Insert(objectId, number, name, "") == null)
				{
					return false;
				}
			}
			return true;
		}

		public bool Delete(DbStaffItem item)
		{
			PostgreSqlBuilder builder = new PostgreSqlBuilder("client");
			builder.AddWhere("client_id", item.Id);

			string query = builder.GetDeleteText();
			// A result of -1 is taken as failure, and the item then stays in the list.
			if (_database.ExecuteNonQuery(query) != -1)
			{
				_items.Remove(item);
				return true;
			}
			return false;
		}

		public bool DeleteRange(int objectId, int staffFrom, int staffTo)
		{
			// -1 for either bound leaves that side open: staffFrom 5 with staffTo -1 selects every
			// item of objectId numbered 5 or more.
			if (staffFrom == -1)
				staffFrom = Int32.MinValue;

			if (staffTo == -1)
				staffTo = Int32.MaxValue;

			// Matches are collected first because Delete removes from _items, and changing the
			// collection while a foreach enumerates it would throw.
			List<DbStaffItem> deleteItems = new List<DbStaffItem>();
			foreach(DbStaffItem item in _items)
			{
				if(item.ObjectId == objectId && item.Number >= staffFrom && item.Number <= staffTo)
				{
					deleteItems.Add(item);
				}
			}

			foreach(DbStaffItem item in deleteItems)
			{
				if(!Delete(item))
				{
					return false;
				}
			}
			return true;
		}

	}

}
