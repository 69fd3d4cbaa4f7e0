/*
 * Builds the option list for an HTML select from the keys of one server.ini section, with "Tutte"
 * (value all) first. When parTag is "true" the value stored for the cookie picks the selected
 * option; a stored name that matches no key adds a selected "Personale" option at the top.
 */
namespace Server.GrpComandi {
  using System.Text;
  using GrpUtility;

  internal class ListaChiavi {
    
    internal string Lista(long cookieId, string parTag, string chiave) {
      var inif = new IniFile("server.ini");
      var chiavi = inif.ListaChiavi(chiave);
      var cookieName = string.Empty;

      if (Varie.UgualeA(parTag, @"true"))
        cookieName = inif.Leggi("" + cookieId, chiave);

      // "all" is treated like no stored choice, so "Tutte" becomes the selected option.
      if (Varie.UgualeA(cookieName, @"all"))
        cookieName = string.Empty;

      var lsb = new StringBuilder();
      bool select = string.IsNullOrEmpty(cookieName);
      lsb.AppendFormat(@"<option {0} value=""all"">Tutte</option>", select ? @"selected=""selected""" : string.Empty);
      bool cookieFound = select;
      for (int i = 0, n = chiavi.Length; i < n; i++) {
        if (!string.IsNullOrEmpty(chiavi[i])) {
          if (!cookieFound)
            select = Varie.UgualeA(chiavi[i], cookieName);

          lsb.AppendFormat(@"<option {1} value=""{0}"">{0}</option>", chiavi[i], select && !cookieFound ? @"selected=""selected""" : string.Empty);
          if (select)
            cookieFound = true;
          }
        }

      // Example: stored "baz" with keys "foo" and "bar" leaves select false, so "Personale" is
      // inserted and selected.
      if (!select)
        lsb.Insert(0, @"<option selected=""selected"" value="""">Personale</option>");

      return lsb.ToString();
      }
    }
  }
