// Stand-in for MovementEffects (the More Effective Coroutines library): the game imports its namespace and calls none of it.
// A namespace of another assembly exists for the game's "using" only with a type in it, hence the empty internal class.
namespace MovementEffects { internal static class Imported { } }
