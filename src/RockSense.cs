using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OdinsStoneWhispers
{
    // Finds the Mysterious Rocks around the local player, has Odin whisper near one, and drives the keys, the gaze line and the gust.
    internal class RockSense : MonoBehaviour
    {
        private const float ScanSeconds = 1f;   // how often the loaded area is searched
        private const float TurnSeconds = 0.6f; // how long one seeking turn of the view takes
        private const float GustSeconds = 2f;   // how long the wind gust plays

        private FloatingWhisper _whisper;
        private GazeIndicator _gaze;
        private AudioSource _gust;

        private GameObject _nearest;  // the nearest rock in the loaded area; null when there is none
        private float _nextScan;      // seconds until the next scan
        private float _quietUntil;    // with FrequencyCheck on, Odin waits until this real time
        private bool _seeking;
        private float _nextSeek;      // seconds until the next seeking turn
        private float _turn = -1f;    // seconds into the current turn; -1 means no turn
        private Vector3 _turnFrom;
        private string _silentLine;
        private float _gustLeft;

        private void Awake()
        {
            _whisper = gameObject.AddComponent<FloatingWhisper>();
            _gaze = gameObject.AddComponent<GazeIndicator>();
        }

        private void Update()
        {
            // A gust that is playing ends on time, whatever the settings say now.
            if (_gustLeft > 0f && (_gustLeft -= Time.deltaTime) <= 0f)
            {
                _gust.Stop();
            }
            Player player = Player.m_localPlayer;
            if (!Plugin.Enabled.Value || player == null)
            {
                // Seeking stays switched on and comes back with the master switch.
                _turn = -1f;
                _gaze.Hide();
                return;
            }
            if (Plugin.LocateKey.Value.IsDown())
            {
                _seeking = !_seeking;
                _nextSeek = 0f;
                if (!_seeking)
                {
                    _turn = -1f;
                    _gaze.Hide();
                }
            }
            bool seekNow = _seeking && (_nextSeek -= Time.deltaTime) <= 0f;
            if (seekNow || (_nextScan -= Time.deltaTime) <= 0f)
            {
                Scan(player.transform.position);
            }
            float distance = _nearest != null ? Vector3.Distance(player.transform.position, _nearest.transform.position) : float.MaxValue;
            if (Plugin.PreviewKey.Value.IsDown())
            {
                Whisper(distance, false);
            }
            bool waiting = Plugin.FrequencyCheck.Value ? Time.realtimeSinceStartup < _quietUntil : _whisper.Playing;
            if (distance <= Plugin.RangeMeters.Value && !waiting)
            {
                Whisper(distance, true);
            }
            if (_seeking)
            {
                if (seekNow)
                {
                    _nextSeek = Plugin.LocateRepeatSeconds.Value;
                    _silentLine = OdinLines.Silent();
                    _turnFrom = player.GetLookDir();
                    _turn = 0f;
                }
                Seek(player, distance);
            }
        }

        // Searches the loaded area for the nearest rock, by the Detection settings as they are now.
        private void Scan(Vector3 from)
        {
            _nextScan = ScanSeconds;
            HashSet<string> items = Names(Plugin.RockItems.Value);
            HashSet<string> extras = Names(Plugin.ExtraPrefabs.Value);
            IEnumerable<GameObject> rocks = FindObjectsOfType<ItemDrop>().Select(d => d.gameObject).Where(g => items.Contains(PrefabName(g)))
                .Concat(FindObjectsOfType<Pickable>().Where(p => p.m_itemPrefab != null && items.Contains(PrefabName(p.m_itemPrefab))).Select(p => p.gameObject));
            // Every loaded object is looked at only when there are extra prefab names to look for.
            if (extras.Count > 0)
            {
                rocks = rocks.Concat(FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => extras.Contains(PrefabName(g))));
            }
            _nearest = rocks.Where(g => Plugin.CountPlacedRocks.Value || g.GetComponent<Piece>() == null)
                .OrderBy(g => Vector3.Distance(from, g.transform.position)).FirstOrDefault();
        }

        // A comma-separated list, trimmed, blanks dropped.
        private static HashSet<string> Names(string list)
        {
            return new HashSet<string>(list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        // The prefab's name: the object's name without "(Clone)".
        private static string PrefabName(GameObject go)
        {
            return go.name.Replace("(Clone)", "").Trim();
        }

        // Odin's next line, with the gust. Only a whisper about a rock starts the FrequencyMinutes wait.
        private void Whisper(float distance, bool aboutRock)
        {
            _whisper.Show(OdinLines.Next());
            if (aboutRock)
            {
                _quietUntil = Time.realtimeSinceStartup + Plugin.FrequencyMinutes.Value * 60f;
            }
            if (Plugin.LogDetections.Value && _nearest != null)
            {
                Plugin.Log.LogInfo($"Nearest Mysterious Rock: {PrefabName(_nearest)}, {distance:0.0} m away.");
            }
            PlayGust();
        }

        // Turns the view a step toward the nearest rock, from the player's eye, and keeps the gaze line current.
        private void Seek(Player player, float distance)
        {
            // Moving the mouse cancels this turn only; seeking stays on.
            if (Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f)
            {
                _turn = -1f;
            }
            if (_turn >= 0f && _nearest != null)
            {
                _turn = Mathf.Min(_turn + Time.deltaTime, TurnSeconds);
                player.SetLookDir(Vector3.Slerp(_turnFrom, _nearest.transform.position - player.GetEyePoint(), _turn / TurnSeconds));
                if (_turn >= TurnSeconds)
                {
                    _turn = -1f;
                }
            }
            _gaze.Show(_nearest != null ? $"Odin's gaze: a Mysterious Rock {distance:0} m away" : _silentLine);
        }

        // A short gust of the game's own wind, out through the game's mixer group so its volume sliders apply.
        private void PlayGust()
        {
            AudioMan audio = AudioMan.instance;
            if (!Plugin.WindGust.Value || Plugin.WindVolume.Value <= 0f || audio == null || audio.m_windAudio == null)
            {
                return;
            }
            if (_gust == null)
            {
                _gust = gameObject.AddComponent<AudioSource>();
            }
            _gust.clip = audio.m_windAudio;
            _gust.outputAudioMixerGroup = audio.m_ambientMixer;
            _gust.volume = Plugin.WindVolume.Value * audio.m_windMaxVol;
            _gust.Play();
            _gustLeft = GustSeconds;
        }

        // What this added goes with it, so no line stays on screen and no gust plays on.
        private void OnDestroy()
        {
            Destroy(_whisper);
            Destroy(_gaze);
            Destroy(_gust);
        }
    }
}
