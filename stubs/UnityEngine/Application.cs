// Part of the engine stand-in: the running application; LoadLevel hands the scene name to Engine.SceneLoader.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        static string dataFolder;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Unlike Unity, which gives the player's data folder, this is the application's base
        /// directory.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }

        /// <summary>Where saves go; runs and tests may point it at a folder of their own.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity's fixed path per company and product, the folder comes from
                // GAME_DATA_PATH or a game-data folder under the temp path.
                if (dataFolder == null) dataFolder = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set { dataFolder = value; }
        }

        public static void LoadLevel(string name) { Engine.RequestLevel(name); }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            loadedLevelName = "";
        }
    }
}
