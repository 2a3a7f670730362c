/*
 * Implements the PostgreSQL side of the Database base class with Npgsql for queries and the
 * pg_dump and pg_restore utilities for backup and restore. Each query override opens a fresh
 * connection, runs one command and disposes it, so no connection survives between calls.
 * Server-wide work (version, database list, create, drop) goes through a connect string
 * temporarily pointed at the "postgres" database, while table, column and script work targets
 * BaseName. Backup and Restore first locate the utility through SearchExe, which caches the found
 * folder in DatabasePath, then pass the password through the PGPASSWORD environment variable for
 * the child process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.IO;
using SymeRel;
using Npgsql;

namespace SharpLib
{
  /// <summary>
  /// Класс работы с базой данных PostgreSql
  /// </summary>
  public class DatabasePostgre : Database
  {
    /// <summary>
    /// База по умолчанию
    /// </summary>
    private const string DATABASE_NAME_DEFAULT = "postgres";
    /// <summary>
    /// Файл бэкапа по умолчанию
    /// </summary>
    private const string BACKUP_EXE_NAME_DEFAULT = "pg_dump.exe";
    /// <summary>
    /// Файл восстановления бэкапа по умолчанию
    /// </summary>
    private const string RESTORE_EXE_NAME_DEFAULT = "pg_restore.exe";
    /// <summary>
    /// Регистр, где лежат пути к папкам
    /// </summary>
    private const string REG_PATH_INSTALL = @"HKEY_LOCAL_MACHINE\SOFTWARE\PostgreSQL\Installations";
    /// <summary>
    /// Имя параметра
    /// </summary>
    private const string REG_BASE_DIRECTORY = "Base Directory";

    /// <summary>
    /// Конструктор
    /// </summary>
    public DatabasePostgre()
      : base(DataBaseTyp.PostgreSql)
    {
      // Defaults are PostgreSQL's standard local endpoint, port 5432.
      Host = "localhost";
      Port = 5432;
      // The login reuses the database-name constant, so the default user is "postgres", the usual
      // superuser name.
      Login = DATABASE_NAME_DEFAULT;
    }

    /// <summary>
    /// Инициализация
    /// </summary>
    protected override void Init()
    {
      // Library files the class needs at run time, each handed to ResourcesWpf.CopyContent.
      string[] files = new string[]
      {
        "Mono.Security.dll",
        "Npgsql.dll"
      };

      foreach (var file in files)
      {
        ResourcesWpf.CopyContent(file);
      }
    }

    /// <summary>
    /// Получить строку соединения
    /// </summary>
    /// <returns></returns>
    protected override string GetConnectString()
    {
      // Builds an Npgsql key/value connect string; for example, Host "localhost", Port 5432, Login
      // "postgres", BaseName "shop" gives Server=localhost;Port=5432;User
      // Id=postgres;Password=...;Database=shop;.
      return string.Format("Server={0};Port={1};User Id={2};Password={3};Database={4};", Host, Port, Login, Pass, BaseName);
    }

    /// <summary>
    /// Swaps BaseName to "postgres" only long enough to format the string, then restores it, so
    /// callers get a connection to the maintenance database while the instance keeps its target
    /// name; the swap is visible on the shared BaseName property during the call.
    /// </summary>
    private string GetConnectStringInternal()
    {
      string baseName = BaseName;
      BaseName = DATABASE_NAME_DEFAULT;
      string connectString = GetConnectString();
      BaseName = baseName;

      return connectString;
    }

    /// <summary>
    /// Wraps a command-line argument in double quotes after deleting any quotes inside it; null
    /// becomes an empty quoted argument "".
    /// </summary>
    private static string QuoteArg(string value)
    {
      return "\"" + (value ?? "").Replace("\"", "") + "\"";
    }

    /// <summary>
    /// Produces a quoted SQL identifier by doubling embedded quotes, so my"db becomes "my""db" and
    /// cannot end the identifier early.
    /// </summary>
    private static string QuoteIdent(string value)
    {
      return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Resolves the full path of a PostgreSQL utility, returning "" with LastError set when the
    /// user cancels or nothing is found.
    /// </summary>
    private string SearchExe(string exeName)
    {
      // A non-empty DatabasePath from an earlier successful search skips the registry lookup and
      // the folder prompt.
      string path = DatabasePath;

      if (path == "")
      {
        path = GetInstallPath();
        if (path.IsNotValid())
        {
          if (!WindowMessageBox.ShowQuestion("Путь к папке исполняемых файлов PostgreSql не найден. Указать вручную?"))
          {
            LastError = "Отменено пользователем";
            return "";
          }

          // Dialogs run through the WPF dispatcher because this method may be called off the UI
          // thread; the lambda writes the chosen folder back into path.
          Application.Current.Dispatcher.Invoke(new Action(() =>
          {
            path = Dialogs.SelectFolder("Укажите папку исполняемых файлов PostgreSQL. Обычно: C:\\Program Files\\PostgreSQL\\9.3\\bin", UseHistory:false);
          }));

          if (path.IsNotValid())
          {
            LastError = "Не найдена папка исполняемых файлов PostgreSQL";
            return "";
          }
        }
      }

      // The known folder is searched for the executable; if that fails the user may pick the file
      // directly, starting the dialog in the folder.
      path = Files.Search(exeName, path);

      if (path.IsNotValid())
      {
        if (!WindowMessageBox.ShowQuestion("Утилита '" + exeName + "' не найдена в папках PostgreSQL. Указать вручную?"))
        {
          LastError = "Отменено пользователем";
          return "";
        }

        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
          path = Dialogs.LoadFile(DialogFileTyp.File, exeName, path);
        }));

        if (path.IsNotValid())
        {
          LastError = string.Format("Не найден файл '{0}'", exeName);
          return "";
        }
      }

      // Remembering the folder means later backups and restores find the utility without
      // prompting.
      DatabasePath = Path.GetDirectoryName(path);

      return path;
    }

    /// <summary>
    /// Получить версию PostgreSql
    /// </summary>
    /// <returns></returns>
    protected override string OnGetVersion()
    {
      // Uses the "postgres" database so the version can be read even when BaseName does not exist
      // yet.
      using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectStringInternal()))
      {
        connection.Open();
        return (string)new NpgsqlCommand("SELECT version();", connection).ExecuteScalar();
      }
    }

    /// <summary>
    /// Получить размер БД в байтах
    /// </summary>
    /// <returns></returns>
    protected override Int64 OnGetDatabaseSize()
    {
      const string sql =
                "SELECT pg_database_size(current_database()) AS dbsize";
      // Uses the real BaseName because current_database() must be the database being measured;
      // pg_database_size returns bigint, which arrives as Int64.
      using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectString()))
      {
        connection.Open();
        return (Int64)new NpgsqlCommand(sql, connection).ExecuteScalar();
      }
    }

    /// <summary>
    /// Подключение
    /// </summary>
    protected override bool OnConnect()
    {
      // Nothing to open here: every operation creates and disposes its own connection.
      return true;
    }

    /// <summary>
    /// Отключение
    /// </summary>
    protected override bool OnDisconnect()
    {
      return true;
    }

    /// <summary>
    /// Поиск папки InstallPath по регистру
    /// </summary>
    /// <returns></returns>
    public string GetInstallPath()
    {
      // Reads the PostgreSQL installation entries under HKLM; each child key is one installation.
      RegKey key = RegKey.Parse(REG_PATH_INSTALL);

      if (key != null)
      {
        List<RegKey> childs = key.GetChilds();
        if (childs != null)
        {
          // Returns the "Base Directory" of the first child key, in the order GetChilds yields
          // them, that has one.
          foreach (RegKey child in childs)
          {
            List<RegValue> values = child.GetValues();
            foreach (RegValue value in values)
            {
              if (value.Name == REG_BASE_DIRECTORY)
              {
                // The value's Data is converted to text for use as a search folder.
                return value.Data.ToString();
              }
            }
          }
        }
      }

      // Empty string when the key, its children or the value are absent, which SearchExe treats as
      // not found.
      return "";
    }

    /// <summary>
    /// Обработчик консольного вывода
    /// </summary>
    /// <param name="std">Stdout или Stderr</param>
    /// <param name="message"></param>
    private void OnCallbackExecuteBat(Stdout std, string message)
    {
      // Forwards each line the utility prints, from stdout or stderr alike, as a
      // DatabaseEvent.Message to subscribers.
      RaiseCallback(DatabaseEvent.Message, message);
    }

    private bool IsUseIgnVerParam()
    {
      // Для pg_dump и pg_restore версии от 8 до 9.3 (включительно) нужно добавлять параметр --ignore-version
      // иначе ошибка: aborting because of server version mismatch

      bool ok = false;

      string version = GetVersion();   //PostgreSQL 9.2beta4
      const string sub = "PostgreSQL ";

      // The check compares SearchEx's result for the "PostgreSQL " prefix with the prefix length
      // before treating the rest of the string as a version number.
      if (version.SearchEx(sub) == sub.Length)
      {
        // For "PostgreSQL 9.3.5 on x86_64" the split gives "9", "3" and "5 on x86_64", so v1 is 9
        // and v2 is 3.
        string[] vers = version.Substring(sub.Length).Split('.');
        if (vers.Length >= 2)
        {
          int v1 = vers[0].ToIntEx();
          int v2 = vers[1].ToIntEx();

          // Major 8 of any minor, or 9.0 through 9.3, selects the flag; 9.4, 10 or 7 do not.
          if (v1 >= 8)
          {
            if (v1 < 9)
            {
              ok = true;
            }
            else if (v1 == 9 && v2 <= 3)
            {
              ok = true;
            }
          }
        }
      }

      return ok;
    }

    /// <summary>
    /// Выполнить бэкап
    /// </summary>
    /// <returns></returns>
    public bool Backup()
    {
      // Backup flow: find pg_dump, propose a default name, let the user confirm or change it, then
      // run the dump.
      PrepareOperation();

      string exe = SearchExe(BACKUP_EXE_NAME_DEFAULT);
      if (exe.IsNotValid())
      {
        return false;
      }

      // The generated name only seeds the save dialog; the user's choice replaces it.
      string savePath = GenerateBackupName();

      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        savePath = Dialogs.SaveFile(DialogFileTyp.Backup, savePath);
      }));

      if (savePath.IsNotValid())
      {
        LastError = string.Format("Не указан путь к базе");
        return false;
      }

      string host = Host;
      int port = Port;
      string username = Login;
      string pathSave = savePath;

      // The version flag is prepended only for servers matched by IsUseIgnVerParam, since later
      // pg_dump versions reject it.
      string paramTemp = "";
      if (IsUseIgnVerParam())
      {
        paramTemp += "--ignore-version ";
      }
      paramTemp += @"--verbose --host={0} --port={1} --username={2} --format=custom --blobs --file={3} {4}";
      string param = string.Format(paramTemp, QuoteArg(host), port.ToString(), QuoteArg(username), QuoteArg(pathSave), QuoteArg(BaseName));
      // pg_dump reads the password from PGPASSWORD because it is not passed on the command line;
      // this sets it for the whole process, so any child started meanwhile also sees it.
      Environment.SetEnvironmentVariable("PGPASSWORD", Pass);

      // --format=custom writes the archive form that pg_restore reads back, and --blobs includes
      // large objects; the database name is the final positional argument.
      bool ok = Files.RunBat(exe, param, OnCallbackExecuteBat);

      // Reset right after the utility returns, whatever the result.
      Environment.SetEnvironmentVariable("PGPASSWORD", "");
      
      return ok;
    }

    /// <summary>
    /// Выполнить восстановление из бэкапа
    /// </summary>
    /// <returns></returns>
    public bool Restore()
    {
      // Restore flow mirrors Backup but asks for an existing backup file and runs pg_restore
      // against BaseName.
      string exe = SearchExe(RESTORE_EXE_NAME_DEFAULT);
      if (exe.IsNotValid())
      {
        return false;
      }

      string loadPath = "";

      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        loadPath = Dialogs.LoadFile(DialogFileTyp.Backup);
      }));

      if (loadPath.IsNotValid())
      {
        LastError = string.Format("Не указан путь к базе");
        return false;
      }

      string host = Host;
      int port = Port;
      string username = Login;
      string pathLoad = loadPath;
      string databaseName = BaseName;

      string paramTemp = "";
      if (IsUseIgnVerParam())
      {
        paramTemp += "--ignore-version ";
      }
      // --clean drops existing objects before recreating them from the archive, and the backup
      // file is the positional argument here instead of the database name.
      paramTemp += @"--verbose --clean --host={0} --port={1} --username={2} --dbname={3} {4}";
      string param = string.Format(paramTemp, QuoteArg(host), port.ToString(), QuoteArg(username), QuoteArg(databaseName), QuoteArg(pathLoad));
      // Same password handover and reset as in Backup.
      Environment.SetEnvironmentVariable("PGPASSWORD", Pass);

      bool ok = Files.RunBat(exe, param, OnCallbackExecuteBat);

      Environment.SetEnvironmentVariable("PGPASSWORD", "");

      return ok;
    }

    /// <summary>
    /// Проверить наличие базы данных в списке
    /// </summary>
    /// <param name="databaseName"></param>
    /// <returns></returns>
    public override bool IsPresentDatabase(string databaseName)
    {
      var databases = GetDatabases();

      // Comparison is case-insensitive; both sides are lower-cased before matching, which
      // IsPresentTable and IsPresentColumn repeat for their lists.
      databaseName = databaseName.ToLower();

      foreach (var database in databases)
      {
        if (database.ToLower() == databaseName)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Проверить наличие таблицы в базе
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public override bool IsPresentTable(string tableName)
    {
      var tables = GetTables();

      tableName = tableName.ToLower();

      foreach (var table in tables)
      {
        if (table.ToLower() == tableName)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Проверить наличие колонки в таблице
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="columnName"></param>
    /// <returns></returns>
    public override bool IsPresentColumn(string tableName, string columnName)
    {
      var columns = GetColumns(tableName);

      columnName = columnName.ToLower();

      foreach (var column in columns)
      {
        if (column.ToLower() == columnName)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Получить список баз данных
    /// </summary>
    /// <returns></returns>
    protected override List<string> OnGetDatabases()
    {
      List<string> list = new List<string>();

      // Connects to "postgres" since the target database may not exist; the catalog lists every
      // database on the server, including templates.
      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectStringInternal()))
      {
        conn.Open();

        // One column per row, so the field loop adds one name per row.
        string sql = "SELECT datname FROM pg_catalog.pg_database";

        NpgsqlCommand command = new NpgsqlCommand(sql, conn);
        NpgsqlDataReader res = command.ExecuteReader();

        while (res.Read())
        {
          // The string cast assumes every field is text; the same loop shape appears in
          // OnGetTables and OnGetColumns.
          for (int i = 0; i < res.FieldCount; i++)
          {
            string database = (string)res[i];
            list.Add(database);
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Получить список таблиц в базе
    /// </summary>
    /// <returns></returns>
    protected override List<string> OnGetTables()
    {
      List<string> list = new List<string>();

      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        // Only the public schema is listed; information_schema.tables also reports views.
        string sql = "SELECT table_name FROM information_schema.tables WHERE table_schema='public'";

        NpgsqlCommand command = new NpgsqlCommand(sql, conn);
        NpgsqlDataReader res = command.ExecuteReader();

        while (res.Read())
        {
          for (int i = 0; i < res.FieldCount; i++)
          {
            string table = (string)res[i];
            list.Add(table);
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Получить список колонок в таблице
    /// </summary>
    /// <returns></returns>
    protected override List<string> OnGetColumns(string tableName)
    {
      List<string> list = new List<string>();

      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        // The table name is sent as a parameter and must match the stored name exactly, usually
        // lower case for unquoted names.
        string sql = "select column_name from information_schema.columns where table_schema = 'public' and table_name = @table_name;";

        NpgsqlCommand command = new NpgsqlCommand(sql, conn);
        // Npgsql binds this to @table_name in the text above.
        command.Parameters.AddWithValue("table_name", tableName);
        NpgsqlDataReader res = command.ExecuteReader();

        while (res.Read())
        {
          for (int i = 0; i < res.FieldCount; i++)
          {
            string column = (string)res[i];
            list.Add(column);
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Создать базу данных
    /// </summary>
    /// <param name="databaseName"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    protected override bool OnCreateDatabase(string databaseName, string password)
    {
      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectStringInternal()))
      {
        conn.Open();

        // Lower-casing before quoting yields the same name PostgreSQL would store for an unquoted
        // identifier, so "MyDb" creates mydb.
        string sql = "CREATE DATABASE " + QuoteIdent(databaseName.ToLower());

        NpgsqlCommand command = new NpgsqlCommand(sql, conn);
        command.ExecuteNonQuery();
      }

      return true;
    }

    /// <summary>
    /// Удалить базу данных
    /// </summary>
    /// <param name="databaseName"></param>
    /// <returns></returns>
    protected override bool OnDeleteDatabase(string databaseName)
    {
      string connectString = GetConnectStringInternal();

      // Pooled idle connections to the database would make DROP DATABASE fail with "database is
      // being accessed by other users", so all pools are cleared first.
      NpgsqlConnection.ClearAllPools();

      using (NpgsqlConnection conn = new NpgsqlConnection(connectString))
      {
        conn.Open();

        // Same lower-casing as OnCreateDatabase, so a name created there is dropped under the same
        // form.
        string sql = "DROP DATABASE " + QuoteIdent(databaseName.ToLower());

        NpgsqlCommand command = new NpgsqlCommand(sql, conn);
        command.ExecuteNonQuery();
      }

      return true;
    }

    /// <summary>
    /// Создать таблицу
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override bool OnCreateTable(string sqlText)
    {
      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        NpgsqlCommand command = new NpgsqlCommand(sqlText, conn);
        command.ExecuteNonQuery();
      }

      return true;
    }

    /// <summary>
    /// Выполнить скрипт
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override bool OnExecuteScript(string sqlText)
    {
      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        NpgsqlCommand command = new NpgsqlCommand(sqlText, conn);
        command.ExecuteNonQuery();
      }

      return true;
    }

    /// <summary>
    /// Выполнить скрипт
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override bool OnExecuteScriptTO(string sqlText, int timeoutSec)
    {
      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        NpgsqlCommand command = new NpgsqlCommand(sqlText, conn);
        // Timeout is in seconds; under ADO.NET rules 0 means no limit.
        command.CommandTimeout = timeoutSec;
        command.ExecuteNonQuery();
      }

      return true;
    }

    /// <summary>
    /// Выполнить скрипт и вернуть первую колонку результирующего набора
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override object OnExecuteScalar(string sqlText)
    {
      object result = null;

      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        NpgsqlCommand command = new NpgsqlCommand(sqlText, conn);
        result = command.ExecuteScalar();
      }

      return result;
    }

    /// <summary>
    /// Выполнить скрипт, не возвращая набор
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override int OnExecuteNonQuery(string sqlText)
    {
      int result = -1;

      using (NpgsqlConnection conn = new NpgsqlConnection(GetConnectString()))
      {
        conn.Open();

        NpgsqlCommand command = new NpgsqlCommand(sqlText, conn);
        // Number of affected rows reported by the server replaces the -1 default.
        result = command.ExecuteNonQuery();
      }

      return result;
    }

    /// <summary>
    /// Выполнить скрипт и вернуть результирующий набор
    /// </summary>
    /// <param name="sqlText"></param>
    /// <returns></returns>
    protected override DataTable OnExecuteGetTable(string sqlText)
    {
      string connectString = GetConnectString();
      using (NpgsqlConnection conn = new NpgsqlConnection(connectString))
      {
        // The adapter opens and closes its own connection from the connect string.
        NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sqlText, connectString);
        DataSet dataset = new DataSet();
        adapter.Fill(dataset);

        // Only the first result set is returned; further SELECTs in sqlText fill extra tables that
        // are ignored.
        return dataset.Tables[0];
      }
    }
  }
}
