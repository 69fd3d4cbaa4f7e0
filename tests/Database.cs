using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests {
  using System;
  using System.IO;
  using System.Linq;
  using FirebirdSql.Data.FirebirdClient;
  using GrpDatabase;

  /// <summary>
  /// A new database made from db/schema.sql on the local Firebird server, and a server.ini with
  /// the presets of [orderknr], shared by all tests.
  /// </summary>
  public class Database : IDisposable {

    public Database() {
      GestioneDb.StringaConnessione = @"DataSource=localhost;Database=/tmp/server-tests-" + Guid.NewGuid().ToString("N") +
        @".fdb;User=SYSDBA;Password=masterkey;Pooling=false";
      FbConnection.CreateDatabase(GestioneDb.StringaConnessione);
      string[] sql = File.ReadAllText(@"schema.sql").Split(';').Where(s => s.Trim().Length > 0).ToArray();
      Assert.True(GestioneDb.ExecSql(ref sql));
      File.WriteAllText(@"server.ini", "[orderknr]\nCucina=1--2\nBar=3\n");
      }

    public void Dispose() {
      FbConnection.DropDatabase(GestioneDb.StringaConnessione);
      }

    internal static string Valore(string sql) {
      var conn = new FbConnection(GestioneDb.StringaConnessione);
      conn.Open();
      var cmd = new FbCommand(sql, conn);
      string valore = Convert.ToString(cmd.ExecuteScalar());
      cmd.Dispose();
      conn.Close();
      conn.Dispose();
      return valore;
      }

    /// <summary>
    /// The answer of the dispatch that the listener runs, for a request of "/?par".
    /// </summary>
    internal static string Esegui(string par, long cookieId = 1) {
      string tipo = @"text/html";
      return Program.Elabora(@"/", ref par, ref cookieId, ref tipo);
      }
    }

  [CollectionDefinition("Db")]
  public class DbCollection : ICollectionFixture<Database> {
    }
  }
