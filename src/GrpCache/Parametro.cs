/*
 * An Items list that also carries the cookie id it belongs to.
 */
namespace Server.GrpCache
{
    class Parametro : Items
    {
        internal long CookieId;

        internal Parametro(long cookieId)
        {
            CookieId = cookieId;
        }
    }
}
