/*
 * Holds one cache entry, keyed either by text or by number; the unused key gets a marker value, -1
 * for the number or empty strings for the text.
 */
namespace Server.GrpCache
{
    class Item
    {
        internal long ChiaveNum;
        internal string Chiave;
        internal string ChiaveL;
        internal string Valore;

        internal Item(string chiave, string valore)
        {
            Chiave = chiave;
            ChiaveL = chiave.ToLower();
            Valore = valore;
            ChiaveNum = -1;
        }

        internal Item(long chiaveNum, string valore)
        {
            ChiaveNum = chiaveNum;
            Chiave = string.Empty;
            ChiaveL = string.Empty;
            Valore = valore;
        }
    }
}
