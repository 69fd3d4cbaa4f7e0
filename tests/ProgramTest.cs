/*
 * Runs each act job through Database.Esegui, which calls the same Elabora the listener uses; rows
 * are seeded with Sql and read back with Database.Valore. All tests in the Db collection share one
 * database and one server.ini, so the tests pick distinct cookie ids and ticket ids to keep their
 * rows and sections apart. The last test drives Rispondi through a real HttpListener.
 */
namespace Server.Tests {
  using System;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Net.Sockets;
  using System.Text.RegularExpressions;
  using System.Threading.Tasks;
  using GrpDatabase;
  using Xunit;

  /// <summary>
  /// One test per job of the field act, through the dispatch that the listener runs.
  /// </summary>
  [Collection("Db")]
  public class ProgramTest {

    private static void Sql(string sql) {
      Assert.True(GestioneDb.ExecSql(sql));
      }

    [Fact]
    public void SetPar_MemoriaEFile() {
      Assert.Equal(string.Empty, Database.Esegui(@"act=a_setpar&refresh=7", 11));
      Assert.Equal(@"7", Database.Esegui(@"act=getpar&chiave=refresh", 11));
      // Because there is no [11] section, a_setpar keeps the value for cookie 11 in memory only.
      Assert.DoesNotContain(@"[11]", File.ReadAllText(@"server.ini"));

      Assert.Equal(string.Empty, Database.Esegui(@"act=a_setparf&orderknr=2&=5", 12));
      // Carriage returns are dropped because File.WriteAllLines ends lines with
      // Environment.NewLine. The nameless "=5" field must not be written.
      Assert.Contains("[12]\norderknr=2\n", File.ReadAllText(@"server.ini").Replace("\r", ""));
      Assert.DoesNotContain(@"=5", File.ReadAllText(@"server.ini"));
      }

    [Fact]
    public void GetPar_DaFileOPredefinito() {
      File.AppendAllText(@"server.ini", "[21]\norderknr=3\nrefresh=4\n");
      Assert.Equal(@"3", Database.Esegui(@"act=getpar&chiave=orderknr", 21));
      Assert.Equal(@"4", Database.Esegui(@"act=getpar&chiave=refresh", 21));
      // Cookie 22 has no section, so the test expects getpar to give the default 10.
      Assert.Equal(@"10", Database.Esegui(@"act=getpar&chiave=refresh", 22));
      }

    [Fact]
    public void Setupk_ComandeSpuntate() {
      Sql(@"insert into CONFIG values (7, 0, '3')");
      Sql(@"insert into CONFIG values (7, 103, 'Cucina')");
      Sql(@"insert into CONFIG values (7, 113, 'Bar')");
      // "1-3" lists the numbers 1 and 3, not a range: boxes 1 and 3 come out checked and box 2
      // does not.
      Database.Esegui(@"act=a_setpar&orderknr=1-3", 31);

      string pagina = Database.Esegui(@"act=setupk", 31);
      Assert.Contains(@"<td>Cucina</td><td><input autocomplete=""off"" type=""checkbox"" name=""1"" value=""1"" checked>", pagina);
      Assert.Contains(@"<td>Bar</td><td><input autocomplete=""off"" type=""checkbox"" name=""2"" value=""2"">", pagina);
      Assert.Contains(@"<td>COMANDA 3</td><td><input autocomplete=""off"" type=""checkbox"" name=""3"" value=""3"" checked>", pagina);
      }

    [Fact]
    public void ListaChiavi_PresetSalvatoSelezionato() {
      File.AppendAllText(@"server.ini", "[41]\norderknr=bar\n");
      // The options are "Tutte" followed by the [orderknr] presets of server.ini. The saved "bar"
      // selects "Bar", so the match ignores case, and unselected options keep a double space.
      Assert.Equal(@"<option  value=""all"">Tutte</option><option  value=""Cucina"">Cucina</option>" +
        @"<option selected=""selected"" value=""Bar"">Bar</option>", Database.Esegui(@"act=listachiavi&chiave=orderknr&tag=true", 41));
      }

