/*
 * Normalizes a dash-separated parameter list in place. Numbers are kept in canonical form, names
 * are replaced by values read from server.ini, and the result is rewritten without leading,
 * trailing or doubled separators.
 */
using Server.GrpUtility;
using System;

namespace Server.GrpCache
{
    static class Utility
    {
        internal static void NormalizzaParametri(ref string par, string nomePar)
        {
            if (string.IsNullOrEmpty(par) == true)
            {
                return;
            }
            // The value All clears the parameter, leaving the same empty result that the early
            // return keeps.
            if (Varie.UgualeA(par, "All"))
            {
                par = string.Empty;
                return;
            }
            var parTmp = string.Empty;
            var parti = par.Split('-');
            var ini = new IniFile("server.ini");
            var l = parti.Length;
            int i;
            for (var ciclo = 0; ciclo < l; ciclo++)
            {
                // Parsing drops leading zeros, so 007 is written as 7; a part that is not a number
                // and reads as empty from the ini file is dropped.
                if (int.TryParse(parti[ciclo], out i))
                {
                    parTmp += i + "-";
                }
                else
                {
                    var val = ini.Leggi(nomePar, parti[ciclo]);
                    if (string.IsNullOrEmpty(val) == false)
                    {
                        parTmp += val + "-";
                    }
                }
            }
            // riscrivo eliminando i separatori doppi
            l = parTmp.Length;
            // The output can only shrink, so a buffer of the input length is enough.
            var s = new char[l];
            var i1 = 0;
            for (var ix = 0; ix < l; ix++)
            {
                if (parTmp[ix] == '-') // trattamento separatore
                {
                    if ((i1 != 0) && (s[i1 - 1] != '-')) // non scrivere se era il 1° o se già scritto 1 separatore
                    {
                        s[i1] = '-';
                        i1++;
                    }
                }
                else // trattamento cifra
                {
                    s[i1] = parTmp[ix];
                    i1++;
                }
            }
            // tolgo eventuale - finale
            if (i1 > 0 && s[i1-1] == '-')
            {
                i1--;
            }
            par = new string(s, 0, i1);
        }
    }
}
