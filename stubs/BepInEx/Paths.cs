// Stand-in for the BepInEx mod loader (BepInEx): the loader's folders under a game folder.
using System.IO;

namespace BepInEx;

public static class Paths
{
    public static string GameRootPath { get; private set; }
    public static string BepInExRootPath { get; private set; }
    public static string ConfigPath { get; private set; }

    /// <summary>Stand-in only: roots the folders at <paramref name="gameFolder"/> (BepInEx, BepInEx/config) and creates them.</summary>
    public static void SetRoot(string gameFolder)
    {
        GameRootPath = Path.GetFullPath(gameFolder);
        BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
        ConfigPath = Path.Combine(BepInExRootPath, "config");
        Directory.CreateDirectory(ConfigPath);
    }
}
