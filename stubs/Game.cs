// Stand-in for the game: its HUD, message HUD, GUI scale, audio, local player and the world objects
// that can be Mysterious Rocks. Plain state that the host sets; nothing is drawn or played.
using System;
using UnityEngine;
using UnityEngine.Audio;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    // The user's own hide-the-HUD toggle.
    public static bool m_userHidden;

    public static bool IsUserHidden() => m_userHidden;

    public bool IsVisible() => gameObject.activeInHierarchy;

    private void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public TMPro.TMP_Text m_messageCenterText;

    private void Awake() => instance = this;
}

public class GuiScaler : MonoBehaviour
{
    public static float m_largeGuiScale = 1f;
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioClip m_windAudio;
    public float m_windMaxVol = 1f; // the wind's volume at full strength
    public AudioMixerGroup m_ambientMixer;

    private void Awake() => instance = this;
}

public class ItemDrop : MonoBehaviour { }

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
}

public class Piece : MonoBehaviour { }

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    private Vector3 m_lookDir = new Vector3(0f, 0f, 1f);

    public Vector3 GetLookDir() => m_lookDir;

    public void SetLookDir(Vector3 dir) => m_lookDir = dir.normalized;

    public Vector3 GetEyePoint() => transform.position + new Vector3(0f, 1.6f, 0f);

    private void Awake() => m_localPlayer = this;

    // The mouse turns the view: Mouse X by that many degrees to the right, Mouse Y up.
    private void Update()
    {
        float dx = Input.GetAxis("Mouse X"), dy = Input.GetAxis("Mouse Y");
        if (dx == 0f && dy == 0f)
        {
            return;
        }
        double yaw = Math.Atan2(m_lookDir.x, m_lookDir.z) + dx * Math.PI / 180;
        double pitch = Math.Clamp(Math.Asin(Math.Clamp(m_lookDir.y, -1f, 1f)) + dy * Math.PI / 180, -1.55, 1.55);
        m_lookDir = new Vector3((float)(Math.Cos(pitch) * Math.Sin(yaw)), (float)Math.Sin(pitch), (float)(Math.Cos(pitch) * Math.Cos(yaw)));
    }
}
