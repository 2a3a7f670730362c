/*
 * Maps rows of the object and objectimage PostgreSQL tables to editable items and keeps in-memory
 * lists of them. Each list loads rows into an ObservableCollection. It writes inserts, updates and
 * deletes through DatabasePostgre and changes its collection only after the database call
 * succeeds. Both item types build their column set in GetBuilder, which serves both insert and
 * update text. A plan item also stores its markers as a comma-separated string of serialized
 * DbPlanImageObject records, which LoadPoints parses whenever the item is built.
 */
using System;
using System.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Npgsql;
using Mirevel.Pcn;
using System.Windows;
using System.Data;

//=============================================================================
namespace SharpLib
{
/// <summary>
/// Объект системы
/// </summary>
public class DbObjectItem
{
   public const string TABLE_NAME = "object";
   public const string PRIMARY_KEY = "object_id";

   internal DatabasePostgre _database;
   private int _id;
   private int _groupId;
   private int _number;
   private int _extNumber;
   private int _deviceId;
   private int _razdel;
   private int _typ;
   private int _state;
   private int _stateMask;
   private int _flags;
   private int _liveTimeout;
   private int _messageId;
   private int _keyNumber;
   private int _scheduleInterval;
   private string _name;
   private string _desc;
   private string _pass;
   private DateTime _createTime;
   private MsrjDataSettings _settings;
   private string _filter;
   private string _guid;
   private string _gbr;