    [Fact]
    public void Comande_RigaPiuNuova() {
      Sql(@"insert into TICKETH values (50, null)");
      Sql(@"insert into TICKETK values (501, 50, 4, 'A', timestamp '2026-01-01 10:00:00', 'F')");
      // Both times are in ticks, like Varie.TimeStamp, one hour before and one hour after the time
      // of the ticket line.
      long prima = new DateTime(2026, 1, 1, 9, 0, 0).Ticks, dopo = new DateTime(2026, 1, 1, 11, 0, 0).Ticks;

      // Before the line's time, orderknr=4 finds it and orderknr=5 does not. After it, an empty
      // orderknr finds nothing.
      Assert.Equal(@"true", Database.Esegui(@"act=comande&timestamp=" + prima + @"&orderknr=4"));
      Assert.Equal(@"false", Database.Esegui(@"act=comande&timestamp=" + dopo + @"&orderknr="));
      Assert.Equal(@"false", Database.Esegui(@"act=comande&timestamp=" + prima + @"&orderknr=5"));
      Assert.Equal(string.Empty, Database.Esegui(@"act=comande&timestamp=abc&orderknr="));
      }

    [Fact]
    public void TimeStamp_OraDelDatabase() {
      Match m = Regex.Match(Database.Esegui(@"act=timestamp"), @"^<div id=""timestamp"" value=""(\d+)"">");
      Assert.True(m.Success);
      // The value is checked against local time in ticks, within a minute either way.
      Assert.InRange(long.Parse(m.Groups[1].Value), DateTime.Now.AddMinutes(-1).Ticks, DateTime.Now.AddMinutes(1).Ticks);
      }

    [Fact]
    public void Versione_DellAssembly() {
      Assert.Equal(@"<div class=""cassa-version"">1.0.0.0</div>", Database.Esegui(@"act=versione"));
      }

    [Fact]
    public void Stato_SoloDalloStatoPrecedente() {
      Sql(@"insert into TICKETH values (60, null)");
      Sql(@"insert into TICKETK values (601, 60, 1, 'P', null, 'F')");

      Assert.Equal(string.Empty, Database.Esegui(@"act=a_stato&stato=S&idticketl=601"));
      Assert.Equal(@"S", Database.Valore(@"select STATUS from TICKETK where IDTICKETL=601"));
      Database.Esegui(@"act=a_stato&stato=P&idticketl=601");
      // P moves to S, but the later P request is expected to leave the line at S.
      Assert.Equal(@"S", Database.Valore(@"select STATUS from TICKETK where IDTICKETL=601"));
      }

    [Fact]
    public void StatoP_SoloLeComandeFiltrate() {
      Sql(@"insert into TICKETH values (70, null)");
      Sql(@"insert into TICKETK values (701, 70, 1, 'S', null, 'F')");
      Sql(@"insert into TICKETK values (702, 70, 2, 'S', null, 'F')");

      Database.Esegui(@"act=a_statop&orderk=1&idticketh=x70");
      Assert.Equal(@"S", Database.Valore(@"select STATUS from TICKETK where IDTICKETL=701"));
      Assert.Equal(string.Empty, Database.Esegui(@"act=a_statop&orderknr=2&orderk=1&idticketh=70"));
      Assert.Equal(@"PS", Database.Valore(@"select list(STATUS, '') from (select STATUS from TICKETK where IDTICKETH=70 order by IDTICKETL)"));
      }

    [Fact]
    public void Chiudi_EvaseENascoste() {
      Sql(@"insert into TICKETH values (80, null)");
      Sql(@"insert into TICKETK values (801, 80, 1, 'P', null, 'F')");
      Sql(@"insert into TICKETK values (802, 80, 2, 'A', null, 'F')");

      Assert.Equal(string.Empty, Database.Esegui(@"act=a_chiudi&orderk=&idticketh=80"));
      // After closing, the P line reads E and the A line stays A, both with HIDE set to T; the
      // next assert checks that both got a DATETIME.
      Assert.Equal(@"ET AT ", Database.Valore(@"select list(STATUS || HIDE || ' ', '') from (select STATUS, HIDE from TICKETK where IDTICKETH=80 order by IDTICKETL)"));
      Assert.Equal(@"0", Database.Valore(@"select count(*) from TICKETK where IDTICKETH=80 and DATETIME is null"));
      }

