/*
 * Keeps an in-memory table of products keyed by numeric id, filled from the Firebird database when
 * the class is first used and topped up one row at a time on a miss. Get reads the cached text,
 * queries the single row and retries once when nothing is cached, then splits the text into its
 * three parts. Each cached value has the form type|PRODUCT.DATA2|FAMILY.DATA1.
 */
using Server.GrpDatabase;
using System;

namespace Server.GrpCache
{
    static class CacheProdotti
    {
        private static readonly Items Prodotti;

        static CacheProdotti()
        {
            Prodotti = new Items();
            // Runs once, before the first Get, and loads every product row.
            CaricaDati();
        }

        static internal void Get(
                                long      chiave,
                            out string    nomeProd,
                            out string    nomeFam,
                            out string    umProd)
        {
            var r = Prodotti.Get(chiave);
            if (string.IsNullOrEmpty(r) == true)
            {
                // A miss queries this id only, and AddMod appends the row it returns to the cache.
                CaricaDati(chiave);
                r = Prodotti.Get(chiave);
                if (string.IsNullOrEmpty(r) == true)
                {
                    // An id that is also absent from the database leaves these placeholders and is
                    // queried again on every later call, since nothing is stored for it.
                    umProd = "*";
                    nomeProd = "** missing **";
                    nomeFam = "** missing **";
                    return;
                }
            }
            var campi = r.Split('|');
            umProd = campi[0];
            nomeProd = campi[1];
            nomeFam = campi[2];
        }

        private static void CaricaDati(long chiave = -1)
        {
            var testoSel = "select PRODUCT.IDPRODUCT, PRODUCT.DATA1, PRODUCT.DATA2, FAMILY.DATA1 from PRODUCT left join FAMILY on (PRODUCT.IDFAMILY=FAMILY.IDFAMILY)";
            // The default -1 selects all rows, and any other value narrows the query to that
            // product id.
            if (chiave == -1)
            {
                testoSel += ";";
            }
            else
            {
                testoSel += " where PRODUCT.IDPRODUCT=" + chiave + ";";
            }

            using var conn = new FirebirdSql.Data.FirebirdClient.FbConnection(GestioneDb.StringaConnessione);
            conn.Open();

            using var commSel = new FirebirdSql.Data.FirebirdClient.FbCommand(testoSel, conn);
            using var reader = commSel.ExecuteReader();
            while (reader.Read())
            {
                var campo1 = reader.GetByte(1);
                string tipo;
                // Byte 0 in DATA1 becomes Fisso and any other value Variab.; this text is the
                // first field, which Get returns as umProd.
                if (campo1 == 0)
                {
                    tipo = "Fisso";
                }
                else
                {
                    tipo = "Variab.";
                }
                Prodotti.AddMod(reader.GetInt64(0), tipo + "|" + reader.GetString(2) + "|" + reader.GetString(3));
            }
            reader.Close();
            reader.Dispose();
            commSel.Dispose();
            conn.Close();
            conn.Dispose();
        }
    }
}
