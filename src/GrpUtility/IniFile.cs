namespace Server.GrpUtility {
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// A plain INI text file: "[sezione]" lines, each followed by its "chiave=valore" lines. Section
  /// and key names compare ignoring case; the path is relative to the working folder.
  /// </summary>
  internal class IniFile {
    private readonly string _nomeFile;

    internal IniFile(string nomeFile) {
      _nomeFile = nomeFile;
      }

    /// <summary>
    /// The value of the key, or an empty string when the file, the section or the key is missing.
    /// </summary>
    internal string Leggi(string sezione, string chiave) {
      List<string> righe = Righe();
      int fine;
      int i = RigaChiave(righe, sezione, chiave, out fine);
      return i < 0 ? string.Empty : righe[i].Substring(righe[i].IndexOf('=') + 1).Trim();
      }

    /// <summary>
    /// Replaces the value of the key, or adds the key at the end of its section (and the section at
    /// the end of the file); every other line stays as it was.
    /// </summary>
    internal void Scrivi(string sezione, string chiave, string valore) {
      List<string> righe = Righe();
      string riga = chiave + @"=" + valore;
      int fine;
      int i = RigaChiave(righe, sezione, chiave, out fine);
      if (i >= 0)
        righe[i] = riga;
      else if (fine >= 0)
        righe.Insert(fine, riga);
      else {
        righe.Add(@"[" + sezione + @"]");
        righe.Add(riga);
        }

      File.WriteAllLines(_nomeFile, righe);
      }

    internal string[] ListaChiavi(string sezione) {
      List<string> righe = Righe();
      int fine;
      return RigheChiave(righe, sezione, out fine).ConvertAll(i => Nome(righe[i])).ToArray();
      }

    private List<string> Righe() {
      return File.Exists(_nomeFile) ? new List<string>(File.ReadAllLines(_nomeFile)) : new List<string>();
      }

    private static string Nome(string riga) {
      return riga.Substring(0, riga.IndexOf('=')).Trim();
      }

    private static int RigaChiave(List<string> righe, string sezione, string chiave, out int fine) {
      foreach (int i in RigheChiave(righe, sezione, out fine)) {
        if (Varie.UgualeA(Nome(righe[i]), chiave))
          return i;
        }

      return -1;
      }

    /// <summary>
    /// Indexes of the key lines of the section, in file order; fine is the index after its header or
    /// its last key line, -1 when the section is missing.
    /// </summary>
    private static List<int> RigheChiave(List<string> righe, string sezione, out int fine) {
      var chiavi = new List<int>();
      fine = -1;
      bool dentro = false;
      for (int i = 0, n = righe.Count; i < n; i++) {
        string riga = righe[i].Trim();
        if (riga.StartsWith(@"[") && riga.EndsWith(@"]"))
          dentro = Varie.UgualeA(riga.Substring(1, riga.Length - 2).Trim(), sezione);
        else if (!dentro || riga.IndexOf('=') < 1 || riga.StartsWith(@";"))
          continue;
        else
          chiavi.Add(i);
        if (dentro)
          fine = i + 1;
        }

      return chiavi;
      }
    }
  }
