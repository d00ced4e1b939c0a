/*
 * Holds plugin identity as compile-time string constants; the name repeats the GUID.
 */
namespace LycansMod.ResetVote
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "LycansMod.ResetVote";
        public const string PLUGIN_NAME = "LycansMod.ResetVote";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
