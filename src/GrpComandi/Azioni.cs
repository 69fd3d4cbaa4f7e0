/*
 * Runs client actions that change ticket data: each method reads its arguments out of the raw
 * parameter string given to the constructor, validates them, builds an SQL statement and runs it
 * through GestioneDb.ExecSql. Any missing or non-numeric argument makes a method return without
 * touching the database. ScriviParametri instead forwards the remaining parameters to
 * CacheParametri for the cookie held by the instance.
 */
namespace Server.GrpComandi {
  using System;
  using FirebirdSql.Data.FirebirdClient;
  using GrpCache;
  using GrpDatabase;
  using GrpUtility;

  internal class Azioni {
    private readonly string _par;
    private readonly long _cookieId;

    /// <summary>
    /// Two separate ExecSql calls, each with its own transaction and an unchecked result: the first
    /// moves rows from P or S to E, the second stamps and hides every matching row of the ticket
    /// whatever its status.
    /// </summary>
    internal void PrdUpdStatoChiudi()
      {
      string par;
      if (!Varie.TrovaValore(_par, "orderk", out par))
        return;

      string filtro = string.Empty;
      // An empty orderk means no order filter, so every row of the ticket is affected; "1-3"
      // becomes "IDKORDER in (1,3) and".
      if (!string.IsNullOrEmpty(par)) {
        string lista;
        if (!GestioneDb.ListaNumerica(par, out lista))
          return;
        filtro = @"IDKORDER in (" + lista + @") and";
        }

      string idticketh;
      if (!Varie.TrovaValore(_par, "idticketh", out idticketh))
        return;
      long idTicketH;
      // Only the parsed long is placed into the SQL text, never the raw argument.
      if (!long.TryParse(idticketh, out idTicketH))
        return;

      string sqlUpd =
        @"update TICKETK set STATUS='E' " +
        @"where " + filtro + @" IDTICKETH=" + idTicketH + @" and (STATUS='P' or STATUS='S')";
      GestioneDb.ExecSql(sqlUpd);

      sqlUpd =
        @"update TICKETK set DATETIME=CURRENT_TIMESTAMP, HIDE='T' " +
        @"where " + filtro + @" IDTICKETH=" + idTicketH + @";";
      GestioneDb.ExecSql(sqlUpd);
      }

    /// <summary>
    /// Moves only rows in status S to P, with the same optional order filter as the close action.
    /// </summary>
    internal void PrdUpdStatoP()
      {
      string par;
      if (!Varie.TrovaValore(_par, "orderk", out par))
        return;

      string filtro = string.Empty;
      if (!string.IsNullOrEmpty(par)) {
        string lista;
        if (!GestioneDb.ListaNumerica(par, out lista))
          return;
        filtro = @"IDKORDER in (" + lista + @") and";
        }

      string idticketh;
      if (!Varie.TrovaValore(_par, "idticketh", out idticketh))
        return;
      long idTicketH;
      if (!long.TryParse(idticketh, out idTicketH))
        return;

      string sqlUpd =
        @"update TICKETK set STATUS='P', DATETIME=CURRENT_TIMESTAMP " +
        @"where " + filtro + @" IDTICKETH=" + idTicketH + @" and STATUS='S';";

      GestioneDb.ExecSql(sqlUpd);
      }

    internal void UpdTavolo()
      {
      string id;
      if (!Varie.TrovaValore(_par, "id", out id))
        return;

      string table;
      if (!Varie.TrovaValore(_par, "table", out table))
        return;

      long idTicketH;
      if (!long.TryParse(id, out idTicketH))
        return;

      string sqlUpd =
        @"update TICKETH set DATA3='" + GestioneDb.Testo(table) +
        @"' where IDTICKETH=" + idTicketH + @";";

      GestioneDb.ExecSql(sqlUpd);
      }

    /// <summary>
    /// The expected old status depends on the target: 'P' moves rows from E back to P, any other
    /// stato moves rows from P to it, e.g. 'E' turns P rows into E.
    /// </summary>
    internal void PrdUpdStato(char stato)
      {
      var oldStatus = 'P';
      if (stato == 'P')
        oldStatus = 'E';

      string idticketl;
      if (!Varie.TrovaValore(_par, "idticketl", out idticketl))
        return;
      long idTicketL;
      if (!long.TryParse(idticketl, out idTicketL))
        return;

      string sqlUpd =
        @"update TICKETK set STATUS='" + stato +
        @"', DATETIME=CURRENT_TIMESTAMP " +
        @"where IDTICKETL=" + idTicketL + @" and STATUS='" + oldStatus + @"';";

      GestioneDb.ExecSql(sqlUpd);
      }

    /// <summary>
    /// Strips the action marker from the parameter string and stores what is left for this cookie,
    /// with salva choosing the file-backed variant.
    /// </summary>
    internal void ScriviParametri(bool salva)
      {
      var chiave = salva ? @"act=a_setparf" : @"act=a_setpar";
      int idx = _par.IndexOf(chiave, StringComparison.Ordinal);
      // pos is the index of the marker's last character, so the check looks at the character right
      // after the marker.
      int pos = chiave.Length + idx - 1;
      if ((_par.Length > pos + 1) && _par[pos + 1] == '&')
        chiave += @"&";

      string parCookie = _par.Replace(chiave, string.Empty).Trim();
      if (!string.IsNullOrEmpty(parCookie))
        CacheParametri.Set(_cookieId, parCookie, salva);
      }

    /// <summary>
    /// The ref arguments are only read; the instance keeps its own copies.
    /// </summary>
    internal Azioni(ref string par, ref long cookieId) {
      _par = par;
      _cookieId = cookieId;
      }
    }
  }
