// Stand-in for the ArabicSupport plugin (ArabicFixer): returns the text it is given, since shaping is the renderer's job here.
namespace ArabicSupport
{
    public class ArabicFixer
    {
        public static string Fix(string str)
        {
            return str;
        }

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            return str;
        }
    }
}
