/*
 * Exposes one process-wide static Items collection, created when the class is first used.
 */
namespace Server.GrpCache {

  internal static class CacheHtml {
    internal static Items Html = new Items();
    }
  }
