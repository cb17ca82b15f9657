/*
 * Sets up the mod when BepInEx loads it: Awake binds every user setting into a static ConfigEntry
 * field and then adds the RockSense component to the plugin's own GameObject. The rest of the mod
 * reads these shared fields directly, for example OdinLines takes CustomLines and FloatingWhisper
 * takes TextSize, DurationSeconds and FadeInSeconds each time it needs them, so config edits take
 * effect without a restart. All the statics stay null until Awake has run.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OdinsStoneWhispers
{
    /// <summary>
    /// BepInEx identifies the plugin by Guid, and by default names its config file after it.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "talvira.valheim.odinsstonewhispers";
        public const string Name = "Odin's Stone Whispers";
        public const string Version = "0.1.3";

        /// <summary>
        /// Shared logger for the whole mod, including the text layer's messages; assigned first in
        /// Awake so it is set before anything else there runs.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;

        internal static ConfigEntry<float> RangeMeters;
        internal static ConfigEntry<string> RockItems;
        internal static ConfigEntry<bool> CountPlacedRocks;
        internal static ConfigEntry<string> ExtraPrefabs;

        internal static ConfigEntry<bool> FrequencyCheck;
        internal static ConfigEntry<float> FrequencyMinutes;

        /// <summary>
        /// FloatingWhisper reads these every frame and also limits them itself: duration is kept at
        /// 4 s or more, and fade-in is capped at half the duration, so a 4 s duration with a 3 s
        /// fade-in fades in over 2 s.
        /// </summary>
        internal static ConfigEntry<float> DurationSeconds;
        internal static ConfigEntry<float> FadeInSeconds;
        internal static ConfigEntry<float> TextSize;
        /// <summary>
        /// Empty by default, which makes OdinLines fall back to its built-in lines; entries that
        /// are blank after trimming are dropped.
        /// </summary>
        internal static ConfigEntry<string> CustomLines;

        internal static ConfigEntry<bool> WindGust;
        internal static ConfigEntry<float> WindVolume;

        internal static ConfigEntry<KeyboardShortcut> LocateKey;
        internal static ConfigEntry<float> LocateRepeatSeconds;

        internal static ConfigEntry<KeyboardShortcut> PreviewKey;

        internal static ConfigEntry<bool> LogDetections;

        /// <summary>
        /// Kept so OnDestroy can remove the component this plugin added.
        /// </summary>
        private RockSense _sense;

        /// <summary>
        /// The config entries are bound before RockSense is added, so they already exist by the
        /// time that component starts running.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Master switch.");

            LocateKey = Config.Bind("Keys", "LocateKey", new KeyboardShortcut(KeyCode.Alpha9),
                "Switches rock seeking on or off. While on, your view turns so the crosshair points at the nearest Mysterious Rock anywhere in the loaded area around you (not limited to RangeMeters), right away and again every LocateRepeatSeconds. Moving the mouse cancels the current turn.");
            // With an AcceptableValueRange, BepInEx clamps a value that falls outside the range,
            // so an entry of 1 is read as 2.
            LocateRepeatSeconds = Config.Bind("Keys", "LocateRepeatSeconds", 10f,
                new ConfigDescription("While rock seeking is on, how often your view turns toward the nearest rock again.",
                    new AcceptableValueRange<float>(2f, 60f)));
            // KeyboardShortcut.Empty means nothing is bound until the user sets a key.
            PreviewKey = Config.Bind("Keys", "PreviewKey", KeyboardShortcut.Empty,
                "Optional test key: shows a whisper (and the gust, if WindGust is on) right away, rock or no rock. Handy for trying settings. Unbound by default.");

            RangeMeters = Config.Bind("Detection", "RangeMeters", 120f,
                new ConfigDescription("How close a Mysterious Rock has to be before Odin says something. The game only knows about objects in the area loaded around you, so very large values stop helping somewhere past ~150 m.",
                    new AcceptableValueRange<float>(10f, 300f)));
            RockItems = Config.Bind("Detection", "RockItems", "StoneRock, HardRock",
                "Comma-separated item names to look for. StoneRock is the \"Rock\" (\"It's a stone.\"), HardRock is the Mysterious Rock. Anything that gives one of these when picked up counts, and so does the item lying loose on the ground.");
            CountPlacedRocks = Config.Bind("Detection", "CountPlacedRocks", false,
                "Also count Mysterious Rocks that have been placed as pets (for example in your own base). Off by default, so only wild rocks waiting to be picked up count.");
            ExtraPrefabs = Config.Bind("Detection", "ExtraPrefabs", "",
                "Comma-separated prefab names to treat as Mysterious Rocks as well, in case a game update or another mod adds new ones.");

            FrequencyCheck = Config.Bind("Whisper", "FrequencyCheck", true,
                "When on (default), after Odin whispers about a rock he waits FrequencyMinutes before whispering again. When off, he whispers again as soon as the last line has gone, for as long as a rock is within RangeMeters. The PreviewKey never starts the wait.");
            // Used only while FrequencyCheck is on.
            FrequencyMinutes = Config.Bind("Whisper", "FrequencyMinutes", 5f,
                new ConfigDescription("With FrequencyCheck on: real-time minutes to wait after a whisper before the next, however many rocks are near. 1 to 30.",
                    new AcceptableValueRange<float>(1f, 30f)));

            DurationSeconds = Config.Bind("Whisper", "DurationSeconds", 6f,
                new ConfigDescription("How long the line is on screen in total, from first fading in to fully gone at the top.",
                    new AcceptableValueRange<float>(4f, 15f)));
            FadeInSeconds = Config.Bind("Whisper", "FadeInSeconds", 2f,
                new ConfigDescription("How long the line takes to fade in.",
                    new AcceptableValueRange<float>(0f, 5f)));
            // The canvas scale is min(width/1920, height/1080) times the game's GUI scale, so at
            // 2560x1440 with GUI scale 1 a size of 22 draws at about 29 pixels.
            TextSize = Config.Bind("Whisper", "TextSize", 22f,
                new ConfigDescription("Font size of the line, 14 to 72, at 1920x1080. It scales with your screen height and the game's GUI scale setting, like the game's own HUD.",
                    new AcceptableValueRange<float>(14f, 72f)));
            CustomLines = Config.Bind("Whisper", "CustomLines", "",
                "Your own lines for Odin, separated by | . When set, these are used instead of the built-in ones.");

            WindGust = Config.Bind("Sound", "WindGust", false,
                "Play a short gust of the game's own wind sound with the whisper. Off by default.");
            // 0 silences the gust without turning WindGust off.
            WindVolume = Config.Bind("Sound", "WindVolume", 3f,
                new ConfigDescription("Gust loudness. 1 = the game's own wind on its windiest day, 3 = three times that. Also follows your in-game volume sliders.",
                    new AcceptableValueRange<float>(0f, 6f)));

            LogDetections = Config.Bind("Debug", "LogDetections", false,
                "Write the nearest Mysterious Rock and its distance to the BepInEx log on every whisper.");

            // Added to the plugin's own GameObject, so it lives and is destroyed alongside the
            // plugin.
            _sense = gameObject.AddComponent<RockSense>();
            Logger.LogInfo(Name + " " + Version + " loaded. The stones are listening.");
        }

        private void OnDestroy()
        {
            // The null check skips the Destroy call when Awake never reached the point where the
            // component was added.
            if (_sense != null)
            {
                Destroy(_sense);
            }
        }
    }
}
