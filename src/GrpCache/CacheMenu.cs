/*
 * Keeps an in-memory map from MENULIST ids to their DATA1 text, filled from the Firebird database
 * the first time the class is touched. A lookup that finds nothing reloads the whole table once
 * and retries, then falls back to a fixed placeholder.
 */
namespace Server.GrpCache {
  using FirebirdSql.Data.FirebirdClient;
  using GrpDatabase;

  internal class CacheMenu {
    private static readonly Items Menu;

    static CacheMenu() {
      Menu = new Items();
      CaricaDati();
      }

    internal static void Get(long chiave, out string nomeMenu) {
      string menu = Menu.Get(chiave);
      if (string.IsNullOrEmpty(menu)) {
        // A miss reloads every row, so rows added to MENULIST after startup are found without
        // restarting the server.
        CaricaDati();
        menu = Menu.Get(chiave);
        if (string.IsNullOrEmpty(menu)) {
          // Callers receive this text, never null or empty, when the id is still absent after the
          // reload.
          nomeMenu = "** missing **";
          return;
          }
        }

      nomeMenu = menu;
      }

    private static void CaricaDati()
      {
      var sqlMenu = "select IDMENULIST, DATA1 from MENULIST";
      using var conn = new FbConnection(GestioneDb.StringaConnessione);
      conn.Open();
      using var cmd = new FbCommand(sqlMenu, conn);
      using FbDataReader reader = cmd.ExecuteReader();
      while (reader.Read()) {
        Menu.AddMod(reader.GetInt64(0), reader.GetString(1));
        }

      reader.Close();
      reader.Dispose();

      cmd.Dispose();

      conn.Close();
      conn.Dispose();
      }
    }
  }
