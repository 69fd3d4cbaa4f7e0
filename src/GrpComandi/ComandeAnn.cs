/*
 * Tells a client whether it must refresh, by checking whether any visible TICKETK row in status A
 * has a DATETIME later than the timestamp the client sent. The answer is the text "true" or
 * "false", and an empty string when the timestamp or order list is missing or not numeric.
 */
namespace Server.GrpComandi {
  using System;
  using FirebirdSql.Data.FirebirdClient;
  using GrpDatabase;
  using GrpUtility;

  internal class ComandeAnn {

    internal string ElaboraComande(ref long cookieId, ref string parUrl) {
      string par;
      if (!Varie.TrovaValore(parUrl, "timestamp", out par))
        return string.Empty;
      long timestamp;
      if (!long.TryParse(par, out timestamp))
        return string.Empty;

      if (!Varie.TrovaValore(parUrl, "orderknr", out par))
        return string.Empty;

      // The fragment starts with a space and ends with "and" so it sits between "where" and the
      // fixed conditions.
      string where = string.Empty;
      if (!string.IsNullOrEmpty(par)) {
        string lista;
        if (!GestioneDb.ListaNumerica(par, out lista))
          return string.Empty;
        where = @" IDKORDER in (" + lista + @") and";
        }

      var qryComande =
        @"select " +
        "IDTICKETL, DATETIME " +
        "from TICKETK " +
        "where" + where + " HIDE='F' and STATUS='A'";

      using var conn = new FbConnection(GestioneDb.StringaConnessione);
      conn.Open();
      using var cmd = new FbCommand(qryComande, conn);
      using FbDataReader reader = cmd.ExecuteReader();
      bool update = false;
      while (reader.Read()) {
        long actualTstamp = Varie.TimeStamp(reader.GetDateTime(1));
        // One newer row is enough, so reading stops at the first match; with timestamp 0 any row
        // triggers an update.
        if (actualTstamp > timestamp) {
          update = true;
          break;
          }
        }

      reader.Close();
      reader.Dispose();

      cmd.Dispose();

      conn.Close();
      conn.Dispose();

      Console.WriteLine(@"Need refresh? " + update);
      return update ? "true" : "false";
      }

    }
  }
