/*
 * Exposes one process-wide static Items collection, created when the class is first used.
 */
namespace Server.GrpCache {

  internal static class CacheCss {
    internal static Items Css = new Items();
    }
  }
