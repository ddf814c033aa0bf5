/*
 * Language IDs of the dictionaries, used for code pages and UI text.
 */
namespace TryAddin
{
    class ObrizoConst
    {
        // Языки словарей OBRIZO
        public const short LANGID_RU = 1049;
        public const short LANGID_UA = 1058;
        public const short LANGID_US = 1033;
    }
}
