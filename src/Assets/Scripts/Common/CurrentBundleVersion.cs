// The version of this build (the remote config's version is compared with it).
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0.0";
}
