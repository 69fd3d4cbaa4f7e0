/*
 * Stores per-cookie key/value parameters in memory, one Parametro entry for each cookie id, with
 * server.ini as a backing store whose section name is the cookie id. Set parses
 * "key=value&key=value" text into the cookie's entry and optionally writes each pair to the file.
 * Get looks in memory first, then in the file (loading what it finds through Set), and finally
 * falls back to fixed defaults per key.
 */
namespace Server.GrpCache {
  using System;
  using GrpUtility;

  internal static class CacheParametri {
    /// <summary>
    /// Starts empty and grows by exactly one slot for each cookie id that has not been seen before;
    /// entries are never removed.
    /// </summary>
    private static Parametro[] _parClient = new Parametro[0];

    /// <summary>
    /// Linear scan; the first entry with a matching id wins, and the index is -1 when none matches.
    /// </summary>
    private static bool ParClientEsiste(long cookieId, out int cookieIdx) {
      for (int i = 0, n = _parClient.Length; i < n; i++) {
        if (cookieId != _parClient[i].CookieId) continue;
        cookieIdx = i;
        return true;
        }

      cookieIdx = -1;
      return false;
      }

    /// <summary>Assegna i parametri scritti come "campo1=valore1&campo2=valore2&...&campoN=valoreN"</summary>
    /// <param name="cookieId">Identificativo cookie</param>
    /// <param name="dati">Campi e valori da assegnare al cookie</param>
    /// <param name="salva"><see langword="true"/> se memorizzare anche in file, <see langword="false"/> altrimenti</param>
    /// <returns>Indice nella cache</returns>
    internal static int Set(long cookieId, string dati, bool salva = false)
      {
      int cookieIdx;
      if (!ParClientEsiste(cookieId, out cookieIdx)) {
        cookieIdx = _parClient.Length;
        Array.Resize(ref _parClient, cookieIdx + 1);
        _parClient[cookieIdx] = new Parametro(cookieId);
        }

      string[] parti = dati.Split('&');
      for (int i = 0, n = parti.Length; i < n; i++) {
        int pos = parti[i].IndexOf('=');
        // Skips pieces without '=' (pos -1) or with an empty key (pos 0): "refresh=5&x&=3" stores
        // only refresh=5.
        if (pos < 1) {
          Console.WriteLine(@"Parameter error: {0}", parti[i]);
          continue;
          }

        var key = parti[i].Substring(0, pos).Trim();
        var vlr = parti[i].Substring(pos + 1).Trim();

        _parClient[cookieIdx].AddMod(key, vlr);
        if (salva) {
          // The file is opened again for every pair written, after the in-memory update.
          var inif = new IniFile("server.ini");
          inif.Scrivi("" + cookieId, key, vlr);
          }
        }

      return cookieIdx;
      }

    internal static string Get(long cookieId, string chiave) {
      int cookieIdx;
      // A cookie unknown in memory is searched for in the file; a hit creates its memory entry
      // through Set.
      if (!ParClientEsiste(cookieId, out cookieIdx) && !ParClientLoad(cookieId, chiave, out cookieIdx))
        return ParClientDefault(chiave);

      var vlr = _parClient[cookieIdx].Get(chiave);
      // An empty in-memory value also triggers a file read, so values saved to the file but not
      // yet loaded are picked up.
      if (string.IsNullOrEmpty(vlr) && ParClientLoad(cookieId, chiave, out cookieIdx))
        vlr = _parClient[cookieIdx].Get(chiave);
      return string.IsNullOrEmpty(vlr) ? ParClientDefault(chiave) : vlr;
      }

    private static bool ParClientLoad(long cookieId, string chiave, out int cookieIdx) {
      var inif = new IniFile("server.ini");
      var dato = inif.Leggi("" + cookieId, chiave);
      if (string.IsNullOrEmpty(dato)) {
        cookieIdx = -1;
        return false;
        }

      // Calls Set without saving, so loading from the file never writes the same value back.
      cookieIdx = Set(cookieId, chiave + @"=" + dato);
      return true;
      }

    private static string ParClientDefault(string chiave) {
      switch (chiave) {
        case "orderknr": return string.Empty;
        // Example: a client with no stored "refresh" receives "10"; unknown keys yield an empty
        // string.
        case "refresh": return @"10";
        case "release": return @"false";
        default: return string.Empty;
        }
      }
    }
  }
