/*
 * Gathers the shared database helpers: running statements in one transaction, reading the server's
 * current time, and turning client text into safe SQL fragments. Every method opens its own
 * Firebird connection from the shared connection string and closes it before returning.
 * ListaNumerica changes "1-2-3" into "1,2,3" for IN clauses, and Testo doubles single quotes for
 * string literals.
 */
namespace Server.GrpDatabase {
  using System;
  using System.Globalization;
  using System.Threading;
  using FirebirdSql.Data.FirebirdClient;

  internal class GestioneDb {
    /// <summary>
    /// Shared by every class that opens a connection, so it has to be assigned before the first
    /// database call.
    /// </summary>
    internal static string StringaConnessione;

    private const string NomeTransazione = "ServerWeb";

    internal static bool ExecSql(string sql)
      {
      string[] sqlA = { sql };
      return ExecSql(ref sqlA); 
      }

    /// <summary>
    /// Runs all statements in one named transaction that is committed only after every one
    /// succeeds; any exception logs the error, skips the commit and returns false.
    /// </summary>
    internal static bool ExecSql(ref string[] sql) {
      var conn = new FbConnection(StringaConnessione);

      try {
        conn.Open();
        FbTransaction tr = conn.BeginTransaction(NomeTransazione);
        var numSql = sql.Length;
        for (byte iSql = 0; iSql < numSql; iSql++) {
          var cmd = new FbCommand(sql[iSql], conn, tr);
          cmd.ExecuteNonQuery();
          cmd.Dispose();
          }
        tr.Commit();
        tr.Dispose();
        return true;
        }
      catch (Exception ex) {
        Console.WriteLine(@"ExecSql - ERRORE - " + ex);
        return false;
        }
      finally {
        conn.Close();
        conn.Dispose();
        }
      }

    internal static bool DataOra(out DateTime tsDateTime) {
      var conn = new FbConnection(StringaConnessione);

      try {
        conn.Open();
        // Waits a random 1 to 4 ms, since the upper bound of Next is exclusive.
        Thread.Sleep(new Random().Next(1, 5));
        var cmd = new FbCommand("select current_timestamp from rdb$database;", conn);
        FbDataReader cReader = cmd.ExecuteReader();
        cReader.Read();
        tsDateTime = cReader.GetDateTime(0);
        return true;
        }
      catch (Exception ex) {
        Console.WriteLine(@"DataOra - ERRORE - " + ex);
        // On failure the out value holds the local clock, but the false result tells callers not
        // to trust it.
        tsDateTime = DateTime.Now;
        return false;
        }
      finally {
        conn.Close();
        conn.Dispose();
        }
      }

    internal static bool ListaNumerica(string valori, out string lista) {
      string[] parti = valori.Split('-');
      for (int i = 0, n = parti.Length; i < n; i++) {
        long numero;
        // Any part that is not a long, including the empty parts of "" or "1--2", rejects the
        // whole list.
        if (!long.TryParse(parti[i], out numero)) {
          lista = string.Empty;
          return false;
          }
        // Reformatting normalizes each number, so "1-02-3" becomes "1,2,3".
        parti[i] = numero.ToString(CultureInfo.InvariantCulture);
        }

      lista = string.Join(",", parti);
      return true;
      }

    internal static string Testo(string valore) {
      // Null becomes an empty string; "l'ora" becomes "l''ora" for use inside quotes.
      return valore == null ? string.Empty : valore.Replace("'", "''");
      }
    }
  }
