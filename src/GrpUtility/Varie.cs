namespace Server.GrpUtility {
  using System;
  using System.Reflection;

  internal static class Varie {

    internal static bool UgualeA(string a, string b) {
      return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
      }

    /// <summary>
    /// Finds in "campo1=valore1&amp;campo2=valore2&amp;..." the field whose whole name is nome; its
    /// value may be empty. False, with an empty value, when there is no such field.
    /// </summary>
    internal static bool TrovaValore(string par, string nome, out string valore) {
      string[] campi = par.Split('&');
      for (int i = 0, n = campi.Length; i < n; i++) {
        int pos = campi[i].IndexOf('=');
        if (pos >= 0 && UgualeA(campi[i].Substring(0, pos), nome)) {
          valore = campi[i].Substring(pos + 1);
          return true;
          }
        }

      valore = string.Empty;
      return false;
      }

    /// <summary>
    /// A number that grows with the time, compared between the page and the ticket lines.
    /// </summary>
    internal static long TimeStamp(DateTime dataOra) {
      return dataOra.Ticks;
      }

    internal static string LeggeVersioneAttuale() {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
      }
    }
  }
