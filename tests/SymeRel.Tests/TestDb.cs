/*
 * Creates a fresh PostgreSQL test database under the given name. Any existing database of that
 * name is deleted, a new one is created, every script of every migration runs in order, and the
 * provider is then initialized on the result.
 */
using System;

using SharpLib;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// База для тестов на PostgreSQL из tests/run.sh (логин bench): создается заново и получает
    /// таблицы из скриптов Migrations.xml, как при AlmeviaDbProvider.CreateDatabase.
    /// </summary>
    public static class TestDb
    {
        public static AlmeviaDbProvider Create(string baseName)
        {
            AlmeviaDbProvider provider = new AlmeviaDbProvider();
            // BENCH_PGPORT overrides the server port, which defaults to 5432.
            provider.Database.Port = (Environment.GetEnvironmentVariable("BENCH_PGPORT") ?? "5432").ToIntEx();
            provider.Database.Login = "bench";
            provider.Database.Pass = "bench";
            provider.Database.BaseName = baseName;

            provider.Database.DeleteDatabase(baseName);
            Assert.True(provider.Database.CreateDatabase(baseName, ""), provider.Database.LastError);

            foreach (DbMigrationItem migration in provider.Migrations)
            {
                foreach (DbScriptItem script in migration.Scripts)
                {
                    // A failing script stops the test with the script's description and the
                    // database's last error.
                    Assert.True(provider.Database.ExecuteScript(script.SqlText), script.Desc + ": " + provider.Database.LastError);
                }
            }

            // Init runs only after the schema exists, because the tests read the version and the
            // tables right after it.
            provider.Init();
            return provider;
        }
    }
}