   private byte[] _data;

#region Параметры
/// <summary>
///  Id из базы данных
/// </summary>
public int Id
{
   get { return _id; }
   set { _id = value; }
}
/// <summary>
/// Id группы
/// </summary>
public int GroupId
{
   get { return _groupId; }
   set { _groupId = value; }
}

/// <summary>
/// Номер
/// </summary>
public int Number
{
   get { return _number; }
   set { _number = value; }
}
public int ExtNumber
{
   get { return _extNumber; }
   set { _extNumber = value; }
}
public int DeviceId
{
   get { return _deviceId; }
   set { _deviceId = value; }
}
public int Razdel
{
   get { return _razdel; }
   set { _razdel = value; }
}
/// <summary>
/// Тип
/// </summary>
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
public int StateMask
{
   get { return _stateMask; }
   set { _stateMask = value; }
}
public int Flags
{
   get { return _flags; }
   set { _flags = value; }
}
/// <summary>
/// Тайм
/// </summary>
public int LiveTimeout
{
   get { return _liveTimeout; }
   set { _liveTimeout = value; }
}
public int MessageId
{
   get { return _messageId; }
   set { _messageId = value; }
}
public int KeyNumber
{
   get { return _keyNumber; }
   set { _keyNumber = value; }
}
public int ScheduleInterval
{
   get { return _scheduleInterval; }
   set { _scheduleInterval = value; }
}
/// <summary>
/// Имя
/// </summary>
public string Name
{
   get { return _name; }
   set { _name = value; }
}
/// <summary>
/// Описание
/// </summary>
public string Desc
{
   get { return _desc; }
   set { _desc = value; }
}
/// <summary>
/// Пароль
/// </summary>
public string Pass
{
   get { return _pass; }
   set { _pass = value; }
}
public DateTime CreateTime
{
   get { return _createTime; }
   set { _createTime = value; }
}
/// <summary>
/// Параметры
/// </summary>
public MsrjDataSettings Settings
{
   get { return _settings; }
   set { _settings = value; }
}
/// <summary>
/// Фильтр
/// </summary>
public string Filter
{
   get { return _filter; }
   set { _filter = value; }
}
/// <summary>
/// Guid
/// </summary>
public string Guid
{
   get { return _guid; }
   set { _guid = value; }
}
public string Gbr
{
   get { return _gbr; }
   set { _gbr = value; }
}
public byte[] Data
{
   get { return _data; }
   set { _data = value; }
}

/// <summary>
/// Состояние синхронизации
/// </summary>
public EnumCompareState CompareState { get; set; }

#endregion

/// <summary>
/// Defaults for a row not yet in the database. Id stays 0 until Insert stores the generated key.
/// ExtNumber starts equal to Number, KeyNumber starts at -1 rather than 0, and Guid is a fresh
/// uppercase GUID string. CreateTime takes the local clock at construction, not at insert.
/// </summary>
public DbObjectItem(int groupid, int number, string name, string desc)
{
   CompareState = EnumCompareState.Unknown;
   _id = 0;
   _groupId = groupid;
   _number = number;
   _extNumber = number;
   _deviceId = 0;
   _razdel = 0;
   _typ = 0;
   _state = 0;
   _stateMask = 0;
   _flags = 0;
   _liveTimeout = 0;
   _messageId = 0;
   _keyNumber = -1;
   _scheduleInterval = 0;
   _name = name;
   _desc = desc;
   _pass = "";
   _createTime = DateTime.Now;
   _settings = new MsrjDataSettings();
   _filter = "";
   _guid = System.Guid.NewGuid().ToString().ToUpper();
   _gbr = "";
   _data = new byte[0];
}
/// <summary>
/// Builds an item from a query row and keeps the database reference that Save uses; Insert sets
/// it for the items it creates.
/// </summary>
public DbObjectItem(DatabasePostgre database, DataRow row)
{
   CompareState = EnumCompareState.Unknown;
   _database = database;
   // Settings must exist before Load, because Load assigns to its Value rather than replacing the
   // object.
   _settings = new MsrjDataSettings();
   Load(row);
}
private void Load(DataRow row)
{
   _id = row.ToIntEx(PRIMARY_KEY);
   _groupId = row.ToIntEx("group_id");
   _number = row.ToIntEx("object_number");
   _extNumber = row.ToIntEx("object_ext_number");
   _deviceId = row.ToIntEx("device_id");
   _razdel = row.ToIntEx("partition_number");
   _typ = row.ToIntEx("type");
   _state = row.ToIntEx("state");
   _stateMask = row.ToIntEx("state_mask");
   _flags = row.ToIntEx("flags");
   _liveTimeout = row.ToIntEx("live_timeout");
   _messageId = row.ToIntEx("message_id");
   _keyNumber = row.ToIntEx("key_number");
   _scheduleInterval = row.ToIntEx("schedule_interval");
   _name = row.ToStringEx("name");
   _desc = row.ToStringEx("description");
   _pass = row.ToStringEx("password");
   _createTime = row.ToDateTimeEx("capture_time");
   // Settings is kept as a wrapper, and only its Value string goes into and out of the settings
   // column.
   _settings.Value = row.ToStringEx("settings");
   _filter = row.ToStringEx("filter");
   _guid = row.ToStringEx("object_guid");
   _gbr = row.ToStringEx("gbr");
   _data = row.ToBufferEx("object_data");
}
/// <summary>
/// Compares this item with x on the property whose name is given, for sorting by a chosen column.
/// It returns 0 for a name not listed, including Data, so an unknown field leaves the order
/// unchanged. String properties use String.CompareTo, which is culture-sensitive.
/// </summary>
public int CompareTo(DbObjectItem x, string field)
{
   switch (field)
   {
      case "Id": { return Id.CompareTo(x.Id); }
      case "GroupId": { return GroupId.CompareTo(x.GroupId); }
      case "Number": { return Number.CompareTo(x.Number); }
      case "ExtNumber": { return ExtNumber.CompareTo(x.ExtNumber); }
      case "DeviceId": { return DeviceId.CompareTo(x.DeviceId); }
      case "Razdel": { return Razdel.CompareTo(x.Razdel); }
      case "Typ": { return Typ.CompareTo(x.Typ); }
      case "State": { return State.CompareTo(x.State); }
      case "StateMask": { return StateMask.CompareTo(x.StateMask); }
      case "Flags": { return Flags.CompareTo(x.Flags); }
      case "LiveTimeout": { return LiveTimeout.CompareTo(x.LiveTimeout); }
      case "MessageId": { return MessageId.CompareTo(x.MessageId); }
      case "KeyNumber": { return KeyNumber.CompareTo(x.KeyNumber); }
      case "ScheduleInterval": { return ScheduleInterval.CompareTo(x.ScheduleInterval); }
      case "Name": { return Name.CompareTo(x.Name); }
      case "Desc": { return Desc.CompareTo(x.Desc); }
      case "Pass": { return Pass.CompareTo(x.Pass); }
      case "CreateTime": { return CreateTime.CompareTo(x.CreateTime); }
      case "Settings": { return Settings.Value.CompareTo(x.Settings.Value); }
      case "Filter": { return Filter.CompareTo(x.Filter); }
      case "Guid": { return Guid.CompareTo(x.Guid); }
      case "Gbr": { return Gbr.CompareTo(x.Gbr); }
   }
   return 0;
}
/// <summary>
/// Lists every stored column except the primary key, so the same builder serves Insert (which adds
/// the key as the returned column) and Save or Update (which add a WHERE on the key).
/// object_data_size is derived from Data, so a 3-byte Data writes 3 there. Data must not be null.
/// </summary>
public PostgreSqlBuilder GetBuilder()
{
   PostgreSqlBuilder b = new PostgreSqlBuilder(TABLE_NAME);
   b.Add("group_id", GroupId);
   b.Add("object_number", Number);
   b.Add("object_ext_number", ExtNumber);
   b.Add("device_id", DeviceId);
   b.Add("partition_number", Razdel);
   b.Add("type", Typ);
   b.Add("state", State);
   b.Add("state_mask", StateMask);
   b.Add("flags", Flags);
   b.Add("live_timeout", LiveTimeout);
   b.Add("message_id", MessageId);
   b.Add("key_number", KeyNumber);
   b.Add("schedule_interval", ScheduleInterval);
   b.Add("name", Name);
   b.Add("description", Desc);
   b.Add("password", Pass);
   b.Add("capture_time", CreateTime);
   b.Add("settings", Settings.Value);
   b.Add("filter", Filter);
   b.Add("object_guid", Guid);
   b.Add("object_data_size", Data.Length);
   b.Add("object_data", Data);
   b.Add("gbr", Gbr);
   return b;
}
/// <summary>
/// Writes all columns back to the row whose object_id equals Id. It reports success as any row
/// count other than -1, so an Id that matches no row still returns true.
/// </summary>
public bool Save()
{
   PostgreSqlBuilder b = GetBuilder();
   b.AddWhere(PRIMARY_KEY, Id);
   string q = b.GetUpdateText();
   return _database.ExecuteNonQuery(q) != -1;
}
}
//=============================================================================
// Объекты
//=============================================================================
public class DbObjectList
{
   private DatabasePostgre _database;
   private ObservableCollection<DbObjectItem> _items;
   public ObservableCollection<DbObjectItem> Items
   {
      get { return _items; }
      set { _items = value; }
   }
   public DbObjectList(DatabasePostgre database)
   {
      _database = database;
      _items = new ObservableCollection<DbObjectItem>();
   }
   /// <summary>
   /// Replaces Items with a new collection instead of clearing it, so code still holding the
   /// previous collection does not see the reload. Rows come in object_id order. When the query
   /// yields no table, the method returns false and Items is left empty.
   /// </summary>
   public bool Load()
   {
      _items = new ObservableCollection<DbObjectItem>();
      DataTable dt = _database.ExecuteGetTable("Select * from object ORDER BY object_id");
      if (dt != null)
      {
         foreach (DataRow row in dt.Rows)
         {
            DbObjectItem o = new DbObjectItem(_database, row);
            _items.Add(o);
         }
         return true;
      }
      return false;
   }
   /// <summary>
   /// Creates the item, gives it the list's database so its Save works later, and runs the insert
   /// built from GetBuilder. The query's scalar result is taken as the new object_id and must be a
   /// boxed int for the cast. On a null result nothing is added to Items and null is returned.
   /// </summary>
   public DbObjectItem Insert(int groupId, int number, string name, string desc)
   {
      DbObjectItem item = new DbObjectItem(groupId, number, name, desc);
      item._database = _database;
      string q = item.GetBuilder().GetInsertText(DbObjectItem.PRIMARY_KEY);
      object obj = _database.ExecuteScalar(q);
      if (obj != null)
      {
         item.Id = (int)obj;
         _items.Add(item);
         return item;
      }
      return null;
   }
   /// <summary>
   /// Inserts count consecutive object numbers in one group with generated Russian names and
   /// descriptions. With objectFrom 5 and count 3 it inserts 5, 6 and 7, named "Имя 5", "Имя 6" and
   /// "Имя 7". It stops at the first failed insert and returns false, and rows inserted before that
   /// stay in the table and in Items. A count of 0 or less returns true without inserting.
   /// </summary>
   public bool InsertRange(int groupId, int objectFrom, int count)
   {
      for (int i = 0; i < count; i++)
      {
         int objNum = objectFrom + i;
         string name = "Имя " + objNum.ToString();
         string desc = "Описание " + objNum.ToString();
         if (Insert(groupId, objNum, name, desc) == null)
         {
            return false;
         }
      }
      return true;
   }
   /// <summary>
   /// The item is removed from Items only when the DELETE does not report -1. Removal from the
   /// collection goes by reference.
   /// </summary>
   public bool Delete(DbObjectItem item)
   {
      PostgreSqlBuilder b = new PostgreSqlBuilder("object");
      b.AddWhere("object_id", item.Id);
      string q = b.GetDeleteText();
      if (_database.ExecuteNonQuery(q) != -1)
      {
         _items.Remove(item);
         return true;
      }
      return false;
   }
   /// <summary>
   /// Deletes the listed objects whose Number is in the inclusive range, where -1 at either end
   /// means no bound. With objectFrom -1 and objectTo 10, every object numbered 10 or lower is
   /// deleted. Matches are collected first because Delete removes from Items, which would break the
   /// foreach over that same collection. The first failed delete stops the loop, and earlier
   /// deletions are kept.
   /// </summary>
   public bool DeleteRange(int objectFrom, int objectTo)
   {
      if (objectFrom == -1) objectFrom = Int32.MinValue;
      if (objectTo == -1) objectTo = Int32.MaxValue;
      List<DbObjectItem> deleteList = new List<DbObjectItem>();
      foreach (var item in _items)
      {
         if (item.Number >= objectFrom && item.Number <= objectTo)
         {
            deleteList.Add(item);
         }
      }
      foreach (var del in deleteList)
      {
         if (Delete(del) == false)
         {
            return false;
         }
      }
      return true;
   }
   /// <summary>
   /// Same UPDATE as DbObjectItem.Save but uses the list's database, so it also works for items
   /// whose own database reference was never set.
   /// </summary>
   public bool Update(DbObjectItem item)
   {
      PostgreSqlBuilder b = item.GetBuilder();
      b.AddWhere("object_id", item.Id);
      string q = b.GetUpdateText();
      return _database.ExecuteNonQuery(q) != -1;
   }
}
//=============================================================================
public class DbPlanImageObject
{
   private int _id;
   private int _typ;
   private int _number;
   private int _markerTyp;
   private int _markerId;
   private int _flags;
   private Point _point;
   private string _name;
   private byte[] _data;
   public int Id
   {
      get { return _id; }
      set { _id = value; }
   }
   public int Typ
   {
      get { return _typ; }
      set { _typ = value; }
   }
   public int Number
   {
      get { return _number; }
      set { _number = value; }
   }
   public int MarkerTyp
   {
      get { return _markerTyp; }
      set { _markerTyp = value; }
   }
   public int MarkerId
   {
      get { return _markerId; }
      set { _markerId = value; }
   }
   public int Flags
   {
      get { return _flags; }
      set { _flags = value; }
   }
   public Point Point
   {
      get { return _point; }
      set { _point = value; }
   }
   public string Name
   {
      get { return _name; }
      set { _name = value; }
   }
   public byte[] Data
   {
      get { return _data; }
      set { _data = value; }
   }
   public DbPlanImageObject()
   {
      _id = -1;
      _typ = 0;
      _number = 0;
      _markerTyp = -1;
      _markerId = -1;
      _flags = 0;
      _data = new byte[0];
      _point = new Point(0.0, 0.0);
      _name = "";
   }
   /// <summary>
   /// Reads the layout SaveToString writes: eight little-endian 32-bit values (Id, Typ, Number,
   /// MarkerTyp, MarkerId, Flags, X, Y), then a 32-bit name length and that many name bytes, then a
   /// 32-bit data length and that many data bytes. A length of 0 yields an empty name or empty
   /// array without reading a buffer.
   /// </summary>
   public void LoadFromString(string text)
   {
      ByteList bl = new ByteList(text.ToAsciiBufferEx());

      Id = (int)bl.GetByte32(Endianess.Little);
      Typ = (int)bl.GetByte32(Endianess.Little);
      Number = (int)bl.GetByte32(Endianess.Little);
      MarkerTyp = (int)bl.GetByte32(Endianess.Little);
      MarkerId = (int)bl.GetByte32(Endianess.Little);
      Flags = (int)bl.GetByte32(Endianess.Little);
      Int32 pointX = (int)bl.GetByte32(Endianess.Little);
      Int32 pointY = (int)bl.GetByte32(Endianess.Little);
      Point = new Point(pointX, pointY);
      Int32 tlen = (int)bl.GetByte32(Endianess.Little);
      Name = tlen == 0 ? "" : bl.GetBuffer(tlen).ToAsciiEx("");
      Int32 dlen = (int)bl.GetByte32(Endianess.Little);
      Data = dlen == 0 ? new byte[0] : bl.GetBuffer(dlen);
   }
   /// <summary>
   /// Writes the layout read by LoadFromString. The uint casts keep the 32-bit pattern, so a
   /// default MarkerTyp of -1 is written as 0xFFFFFFFF and reads back as -1 through the int cast.
   /// Point coordinates are doubles cast to integers, so an X of 12.7 is stored as 12 and the
   /// fraction is lost on reload.
   /// </summary>
   public string SaveToString()
   {
      ByteList bl = new ByteList();
      bl.AddByte32((uint)Id, Endianess.Little);
      bl.AddByte32((uint)Typ, Endianess.Little);
      bl.AddByte32((uint)Number, Endianess.Little);
      bl.AddByte32((uint)MarkerTyp, Endianess.Little);
      bl.AddByte32((uint)MarkerId, Endianess.Little);
      bl.AddByte32((uint)Flags, Endianess.Little);
      bl.AddByte32((uint)Point.X, Endianess.Little);
      bl.AddByte32((uint)Point.Y, Endianess.Little);
      bl.AddByte32((uint)Name.Length, Endianess.Little);
      bl.AddBuffer(Name.ToAsciiBufferEx());
      bl.AddByte32((uint)Data.Length, Endianess.Little);
      bl.AddBuffer(Data);
      return bl.ToBuffer().ToAsciiEx("");
   }
}
/// <summary>
/// Планы объектов
/// </summary>
public class DbPlanItem
{
   public const string TABLE_NAME = "objectimage";
   public const string PRIMARY_KEY = "image_id";
   
