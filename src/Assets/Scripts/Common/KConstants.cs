public static class KConstants
{
    public const int NUM_OF_PLAYERS = 4;

    // Voice actors: folder names under Resources/ar/, saved in PlayerPrefs "sound".
    public const string VOICE_ACTOR_ID_TURKI = "turki";
    public const string VOICE_ACTOR_ID_MAAN = "maan";
    public const string VOICE_ACTOR_ID_MAJEED = "majeed";
}
