/*
 * Runs an HTTP server whose listening prefix and database connection string come from the [server]
 * section of server.ini, and answers requests one after another on the main thread. Rispondi gets
 * or issues a numeric cookie id, decodes the query and passes path, query and id to Elabora. It
 * then writes the answer as UTF-8, with status 200 for text, 404 for null and 500 for an
 * exception. Elabora serves .html and .css files from the working folder through their caches, and
 * otherwise runs the job named by the query field act.
 */
namespace Server {
  using System;
  using System.IO;
  using System.Net;
  using System.Text;
  using GrpCache;
  using GrpComandi;
  using GrpDatabase;
  using GrpUtility;

  internal class Program {

    private static void Main() {
      var inif = new IniFile("server.ini");
      GestioneDb.StringaConnessione = inif.Leggi(@"server", @"database");
      string prefisso = inif.Leggi(@"server", @"prefix");

      var listener = new HttpListener();
      listener.Prefixes.Add(prefisso);
      listener.Start();
      Console.WriteLine(@"Server in ascolto su " + prefisso);
      // One request at a time, since CacheParametri is not locked.
      while (true)
        Rispondi(listener.GetContext());
      }

    /// <summary>
    /// Answers one request: the cookie id comes from the cookie "cookieid", or a new one is sent
    /// back; an exception is logged and answered 500.
    /// </summary>
    internal static void Rispondi(HttpListenerContext ctx) {
      long cookieId;
      // A missing or non-numeric cookie gets a new id from the current ticks, sent back with path
      // "/". A valid cookie is used as it is, and no Set-Cookie is sent.
      Cookie cookie = ctx.Request.Cookies[@"cookieid"];
      if (cookie == null || !long.TryParse(cookie.Value, out cookieId)) {
        cookieId = DateTime.Now.Ticks;
        ctx.Response.SetCookie(new Cookie(@"cookieid", "" + cookieId, @"/"));
        }

      string par = WebUtility.UrlDecode(ctx.Request.Url.Query.TrimStart('?'));
      string tipo = @"text/html";
      string testo;
      try {
        testo = Elabora(ctx.Request.Url.AbsolutePath, ref par, ref cookieId, ref tipo);
        // Only a null answer means 404. The empty string that the action jobs return is still a
        // 200 with an empty body.
        ctx.Response.StatusCode = testo == null ? 404 : 200;
        }
      catch (Exception ex) {
        Console.WriteLine(@"Rispondi - ERRORE - " + ex);
        // The body is empty, and tipo keeps whatever Elabora had set before the throw, which may
        // be text/css.
        testo = null;
        ctx.Response.StatusCode = 500;
        }

      byte[] dati = Encoding.UTF8.GetBytes(testo ?? string.Empty);
      ctx.Response.ContentType = tipo + @"; charset=utf-8";
      ctx.Response.ContentLength64 = dati.Length;
      ctx.Response.OutputStream.Write(dati, 0, dati.Length);
      ctx.Response.Close();
      }

    /// <summary>
    /// The text of a .html or .css file of the working folder, kept in its cache after the first
    /// read, or the answer of the job named by the field act; null when there is neither.
    /// </summary>
    internal static string Elabora(string percorso, ref string par, ref long cookieId, ref string tipo) {
      bool html = percorso.EndsWith(@".html");
      if (html || percorso.EndsWith(@".css")) {
        Items cache = html ? CacheHtml.Html : CacheCss.Css;
        tipo = html ? @"text/html" : @"text/css";
        // Only the file name is kept, so "/a/prova.html" reads prova.html from the working folder,
        // and that name is also the cache key.
        string nome = Path.GetFileName(percorso);
        string file = cache.Get(nome);
        // An empty cached text counts as not cached, so an empty file is read from disk again on
        // every request.
        if (string.IsNullOrEmpty(file)) {
          if (!File.Exists(nome))
            return null;
          file = File.ReadAllText(nome);
          // Once a file is cached, later changes on disk are not served; the listener test expects
          // the old text after rewriting the file.
          cache.AddMod(nome, file);
          }
        return file;
        }

      string act, valore, tag;
      long id;
      // With no act field, act is empty and falls to default, which gives 404. The field name
      // matches ignoring case, but the switch compares case-sensitively.
      Varie.TrovaValore(par, @"act", out act);
      switch (act) {
        case @"a_setpar":
        case @"a_setparf":
          new Azioni(ref par, ref cookieId).ScriviParametri(act == @"a_setparf");
          return string.Empty;
        case @"getpar":
          Varie.TrovaValore(par, @"chiave", out valore);
          return CacheParametri.Get(cookieId, valore);
        case @"setupk":
          return new Setupk().CreaPagina(ref cookieId);
        case @"listachiavi":
          Varie.TrovaValore(par, @"chiave", out valore);
          Varie.TrovaValore(par, @"tag", out tag);
          return new ListaChiavi().Lista(cookieId, tag, valore);
        case @"comande":
          return new ComandeAnn().ElaboraComande(ref cookieId, ref par);
        case @"timestamp":
          return Generici.ServerTimeStamp();
        case @"versione":
          return Generici.Versione();
        case @"a_stato":
          Varie.TrovaValore(par, @"stato", out valore);
          // Only the first character of stato is used. An empty stato does nothing, yet it still
          // answers 200.
          if (valore.Length > 0)
            new Azioni(ref par, ref cookieId).PrdUpdStato(valore[0]);
          return string.Empty;
        case @"a_statop":
          new Azioni(ref par, ref cookieId).PrdUpdStatoP();
          return string.Empty;
        case @"a_chiudi":
          new Azioni(ref par, ref cookieId).PrdUpdStatoChiudi();
          return string.Empty;
        case @"a_tavolo":
          new Azioni(ref par, ref cookieId).UpdTavolo();
          return string.Empty;
        case @"prodotto":
          Varie.TrovaValore(par, @"id", out valore);
          // A non-numeric id gives an empty answer, not a 404.
          if (!long.TryParse(valore, out id))
            return string.Empty;
          string nomeProd, nomeFam, umProd;
          CacheProdotti.Get(id, out nomeProd, out nomeFam, out umProd);
          return nomeProd + @"|" + nomeFam + @"|" + umProd;
        case @"menu":
          Varie.TrovaValore(par, @"id", out valore);
          if (!long.TryParse(valore, out id))
            return string.Empty;
          string nomeMenu;
          CacheMenu.Get(id, out nomeMenu);
          return nomeMenu;
        default:
          return null;
        }
      }
    }
  }