   private int _id;
   private int _objectId;
   private int _number;
   private int _typ;
   private int _flags;
   private string _name;
   private string _desc;
   private string _settings;
   private string _objects;
   private byte[] _data;
   /// <summary>
   /// Parsed form of _objects. LoadPoints rebuilds it at construction, so later changes to Objects
   /// through the property are not reflected here.
   /// </summary>
   private List<DbPlanImageObject> _points;
#region Параметры
/// <summary>
/// Id из базы данных
/// </summary>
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
/// <summary>
/// Номер
/// </summary>
public int Number
{
   get { return _number; }
   set { _number = value; }
}
/// <summary>
/// Тип
/// </summary>
public int Typ
{
   get { return _typ; }
   set { _typ = value; }
}
/// <summary>
/// Флаги
/// </summary>
public int Flags
{
   get { return _flags; }
   set { _flags = value; }
}
/// <summary>
/// Имя
/// </summary>
public string Name
{
   get { return _name; }
   set { _name = value; }
}
/// <summary>
/// Описание
/// </summary>
public string Desc
{
   get { return _desc; }
   set { _desc = value; }
}
public string Settings
{
   get { return _settings; }
   set { _settings = value; }
}
public string Objects
{
   get { return _objects; }
   set { _objects = value; }
}
public byte[] Data
{
   get { return _data; }
   set { _data = value; }
}
#endregion

/// <summary>
/// Unlike DbObjectItem, no database reference is kept, and the item has no Save of its own.
/// </summary>
public DbPlanItem(DataRow row)
{
   Load(row);
}
/// <summary>
/// Id stays 0 until DbPlanList.Insert stores the generated key. The objects string is parsed right
/// away, so it must be in the comma-joined record format.
/// </summary>
public DbPlanItem(int objectId, string name, string objects, byte[] data)
{
   _id = 0;
   _objectId = objectId;
   _number = 0;
   _typ = 0;
   _flags = 0;
   _name = name;
   _desc = "";
   _settings = "";
   _objects = objects;
   _data = data;
   LoadPoints();
}
private void Load(DataRow row)
{
   _id = row.ToIntEx(PRIMARY_KEY);
   _objectId = row.ToIntEx("object_id");
   _number = row.ToIntEx("image_number");
   _typ = row.ToIntEx("type");
   _flags = row.ToIntEx("flags");
   _name = row.ToStringEx("name");
   _desc = row.ToStringEx("description");
   _settings = row.ToStringEx("settings");
   _objects = row.ToStringEx("objects");
   _data = row.ToBufferEx("image_data");
   // Points are parsed last, after _objects has been read from the row.
   LoadPoints();
}
/// <summary>
/// Splits Objects on commas and decodes each part as one marker record, in order.
/// </summary>
private void LoadPoints()
{
   string[] sl = _objects.SplitEx(",");
   _points = new List<DbPlanImageObject>();
   foreach (string s in sl)
   {
      DbPlanImageObject o = new DbPlanImageObject();
      o.LoadFromString(s);
      _points.Add(o);
   }
}
/// <summary>
/// Re-encodes the point list into Objects by joining each record with a comma and dropping the
/// trailing one. An empty list gives an empty string.
/// </summary>
private void SavePoints()
{
   string text = "";
   foreach (DbPlanImageObject pt in _points)
   {
      text += pt.SaveToString() + ",";
   }
   text = text.TrimEnd(",");
   _objects = text;
}
/// <summary>
/// Same scheme as DbObjectItem.CompareTo: unknown names, Data among them, compare as equal.
/// </summary>
public int CompareTo(DbPlanItem x, string field)
{
   switch (field)
   {
      case "Id": { return Id.CompareTo(x.Id); }
      case "ObjectId": { return ObjectId.CompareTo(x.ObjectId); }
      case "Number": { return Number.CompareTo(x.Number); }
      case "Typ": { return Typ.CompareTo(x.Typ); }
      case "Flags": { return Flags.CompareTo(x.Flags); }
      case "Name": { return Name.CompareTo(x.Name); }
      case "Desc": { return Desc.CompareTo(x.Desc); }
      case "Settings": { return Settings.CompareTo(x.Settings); }
      case "Objects": { return Objects.CompareTo(x.Objects); }
   }
   return 0;
}
/// <summary>
/// The Objects string, not the parsed point list, is what gets stored. image_data_size is derived
/// from Data, so Data must not be null.
/// </summary>
public PostgreSqlBuilder GetBuilder()
{
   PostgreSqlBuilder b = new PostgreSqlBuilder(TABLE_NAME);
   b.Add("object_id", ObjectId);
   b.Add("image_number", Number);
   b.Add("type", Typ);
   b.Add("flags", Flags);
   b.Add("name", Name);
   b.Add("description", Desc);
   b.Add("settings", Settings);
   b.Add("objects", Objects);
   b.Add("image_data_size", Data.Length);
   b.Add("image_data", Data);
   return b;
}
/// <summary>
/// Writes Data to the first free file name in dirName, creating the folder if needed. It tries
/// "Объект N.jpg", then "Объект N_1.jpg" up to "Объект N_254.jpg". If every one of those exists,
/// the loop ends on the _254 name and that file is written. strE is changed only when writing
/// fails.
/// </summary>
public bool ExportImage(string dirName, int objNum, ref string strE)
{
   if (Directory.Exists(dirName) == false)
   {
      Directory.CreateDirectory(dirName);
   }
   string path = "";
   for (int i = 0; i < 255; i++)
   {
      if (i == 0)
      {
         path = dirName + "\\Объект " + objNum.ToString() + ".jpg";
      }
      else
      {
         path = dirName + "\\Объект " + objNum.ToString() + "_" + i.ToString() + ".jpg";
      }
      if (Files.IsExists(path) == false)
      {
         break;
      }
   }
   if (Files.Write(path, Data) == false)
   {
      strE = "Ошибка записи файла: " + path;
      return false;
   }
   return true;
}


}
/// <summary>
/// In-memory list of objectimage rows, with the same database-first rule for Insert and Delete as
/// DbObjectList.
/// </summary>
public class DbPlanList
{
   private DatabasePostgre _database;
   private ObservableCollection<DbPlanItem> _items;
   public ObservableCollection<DbPlanItem> Items
   {
      get { return _items; }
      set { _items = value; }
   }
   public DbPlanList(DatabasePostgre database)
   {
      _database = database;
      _items = new ObservableCollection<DbPlanItem>();
   }
   /// <summary>
   /// Replaces Items with a new collection, loaded without ORDER BY, so row order is whatever the
   /// server returns. A failed query leaves Items empty and is not reported.
   /// </summary>
   public void Load()
   {
      _items = new ObservableCollection<DbPlanItem>();
      DataTable dt = _database.ExecuteGetTable("Select * from objectimage");
      if (dt != null)
      {
         foreach (DataRow row in dt.Rows)
         {
            DbPlanItem o = new DbPlanItem(row);
            _items.Add(o);
         }
      }
   }
   /// <summary>
   /// The scalar returned by the insert is taken as the new image_id and cast to int. On null, the
   /// item is neither stored in Items nor returned.
   /// </summary>
   public DbPlanItem Insert(int objectId, string name, string objects, byte[] data)
   {
      DbPlanItem item = new DbPlanItem(objectId, name, objects, data);
      string q = item.GetBuilder().GetInsertText(DbPlanItem.PRIMARY_KEY);
      object obj = _database.ExecuteScalar(q);
      if (obj != null)
      {
         item.Id = (int)obj;
         _items.Add(item);
         return item;
      }
      return null;
   }
   /// <summary>
   /// The item leaves Items only when the DELETE does not report -1.
   /// </summary>
   public bool Delete(DbPlanItem item)
   {
      PostgreSqlBuilder b = new PostgreSqlBuilder("objectimage");
      b.AddWhere("image_id", item.Id);
      string q = b.GetDeleteText();
      if (_database.ExecuteNonQuery(q) != -1)
      {
         _items.Remove(item);
         return true;
      }
      return false;
   }
}
}
//=============================================================================
// The End of File
//=============================================================================
