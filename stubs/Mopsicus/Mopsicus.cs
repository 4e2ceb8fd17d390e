// Stand-in for the Mopsicus native plugins: the game imports their namespace and calls none of them. A namespace of another
// assembly exists for the game's "using" only with a type in it, hence the empty internal class.
namespace Mopsicus.Plugins { internal static class Imported { } }
