// The start: does the host's part. It builds the game's HUD and a local player, loads the plugin as
// the loader does, runs frames on the commands read from standard input, and prints the log, each
// line on screen as it appears, changes or goes, and each sound as it starts and stops.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OdinsStoneWhispers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
const float Frame = 1f / 60f;
GameObject plugin = Host.Start();
Player player = Player.m_localPlayer;
Dictionary<TMP_Text, string> lines = new Dictionary<TMP_Text, string>();
HashSet<AudioSource> sounds = new HashSet<AudioSource>();
string command;
while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
{
    string[] a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (a.FirstOrDefault())
    {
        case "rock":
            Host.Rock(a[1], a[2], At(a, 3));
            break;
        case "move":
            player.transform.position = At(a, 1);
            break;
        case "wait":
            for (float t = float.Parse(a[1]); t > Frame / 2; t -= Frame)
            {
                Step();
            }
            break;
        case "key":
            Input.Press(Enum.Parse<KeyCode>(a[1]));
            Step();
            break;
        case "mouse":
            Input.MoveMouse(float.Parse(a[1]), float.Parse(a[2]));
            Step();
            break;
        case "hud":
            Hud.m_userHidden = !Hud.m_userHidden;
            break;
        case "screen":
            Screen.width = int.Parse(a[1]);
            Screen.height = int.Parse(a[2]);
            GuiScaler.m_largeGuiScale = float.Parse(a[3]);
            break;
        case "show":
            foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>())
            {
                Console.WriteLine($"  \"{text.text}\" at height {((RectTransform)text.transform).anchorMin.y:0.000}, alpha {text.color.a:0.00}, size {text.fontSize}");
            }
            foreach (CanvasScaler scaler in Object.FindObjectsOfType<CanvasScaler>())
            {
                Console.WriteLine($"  text layer scale {scaler.scaleFactor:0.###}");
            }
            Console.WriteLine($"  looking {player.GetLookDir()}");
            break;
        case null:
            break;
        default:
            Console.WriteLine("unknown command: " + command);
            break;
    }
}
Object.Destroy(plugin);
Report();

void Step()
{
    Time.Step(Frame);
    Report();
}

// Prints what changed on screen and in the speakers since the last frame.
void Report()
{
    Dictionary<TMP_Text, string> now = Object.FindObjectsOfType<TMP_Text>().ToDictionary(t => t, t => t.text);
    foreach (TMP_Text text in lines.Keys.Where(t => !now.ContainsKey(t)))
    {
        Console.WriteLine($"[{Time.time:0.00} s] line goes: \"{lines[text]}\"");
    }
    foreach (KeyValuePair<TMP_Text, string> text in now.Where(t => !lines.TryGetValue(t.Key, out string was) || was != t.Value))
    {
        Console.WriteLine($"[{Time.time:0.00} s] line {(lines.ContainsKey(text.Key) ? "changes to" : "appears")}: \"{text.Value}\"");
    }
    lines = now;
    HashSet<AudioSource> playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).ToHashSet();
    foreach (AudioSource sound in playing.Where(s => !sounds.Contains(s)))
    {
        Console.WriteLine($"[{Time.time:0.00} s] sound starts: clip {sound.clip.name}, volume {sound.volume:0.###}, mixer group {sound.outputAudioMixerGroup?.name}");
    }
    foreach (AudioSource sound in sounds.Where(s => !playing.Contains(s)))
    {
        Console.WriteLine($"[{Time.time:0.00} s] sound stops: clip {sound.clip.name}");
    }
    sounds = playing;
}

static Vector3 At(string[] a, int i) => new Vector3(float.Parse(a[i]), float.Parse(a[i + 1]), float.Parse(a[i + 2]));

// The game as the host builds it: the HUD with the message HUD's centre text and its font, the
// audio with its wind, and a local player at the origin; then the plugin, loaded as the loader does.
public static class Host
{
    public static GameObject Start()
    {
        new GameObject("Hud").AddComponent<Hud>();
        TMP_Text center = new GameObject("CenterText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        center.font = new TMP_FontAsset { name = "Norse" };
        center.gameObject.SetActive(false); // the game's own message line, empty here
        new GameObject("MessageHud").AddComponent<MessageHud>().m_messageCenterText = center;
        AudioMan audio = new GameObject("AudioMan").AddComponent<AudioMan>();
        audio.m_windAudio = new AudioClip { name = "Wind" }; // a blank placeholder clip
        audio.m_windMaxVol = 0.25f;
        audio.m_ambientMixer = new UnityEngine.Audio.AudioMixerGroup { name = "Ambient" };
        new GameObject("Player").AddComponent<Player>();
        GameObject loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<Plugin>();
        return loader;
    }

    // A world object whose prefab is name: kind is drop (an item lying loose), pick (a Pickable
    // giving the item name), placed (a placed piece) or object (a plain object).
    public static GameObject Rock(string kind, string name, Vector3 position)
    {
        GameObject rock = new GameObject((kind == "pick" ? "Pickable_" : "") + name + "(Clone)");
        rock.transform.position = position;
        if (kind == "drop" || kind == "placed")
        {
            rock.AddComponent<ItemDrop>();
        }
        if (kind == "placed")
        {
            rock.AddComponent<Piece>();
        }
        if (kind == "pick")
        {
            GameObject item = new GameObject(name);
            item.SetActive(false); // a prefab, not a loaded object
            rock.AddComponent<Pickable>().m_itemPrefab = item;
        }
        return rock;
    }
}
