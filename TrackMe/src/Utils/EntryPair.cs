/*
 * A key and a text, such as an icon's ID and its URL.
 */
namespace Utils
{
    public class EntryPair
    {
        public int nKey;
        public string cValue;

        public EntryPair(int nKey, string cValue)
        {
            this.nKey = nKey;
            this.cValue = cValue;
        }
    }
}
