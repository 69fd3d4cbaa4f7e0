/*
 * Builds small HTML fragments: one carrying the current version text, one carrying the database
 * server's time as both a numeric timestamp and readable text.
 */
namespace Server.GrpComandi {
  using System;
  using GrpDatabase;
  using GrpUtility;

  internal class Generici {

    internal static string Versione() {
      return @"<div class=""cassa-version"">" + Varie.LeggeVersioneAttuale() + @"</div>";
      }

    internal static string ServerTimeStamp()
      {
      DateTime dataAttuale;
      // A failed database read gives an empty string, not the local clock value DataOra falls back
      // to.
      if (GestioneDb.DataOra(out dataAttuale))
        return string.Format(@"<div id=""timestamp"" value=""{0}"">{1}</div>", Varie.TimeStamp(dataAttuale), dataAttuale.ToLongTimeString());

      return string.Empty;
      }
    }
  }
