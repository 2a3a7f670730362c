/*
 * Gives one error-handling shape to every database backend: each public method on Database clears
 * LastError, calls the matching protected On hook or abstract member that a subclass implements,
 * and turns any exception into a LastError message plus a fallback return value instead of letting
 * it escape. Subclasses supply the connection string, Init and the hooks, while the base class
 * stores the connection settings. CreateDatabase and DeleteDatabase first give the name a file
 * extension chosen by Typ. DatabaseSqlParametr is a separate read-only holder for one query
 * parameter's name, type and value.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SharpLib
{
    /// <summary>
    /// Callers learn about a failure from the fallback return value or from a non-empty LastError,
    /// because exceptions thrown inside the hooks are caught here and not rethrown.
    /// </summary>
    public abstract class Database
    {
        /// <summary>
        /// Extensions that AddExtDatabase appends for SqlCompact and Sqlite; any other Typ gets no
        /// extension.
        /// </summary>
        const string EXT_SQLITE = "db3";
        const string EXT_SQLCOMPACT = "sdf";

        private DataBaseTyp _typ;
        private string _pass;
        private string _host;
        private int _port;
        private string _login;
        private string _baseName;
        private string _lastError;
        private string _databasePath;
        /// <summary>
        /// Public field that RaiseCallback invokes with this instance, the event and its data; when
        /// it is null, raising an event does nothing.
        /// </summary>
        public DatabaseCallback Callback = null;

        /// <summary>
        /// Called at the end of the base constructor, so an override runs before the subclass
        /// constructor body and sees the base fields already set to their defaults.
        /// </summary>
        protected abstract void Init();
        protected abstract string GetConnectString();

        protected abstract List<string> OnGetDatabases();
        
        protected abstract List<string> OnGetTables();
        protected abstract List<string> OnGetColumns(string tableName);

        protected abstract bool OnConnect();
        protected abstract bool OnDisconnect();
        
        protected abstract bool OnCreateDatabase(string databaseName, string password);
        protected abstract bool OnDeleteDatabase(string databaseName);

        protected abstract bool OnCreateTable(string sqlText);
        protected abstract bool OnExecuteScript(string sqlText);
        protected abstract bool OnExecuteScriptTO(string sqlText, int timeoutSec);
        protected abstract object OnExecuteScalar(string sqlText);
        protected abstract int OnExecuteNonQuery(string sqlText);
        protected abstract DataTable OnExecuteGetTable(string sqlText);

        protected abstract string OnGetVersion();
        protected abstract long OnGetDatabaseSize();

        public abstract bool IsPresentDatabase(string databaseName);
        public abstract bool IsPresentTable(string tableName);
        public abstract bool IsPresentColumn(string tableName, string columnName);

        public DataBaseTyp Typ { get { return _typ; } }

        public string Host{ get { return _host; } set { _host = value; } }
        public int Port{ get { return _port; } set { _port = value; } }
        public string Login{ get { return _login; } set { _login = value; } }
        public string Pass{ get { return _pass; } set { _pass = value; } }

        public string DatabasePath { get { return _databasePath; } set { _databasePath = value; } }
        public string BaseName{ get { return _baseName; } set { _baseName = value; } }

        public string LastError { get { return _lastError; } set { _lastError = value; } }

        /// <summary>
        /// Host, login, password, base name and path all start as empty strings rather than null,
        /// and Init runs only after they are set.
        /// </summary>
        public Database(DataBaseTyp typ)
        {
            _typ = typ;
            _host = "";
            _port = 0;
            _login = "";
            _pass = "";
            _baseName = "";
            _databasePath = "";
            Init();
        }

        /// <summary>
        /// When Files.HasExt reports no extension, the extension for Typ is appended; for example
        /// "data" with Typ Sqlite becomes "data.db3", and with SqlCompact it becomes "data.sdf".
        /// </summary>
        protected string AddExtDatabase(string databaseName)
        {
            if (!Files.HasExt(databaseName))
            {
                switch (Typ)
                {
                    case DataBaseTyp.SqlCompact: databaseName += "." + EXT_SQLCOMPACT; break;
                    case DataBaseTyp.Sqlite: databaseName += "." + EXT_SQLITE; break;
                }
            }
            return databaseName;
        }

        /// <summary>
        /// Every public operation calls this first, so LastError describes only the most recent
        /// call.
        /// </summary>
        protected void PrepareOperation()
        {
            _lastError = "";
        }

        /// <summary>
        /// Only records text and does not rethrow; message "X" with ex.Message "timeout" gives
        /// LastError "X (timeout)".
        /// </summary>
        protected void RaiseException(Exception ex, string message)
        {
            _lastError = string.Format("{0} ({1})", message, ex.Message);
        }

        /// <summary>
        /// Builds the current local time formatted with TimeStampFormat.Backup, then an underscore,
        /// BaseName and ".backup".
        /// </summary>
        protected string GenerateBackupName()
        {
            string date = DateTime.Now.ToStringEx(TimeStampFormat.Backup);
            return string.Format("{0}_{1}.backup", date, this.BaseName);
        }

        protected void RaiseCallback(DatabaseEvent evt, object data)
        {
            if (Callback != null) Callback(this, evt, data);
        }


        /// <summary>
        /// Установить соединение
        /// </summary>
        public bool Connect()
        {
            PrepareOperation();
            try
            {
                return OnConnect();
            }
            catch (Exception ex)
            {
                RaiseException( ex, "Ошибка установки соединения");
            }
            // Reached only when OnConnect threw, so LastError is non-empty whenever this false
            // comes from a failure rather than from the hook.
            return false;
        }

        /// <summary>
        /// Разорвать соединение
        /// </summary>
        public bool Disconnect()
        {
            PrepareOperation();
            try
            {
                return OnDisconnect();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка закрытия соединения");
            }
            return false;
        }

        /// <summary>
        /// Определить версию сервера
        /// </summary>
        public string GetVersion()
        {
            PrepareOperation();
            try
            {
                return OnGetVersion();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка определения версии");
            }
            // On failure the result is an empty string, which a caller can tell apart from a hook
            // that returned "" only by checking LastError.
            return "";
        }

        /// <summary>
        /// Определить размер
        /// </summary>
        public long GetDatabaseSize()
        {
            PrepareOperation();
            try
            {
                return OnGetDatabaseSize();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка определения версии");
            }
            // A size of 0 is the fallback when the hook throws.
            return 0;
        }

        /// <summary>
        /// Создать список существующих баз
        /// </summary>
        public List<string> GetDatabases()
        {
            PrepareOperation();
            try
            {
                return OnGetDatabases();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса списка существующих баз данных");
            }
            // The exception path returns a fresh empty list, never null, so callers can enumerate
            // the result without a null check.
            return new List<string>();
        }

        /// <summary>
        /// Создать список существующих таблиц
        /// </summary>
        public List<string> GetTables()
        {
            PrepareOperation();
            try
            {
                return OnGetTables(); 
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса списка существующих таблиц");
            }
            return new List<string>();
        }

        /// <summary>
        /// Создать список столбцов таблицы
        /// </summary>
        public List<string> GetColumns(string tableName)
        {
            PrepareOperation();
            try
            {
                return OnGetColumns(tableName);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса списка существующих таблиц");
            }
            return new List<string>();
        }

        /// <summary>
        /// Создать базу
        /// </summary>
        public bool CreateDatabase(string databaseName, string password)
        {
            PrepareOperation();
            // The extension is added before the existence check, so both IsPresentDatabase and
            // OnCreateDatabase receive the suffixed name.
            databaseName = AddExtDatabase(databaseName);
            // This check sits outside the try block, so an exception thrown by IsPresentDatabase
            // reaches the caller instead of being stored in LastError.
            if(IsPresentDatabase(databaseName))
            {
                // An existing database counts as a failure: LastError is set directly and no hook
                // is called.
                _lastError = string.Format("База '{0}' уже существует", databaseName);
                return false;
            }

            try
            {
                return OnCreateDatabase(databaseName, password);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка создания базы");
            }
            return false;
        }

        /// <summary>
        /// Удалить базу
        /// </summary>
        public bool DeleteDatabase(string databaseName)
        {
            PrepareOperation();
            // Unlike CreateDatabase, there is no existence check here; what happens when the
            // database is missing depends on OnDeleteDatabase.
            databaseName = AddExtDatabase(databaseName);
            try
            {
                return OnDeleteDatabase(databaseName);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка удаления базы");
            }
            return false;
        }

        /// <summary>
        /// Создание таблиц
        /// </summary>
        public bool CreateTable(string sqlText)
        {
            PrepareOperation();
            try
            {
                return OnCreateTable(sqlText);
            }
            catch (Exception ex)
            {
                RaiseException( ex, "Ошибка создания таблицы");
            }
            return false;
        }

        /// <summary>
        /// Выполнение запроса
        /// </summary>
        public bool ExecuteScript(string sqlText)
        {
            PrepareOperation();
            try
            {
                return OnExecuteScript(sqlText);
            }
            catch (Exception ex)
            {
                RaiseException( ex, "Ошибка выполнения запроса");
            }
            return false;
        }

        /// <summary>
        /// Выполнение запроса
        /// </summary>
        public bool ExecuteScriptTO(string sqlText, int timeoutSec)
        {
            PrepareOperation();
            try
            {
                // The timeout is passed to the hook in seconds, unchanged.
                return OnExecuteScriptTO(sqlText, timeoutSec);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса");
            }
            return false;
        }

        /// <summary>
        /// Выполнение запроса
        /// </summary>
        public object ExecuteScalar(string sqlText)
        {
            PrepareOperation();
            try
            {
                return OnExecuteScalar(sqlText);
            }
            catch (Exception ex)
            {
                RaiseException( ex, "Ошибка выполнения запроса");
            }
            // Null is the failure value, so a query whose scalar result is itself null looks the
            // same unless LastError is checked.
            return null;
        }

        /// <summary>
        /// Выполнение запроса
        /// </summary>
        public int ExecuteNonQuery(string sqlText)
        {
            PrepareOperation();
            try
            {
                return OnExecuteNonQuery(sqlText);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса");
            }
            // -1 marks a failure, which keeps it apart from a valid result of 0 affected rows.
            return -1;
        }

        /// <summary>
        /// Выполнение запроса
        /// </summary>
        public DataTable ExecuteGetTable(string sqlText)
        {
            PrepareOperation();
            try
            {
                return OnExecuteGetTable(sqlText);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "Ошибка выполнения запроса");
            }
            // On failure no table is returned, so callers must test for null before reading rows.
            return null;
        }
    }

    /// <summary>
    /// Параметр SQL-запроса
    /// </summary>
    public class DatabaseSqlParametr
    {
        /// <summary>
        /// The three fields are set only in the constructor and have no setters, so a parameter
        /// cannot change after it is created.
        /// </summary>
        private string _name;
        private DatabaseSqlDataTyp _typ;
        private object _value;

        public string Name { get { return _name; } }
        public DatabaseSqlDataTyp Typ { get { return _typ; } }
        public object Value { get { return _value; } }

        public DatabaseSqlParametr(string name, DatabaseSqlDataTyp typ, object value)
        {
            _name = name;
            _typ = typ;
            _value = value;
        }

        public override string ToString()
        {
            // For name "id" and value 5 the text starts with "'id' '5'", followed by the Typ value
            // without quotes.
            return string.Format("'{0}' '{1}' {2}", this.Name, this.Value, this.Typ);
        }
    }
}
