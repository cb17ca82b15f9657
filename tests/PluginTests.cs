/*
 * Tests the stone-whisper plugin by starting it through Host.Start with no leftover BepInEx
 * folder, then stepping simulated time in 0.1 s frames. Each test changes Plugin's config entries,
 * places rocks and presses keys or moves the mouse. It then checks what shows up: TMP_Text objects
 * named with the "OdinsStoneWhispers_" prefix, playing AudioSources, and lines written to the
 * captured console. Dispose destroys every object and resets the static HUD, screen and GUI-scale
 * values, because those statics would otherwise carry into the next test.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace OdinsStoneWhispers.Tests
{
    // Each test loads the plugin into the example's game, as the loader does, and runs frames.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Captures console output so tests can search the plugin's log lines.
        /// </summary>
        private readonly StringWriter _log = new StringWriter();
        private readonly GameObject _plugin;
        private readonly Player _player;

        public PluginTests()
        {
            // Removing the whole folder means no config file saved by an earlier test is read back
            // in.
            if (Directory.Exists("BepInEx"))
            {
                Directory.Delete("BepInEx", true);
            }
            // Output must be redirected before Host.Start so the load message is captured.
            Console.SetOut(_log);
            _plugin = Host.Start();
            _player = Player.m_localPlayer;
        }

        public void Dispose()
        {
            // Every object is destroyed, including the plugin's own, so no frame updates leak into
            // the next test.
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                Object.Destroy(t.gameObject);
            }
            Hud.m_userHidden = false;
            Screen.width = 1920;
            Screen.height = 1080;
            GuiScaler.m_largeGuiScale = 1f;
        }

        private static void Run(float seconds)
        {
            // Steps while more than 0.01 s remains, so float residue never adds a frame: Run(1f)
            // steps ten times, Run(0.1f) once and Run(1.1f) eleven times.
            for (; seconds > 0.01f; seconds -= 0.1f)
            {
                Time.Step(0.1f);
            }
        }

        /// <summary>
        /// Returns null when no such text exists, which tests use to assert that a line is absent.
        /// </summary>
        private static TMP_Text Line(string name) => Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.name == "OdinsStoneWhispers_" + name);

        private static GameObject Rock(float x, float z, string kind = "drop", string name = "HardRock") => Host.Rock(kind, name, new Vector3(x, 0f, z));

        /// <summary>
        /// A dot product above 0.999 means the view is within about 2.6 degrees of the rock.
        /// </summary>
        private bool LooksAt(GameObject rock) => Vector3.Dot(_player.GetLookDir(), (rock.transform.position - _player.GetEyePoint()).normalized) > 0.999f;

        [Fact]
        public void LoadsAndOnUnloadLeavesNoLineOrSound()
        {
            Assert.Contains("Odin's Stone Whispers 0.1.3 loaded. The stones are listening.", _log.ToString());
            Plugin.WindGust.Value = true;
            Rock(0f, 30f);
            // Alpha9 starts seeking without any setup, so the two texts below are the whisper line
            // and the gaze line.
            Input.Press(KeyCode.Alpha9);
            Run(1f);
            Assert.Equal(2, Object.FindObjectsOfType<TMP_Text>().Length);

            // Removing only the Plugin component must also tear down every text, sound and the
            // RockSense component.
            Object.Destroy(_plugin.GetComponent<Plugin>());
            Assert.Empty(Object.FindObjectsOfType<TMP_Text>());
            Assert.Empty(Object.FindObjectsOfType<AudioSource>());
            Assert.Null(_plugin.GetComponent<RockSense>());
        }

        [Fact]
        public void WhispersNearARockButNotFarAway()
        {
            // A rock 200 m away never triggers a whisper, while the one at 30 m below does.
            Rock(0f, 200f);
            Run(2f);
            Assert.Null(Line("Line"));

            Rock(0f, 30f);
            Run(1.1f);
            TMP_Text line = Line("Line");
            Assert.False(string.IsNullOrEmpty(line.text));
            float height = ((RectTransform)line.transform).anchorMin.y;
            Run(1f);
            // The line's anchor climbs between checks, so the whisper drifts upward.
            Assert.True(((RectTransform)line.transform).anchorMin.y > height);
        }

        [Fact]
        public void LogsTheNearestRockWithEachWhisper()
        {
            Plugin.LogDetections.Value = true;
            Rock(0f, 30f, "pick", "StoneRock");
            Run(0.1f);
            Assert.Contains("Nearest Mysterious Rock: Pickable_StoneRock, 30.0 m away.", _log.ToString());
        }

        [Fact]
        public void MasterSwitchStopsEverythingUntilTurnedBackOn()
        {
            Plugin.PreviewKey.Value = new KeyboardShortcut(KeyCode.F8);
            Input.Press(KeyCode.Alpha9);
            Run(0.1f);
            Assert.NotNull(Line("Gaze"));

            Plugin.Enabled.Value = false;
            Rock(0f, 30f);
            Input.Press(KeyCode.F8);
            Run(2f);
            Assert.Empty(Object.FindObjectsOfType<TMP_Text>());

            Plugin.Enabled.Value = true;
            Run(1f);
            Assert.NotNull(Line("Line"));
            Assert.NotNull(Line("Gaze"));
        }

        /// <summary>
        /// Rows cover each rock kind, the placed-rock switch and the extra-name list; " Boulder ,
        /// ," shows that entries are trimmed and blank ones dropped.
        /// </summary>
        [Theory]
        [InlineData("drop", "HardRock", false, "", true)]
        [InlineData("pick", "HardRock", false, "", true)]
        [InlineData("drop", "Boulder", false, "", false)]
        [InlineData("object", "HardRock", false, "", false)]
        [InlineData("object", "Boulder", false, " Boulder , ,", true)]
        [InlineData("placed", "HardRock", false, "", false)]
        [InlineData("placed", "HardRock", true, "", true)]
        public void CountsRocksByKindAndSettings(string kind, string name, bool countPlaced, string extras, bool counts)
        {
            Plugin.CountPlacedRocks.Value = countPlaced;
            Plugin.ExtraPrefabs.Value = extras;
            Rock(0f, 30f, kind, name);
            Run(0.1f);
            Assert.Equal(counts, Line("Line") != null);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FrequencyCheckWaitsItsMinutesAndOffWhispersOnceTheLineHasGone(bool check)
        {
            Plugin.FrequencyCheck.Value = check;
            Plugin.FrequencyMinutes.Value = 1f;
            Rock(0f, 30f);
            Run(0.1f);
            // At 6.6 s the first line has gone; with the check on nothing replaces it, and with it
            // off a new whisper is already showing.
            Run(6.5f);
            Assert.Equal(!check, Line("Line") != null);
            // By 60.6 s the one-minute wait has passed, so a line shows either way.
            Run(54f);
            Assert.NotNull(Line("Line"));
        }

        [Fact]
        public void CustomLinesReplaceTheBuiltInOnesAndNeverRepeat()
        {
            // Splitting on bars, trimming and dropping blanks leaves "a" and "b". Twenty picks
            // must use both and never repeat the previous pick.
            Plugin.CustomLines.Value = " a | |b ";
            string[] picks = Enumerable.Range(0, 20).Select(_ => OdinLines.Next()).ToArray();
            Assert.Equal(new[] { "a", "b" }, picks.Distinct().OrderBy(s => s));
            Assert.All(picks.Zip(picks.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));

            Plugin.CustomLines.Value = "only";
            Assert.Equal("only", OdinLines.Next());
            // A value holding only blanks falls back to the built-in lines, which yield more than
            // two distinct picks.
            Plugin.CustomLines.Value = " | ";
            Assert.True(Enumerable.Range(0, 20).Select(_ => OdinLines.Next()).Distinct().Count() > 2);
        }

        [Fact]
        public void WhisperRisesFadesInAndOutAndHidesWithTheHudOnAScaledLayer()
        {
            Plugin.TextSize.Value = 30f;
            Screen.width = 3440;
            Screen.height = 1440;
            // 3440/1920 is about 1.79 and 1440/1080 is about 1.33; the smaller times 1.2 gives
            // 1.6.
            GuiScaler.m_largeGuiScale = 1.2f;
            Rock(0f, 30f);
            Run(0.1f);
            TMP_Text line = Line("Line");
            RectTransform rect = (RectTransform)line.transform;
            Assert.Equal(30f, line.fontSize);
            // Just after the whisper appears it is nearly transparent and still low on the screen.
            Assert.True(line.color.a < 0.05f && rect.anchorMin.y < 0.6f);
            // At 3 s the fade-in is complete and the line sits at 0.76 of the screen height.
            Run(2.9f);
            Assert.Equal(1f, line.color.a, 3);
            Assert.Equal(0.76f, rect.anchorMin.y, 2);
            // The smaller of the screen's ratios to 1920x1080, times the GUI scale.
            Assert.Equal(1.6f, Object.FindObjectsOfType<CanvasScaler>().Single().scaleFactor, 3);

            Hud.m_userHidden = true;
            Run(0.5f);
            // Hiding the HUD drops the alpha to zero rather than removing the line.
            Assert.Equal(0f, line.color.a);
            Hud.m_userHidden = false;
            Run(1f);
            // At 4.5 s the line is fading out and has risen to 0.85. It is gone by 6.1 s.
            Assert.InRange(line.color.a, 0.5f, 0.99f);
            Assert.Equal(0.85f, rect.anchorMin.y, 2);
            Run(1.6f);
            Assert.Null(Line("Line"));
        }

        [Fact]
        public void PreviewKeyWhispersWithoutARockAndStartsNoWait()
        {
            // The preview whisper must not start the frequency wait, so the real rock placed
            // afterwards is still detected and logged.
            Plugin.PreviewKey.Value = new KeyboardShortcut(KeyCode.F8);
            Plugin.LogDetections.Value = true;
            Input.Press(KeyCode.F8);
            Run(0.1f);
            Assert.NotNull(Line("Line"));

            Rock(0f, 30f);
            Run(1.1f);
            // A dropped rock is logged under its bare name, unlike the "Pickable_" prefix in the
            // pick case.
            Assert.Contains("Nearest Mysterious Rock: HardRock", _log.ToString());
        }

        [Fact]
        public void SeekingTurnsTheViewToARockBeyondRangeAndShowsItsDistance()
        {
            // The rock lies beyond whisper range, yet seeking still finds it and turns the view.
            GameObject rock = Rock(200f, 0f);
            Input.Press(KeyCode.Alpha9);
            Run(1f);
            Assert.True(LooksAt(rock));
            Assert.Equal("Odin's gaze: a Mysterious Rock 200 m away", Line("Gaze").text);
            // Moving the player 50 m away changes the shown distance to 250 m after one frame, so
            // the gaze text is refreshed while seeking.
            _player.transform.position = new Vector3(-50f, 0f, 0f);
            Run(0.1f);
            Assert.Equal("Odin's gaze: a Mysterious Rock 250 m away", Line("Gaze").text);

            // A second press of the same key stops seeking and removes the gaze line.
            Input.Press(KeyCode.Alpha9);
            Run(0.1f);
            Assert.Null(Line("Gaze"));
        }

        [Fact]
        public void MouseCancelsATurnAndTheRepeatTurnsAgain()
        {
            Plugin.LocateRepeatSeconds.Value = 2f;
            GameObject rock = Rock(200f, 0f);
            Input.Press(KeyCode.Alpha9);
            Run(0.2f);
            // Moving the mouse mid-turn cancels the turn but leaves seeking and its gaze line
            // active.
            Input.MoveMouse(0f, 10f);
            Run(1f);
            Assert.False(LooksAt(rock));
            Assert.NotNull(Line("Gaze"));
            // After the 2 s repeat, the view is turned toward the rock again.
            Run(2f);
            Assert.True(LooksAt(rock));
        }

        [Fact]
        public void SeekingWithNoRockShowsOneSilentLineUntilTheRepeat()
        {
            Input.Press(KeyCode.Alpha9);
            Run(0.1f);
            string silent = Line("Gaze").text;
            Assert.DoesNotContain(" m away", silent);
            // With no rock found, the gaze text stays unchanged for 5 s.
            Run(5f);
            Assert.Equal(silent, Line("Gaze").text);
        }

        [Theory]
        [InlineData(true, 3f, true)]
        [InlineData(false, 3f, false)]
        [InlineData(true, 0f, false)]
        public void WindGustPlaysBrieflyWithAWhisperWhenOn(bool gust, float volume, bool heard)
        {
            // Rows check that a gust plays only when enabled with a volume above zero.
            Plugin.WindGust.Value = gust;
            Plugin.WindVolume.Value = volume;
            Rock(0f, 30f);
            Run(0.1f);
            AudioSource[] playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).ToArray();
            Assert.Equal(heard, playing.Length == 1);
            if (heard)
            {
                Assert.Equal("Wind", playing[0].clip.name);
                // The gust's volume is the setting times the game's maximum wind volume, here 3
                // times it.
                Assert.Equal(3f * AudioMan.instance.m_windMaxVol, playing[0].volume, 3);
                Assert.Equal("Ambient", playing[0].outputAudioMixerGroup.name);
                // The gust is brief and has stopped within 2.1 s.
                Run(2.1f);
                Assert.False(playing[0].isPlaying);
            }
        }
    }
}
