// Doublure du jeu Valheim : entrées, caméra, textes traduits, messages, musique, événements,
// mélangeur du son, et les menus et la discussion, fermés.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Input here comes only from test calls to Appuyer and Tenir, never from devices, and the joystick
/// always reads zero. Messages and music changes are written to Sortie instead of being shown or
/// played. Every menu, console and chat reports itself closed. Random events never override music.
/// A missing translation key is left in the text as written.
/// </summary>
public static class ZInput
{
    private static readonly Dictionary<string, int> enfoncees = new Dictionary<string, int>();
    private static readonly HashSet<string> tenues = new HashSet<string>();

    // La touche descend à l'image suivante, pour cette image seulement.
    public static void Appuyer(string touche) => enfoncees[touche] = Time.frameCount + 1;

    public static void Tenir(string touche, bool tenue)
    {
        if (tenue) tenues.Add(touche);
        else tenues.Remove(touche);
    }

    internal static void Relacher()
    {
        enfoncees.Clear();
        tenues.Clear();
    }

    public static bool GetButtonDown(string touche) => enfoncees.TryGetValue(touche, out int image) && image == Time.frameCount;
    public static bool GetButton(string touche) => tenues.Contains(touche) || GetButtonDown(touche);
    public static float GetJoyLeftStickY() => 0f;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void Awake() => instance = this;
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, Dictionary<string, string>> mots = new Dictionary<string, Dictionary<string, string>>();
    private string langue = "English";

    public string GetSelectedLanguage() => langue;
    public void SetLanguage(string nom) => langue = nom;

    public void AddWord(string nomDeLangue, string cle, string texte)
    {
        if (!mots.ContainsKey(nomDeLangue)) mots[nomDeLangue] = new Dictionary<string, string>();
        mots[nomDeLangue][cle] = texte;
    }

    // Chaque $clé devient le texte de la langue choisie, à défaut celui de l'anglais.
    public string Localize(string texte)
    {
        return Regex.Replace(texte, @"\$(\w+)", m =>
            Mot(langue, m.Groups[1].Value) ?? Mot("English", m.Groups[1].Value) ?? m.Value);
    }

    private string Mot(string nomDeLangue, string cle)
        => mots.TryGetValue(nomDeLangue, out var d) && d.TryGetValue(cle, out string t) ? t : null;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;

    public void ShowMessage(MessageType type, string texte)
        => Sortie.Ecrire("Message (" + (type == MessageType.Center ? "centre" : "coin") + ") : " + Localization.instance.Localize(texte));
}

public class MusicMan : MonoBehaviour
{
    public static MusicMan instance;
    public string m_lastLocationMusic;
    public string m_environmentMusic = "ambiance du biome";
    private string m_locationMusic;

    // Ce qui joue, vu à la dernière image.
    public string Entendue { get; private set; }

    private void Awake() => instance = this;

    public string GetSailingMusic() => "sailing";

    public void LocationMusic(string nom)
    {
        m_locationMusic = nom;
        if (nom != null) m_lastLocationMusic = nom;
    }

    private string GetCurrentMusic()
        => (RandEventSystem.instance != null ? RandEventSystem.instance.GetMusicOverride() : null) ?? m_locationMusic ?? m_environmentMusic;

    private void Update()
    {
        string jouee = GetCurrentMusic();
        if (jouee == Entendue) return;
        Entendue = jouee;
        Sortie.Ecrire("Musique : " + jouee);
    }
}

public class RandEventSystem
{
    public static RandEventSystem instance;
    // Aucun événement ne tourne dans ce monde.
    public string GetMusicOverride() => null;
}

public class AudioMan
{
    public static AudioMan instance;
    public AudioMixerGroup m_ambientMixer = new AudioMixerGroup { name = "Ambient" };
}

public static class Console { public static bool IsVisible() => false; }
public static class TextInput { public static bool IsVisible() => false; }
public static class InventoryGui { public static bool IsVisible() => false; }
public static class Menu { public static bool IsVisible() => false; }
public static class Minimap { public static bool IsOpen() => false; }
public static class StoreGui { public static bool IsVisible() => false; }

public class Chat
{
    public static Chat instance;
    public bool HasFocus() => false;
}
