/*
 * Checks NormalizzaParametri against the [orderknr] presets that the Db fixture writes to
 * server.ini, and checks that ExecSql applies a batch all or nothing.
 */
namespace Server.Tests {
  using GrpCache;
  using GrpDatabase;
  using Xunit;

  [Collection("Db")]
  public class UtilityTest {

    /// <summary>
    /// "All" becomes empty and leading zeros are dropped. "Cucina" becomes its preset 1--2, written
    /// as 1-2, and an unknown name is dropped.
    /// </summary>
    [Theory]
    [InlineData(@"All", @"")]
    [InlineData(@"007-3", @"7-3")]
    [InlineData(@"Cucina-5", @"1-2-5")]
    [InlineData(@"Ignota-4", @"4")]
    public void NormalizzaParametri_NumeriPresetETutte(string par, string atteso) {
      Utility.NormalizzaParametri(ref par, @"orderknr");
      Assert.Equal(atteso, par);
      }

    [Fact]
    public void ExecSql_TuttoONiente() {
      // The duplicate id 900 fails the batch, and the first insert is undone too.
      string[] sql = { @"insert into MENULIST values (900, 'A')", @"insert into MENULIST values (900, 'B')" };
      Assert.False(GestioneDb.ExecSql(ref sql));
      Assert.Equal(@"0", Database.Valore(@"select count(*) from MENULIST where IDMENULIST=900"));

      sql[1] = @"insert into MENULIST values (901, 'B')";
      Assert.True(GestioneDb.ExecSql(ref sql));
      Assert.Equal(@"2", Database.Valore(@"select count(*) from MENULIST where IDMENULIST in (900, 901)"));
      }
    }
  }
