/*
 * Builds an HTML form listing every comanda with a checkbox, ticked for those named in the
 * cookie's orderknr parameter such as "1-3". The count comes from CONFIG row GRP=7, SEQ=0 and each
 * name from a further CONFIG row; a count of zero yields an empty page. TrasformaInHtml sets
 * _comNr before calling NomiComande, which relies on it to size its loop, and both use the same
 * count to index the name and visibility arrays.
 */
namespace Server.GrpComandi {
  using System;
  using System.Text;
  using FirebirdSql.Data.FirebirdClient;
  using GrpCache;
  using GrpDatabase;

  internal class Setupk {
    /// <summary>
    /// Number of comande read for the current page; it must be set before NomiComande runs.
    /// </summary>
    private int _comNr;

    internal string CreaPagina(ref long cookieId)
      {
      return TrasformaInHtml(ref cookieId);
      }

    private string TrasformaInHtml(ref long cookieId) {
      _comNr = NumeroComande();
      if (_comNr == 0)
        return string.Empty;

      var nomiC = new string[_comNr];
      NomiComande(ref nomiC);
      var comVisible = new bool[_comNr];

      string parCookie = CacheParametri.Get(cookieId, @"orderknr");
      Utility.NormalizzaParametri(ref parCookie, @"orderknr");
      if (!string.IsNullOrEmpty(parCookie)) {
        string[] numeriComande = parCookie.Split('-');
        for (int i = 0, n = numeriComande.Length; i < n; i++) {
          // Numbers in the parameter are 1-based, so "2" ticks the second row; values beyond the
          // count are skipped.
          int comIdx = int.Parse(numeriComande[i])-1;
          if (_comNr > comIdx)
            comVisible[comIdx] = true;
          }
        }

      var sb = new StringBuilder();
      sb.Append(@"<div class=""cassa-bi""><form class=""pure-form"">");

      sb.Append(@"<table class=""pure-table""><thead>");
      sb.Append(@"<tr><th class=""column1"">Comanda</th><th class=""column2"">Visibile</th></tr>");
      sb.Append("</thead><tbody>");
      for (int i = 0; i < _comNr; i++) {
        // The class goes on the second, fourth and later even-numbered rows.
        sb.AppendFormat("\n<tr{0}>", ((i + 1) % 2 == 0) ? @" class=""pure-table-odd""" : string.Empty);
        // Checkbox name and value both carry the 1-based comanda number.
        sb.AppendFormat(@"<td>{0}</td><td><input autocomplete=""off"" type=""checkbox"" name=""{1}"" value=""{1}""{2}></td></tr>", nomiC[i], i + 1, comVisible[i] ? @" checked" : string.Empty);
        }
      sb.Append("\n</tbody></table></form>");

      sb.Append("\n" + @"<button id=""save"" class=""button-xlarge pure-button button-green pure-button-fa"">Salva dati comande</button>");
      sb.Append(@"</div>");
      return sb.ToString();
      }

    private static int NumeroComande() {
      using var conn = new FbConnection(GestioneDb.StringaConnessione);
      conn.Open();
      using var cmd = new FbCommand("select DATA1 from CONFIG where GRP=7 and SEQ=0;", conn);
      using FbDataReader cReader = cmd.ExecuteReader();

      cReader.Read();
      int numC;
      try {
          // A value that is present but not numeric leaves numC at 0, giving an empty page; a read
          // that throws sets it to 1.
          int.TryParse(cReader.GetString(0), out numC);
          }
      catch {
        numC = 1;
        }

      cReader.Close();
      cReader.Dispose();
      cmd.Dispose();

      conn.Close();
      conn.Dispose();

      return numC;
      }

    private void NomiComande(ref string[] nomi)
      {
      using var conn = new FbConnection(GestioneDb.StringaConnessione);
      conn.Open();
      // One connection serves all name queries, one per comanda.
      for (int i = 0; i < _comNr; i++) {
        // The concatenation is textual: i = 0 queries SEQ=103, i = 1 queries SEQ=113.
        var sqlCmd = @"select DATA1 from CONFIG where GRP=7 and SEQ=" + (i + 10) + 3 + ";";
        using var cmd = new FbCommand(sqlCmd, conn);
        using FbDataReader cReader = cmd.ExecuteReader();

        cReader.Read();
        try {
          nomi[i] = cReader.GetString(0);
          }
        catch {
          // A name that cannot be read becomes "COMANDA n", with n the 1-based position.
          nomi[i] = @"COMANDA " + (i + 1);
          }

        cReader.Close();
        cReader.Dispose();
        cmd.Dispose();
        }

      conn.Close();
      conn.Dispose();
      }
    }
  }
