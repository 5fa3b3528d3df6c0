// Stand-in for the BepInEx mod loader (BepInEx.Logging): a named log writing to the console and LogOutput.log.
using System;
using System.IO;

namespace BepInEx.Logging;

public enum LogLevel
{
    Error = 2,
    Warning = 4,
    Message = 8,
    Info = 16
}

/// <summary>Writes `[Level  :Source] text` lines to Console.Out and to &lt;BepInEx root&gt;/LogOutput.log once Paths is set.</summary>
public class ManualLogSource
{
    private static readonly object Gate = new object();

    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    /// <summary>Every line written by any source (stand-in hook for tests).</summary>
    public static event Action<string> LineWritten;

    public string SourceName { get; }

    public void Log(LogLevel level, object data)
    {
        string line = $"[{level,-7}:{SourceName}] {data}";
        lock (Gate)
        {
            Console.Out.WriteLine(line);
            if (Paths.BepInExRootPath != null)
            {
                Directory.CreateDirectory(Paths.BepInExRootPath);
                File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
            }
        }
        LineWritten?.Invoke(line);
    }

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogMessage(object data) => Log(LogLevel.Message, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}