    [Fact]
    public void Tavolo_TestoConApici() {
      Sql(@"insert into TICKETH values (90, null)");
      Assert.Equal(string.Empty, Database.Esegui(@"act=a_tavolo&id=90&table=Tavolo 'A'"));
      Assert.Equal(@"Tavolo 'A'", Database.Valore(@"select DATA3 from TICKETH where IDTICKETH=90"));
      }

    [Fact]
    public void Prodotto_NomiETipo() {
      Sql(@"insert into FAMILY values (1, 'Primi')");
      Sql(@"insert into PRODUCT values (10, 0, 'Lasagne', 1)");
      Sql(@"insert into PRODUCT values (11, 2, 'Vino', 1)");

      Assert.Equal(@"Lasagne|Primi|Fisso", Database.Esegui(@"act=prodotto&id=10"));
      Assert.Equal(@"Vino|Primi|Variab.", Database.Esegui(@"act=prodotto&id=11"));
      Assert.Equal(@"** missing **|** missing **|*", Database.Esegui(@"act=prodotto&id=99"));
      Assert.Equal(string.Empty, Database.Esegui(@"act=prodotto&id=abc"));
      }

    [Fact]
    public void Menu_RicaricaDopoLaPrimaLettura() {
      Sql(@"insert into MENULIST values (1, 'Pranzo')");
      Assert.Equal(@"Pranzo", Database.Esegui(@"act=menu&id=1"));
      Sql(@"insert into MENULIST values (2, 'Cena')");
      // Menu 2 is inserted after menu 1 was read, yet the test expects it to be found.
      Assert.Equal(@"Cena", Database.Esegui(@"act=menu&id=2"));
      Assert.Equal(string.Empty, Database.Esegui(@"act=menu&id=abc"));
      }

    [Fact]
    public async Task Listener_CookieFileDallaCacheEErrori() {
      // Port 0 lets the system pick a free port, which is released at once so that HttpListener
      // can take it.
      var libera = new TcpListener(IPAddress.Loopback, 0);
      libera.Start();
      string url = @"http://localhost:" + ((IPEndPoint)libera.LocalEndpoint).Port + @"/";
      libera.Stop();
      var listener = new HttpListener();
      listener.Prefixes.Add(url);
      listener.Start();
      // The server task answers exactly four requests, matching the four sent below; any other
      // count would leave a request unanswered or await server waiting.
      Task server = Task.Run(() => {
        for (int i = 0; i < 4; i++)
          Program.Rispondi(listener.GetContext());
        });

      var client = new HttpClient(new HttpClientHandler { UseCookies = false });
      File.WriteAllText(@"prova.html", @"<p>uno</p>");
      HttpResponseMessage r = await client.GetAsync(url + @"prova.html");
      Assert.Equal(@"<p>uno</p>", await r.Content.ReadAsStringAsync());
      Assert.Matches(@"^cookieid=\d+; Path=/$", r.Headers.GetValues(@"Set-Cookie").Single());

      File.WriteAllText(@"prova.html", @"<p>due</p>");
      var richiesta = new HttpRequestMessage(HttpMethod.Get, url + @"prova.html");
      richiesta.Headers.Add(@"Cookie", @"cookieid=5");
      r = await client.SendAsync(richiesta);
      // The file was rewritten, but the cached first text comes back, and the valid cookie 5 gets
      // no Set-Cookie.
      Assert.Equal(@"<p>uno</p>", await r.Content.ReadAsStringAsync());
      Assert.False(r.Headers.Contains(@"Set-Cookie"));

      Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(url + @"?act=nessuno")).StatusCode);
      string connessione = GestioneDb.StringaConnessione;
      // Only an exception gives 500, so a missing database file must make comande throw. The
      // finally block restores the string for the later tests in the collection.
      GestioneDb.StringaConnessione = connessione.Replace(@"/tmp/", @"/tmp/manca-");
      try {
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync(url + @"?act=comande&timestamp=1&orderknr=")).StatusCode);
        }
      finally {
        GestioneDb.StringaConnessione = connessione;
        }
      await server;
      listener.Stop();
      }
    }
  }
