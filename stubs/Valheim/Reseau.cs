// Doublure du jeu Valheim : vues réseau et leurs valeurs partagées, la scène des prefabs
// du jeu, et ZSFX, l'effet sonore qui joue un de ses clips quand il démarre.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<int, int> entiers = new Dictionary<int, int>();
    internal bool proprietaire;

    public void Set(int hash, int valeur) => entiers[hash] = valeur;
    public int GetInt(int hash, int defaut = 0) => entiers.TryGetValue(hash, out int v) ? v : defaut;
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    private ZDO m_zdo;

    private void Awake()
    {
        if (!m_forceDisableInit) m_zdo = new ZDO();
    }

    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Ownership here is a flag set when the player is spawned, while Valheim compares the object's
    /// owner id with the session's id.
    /// </summary>
    public bool IsOwner() => m_zdo != null && m_zdo.proprietaire;
    public ZDO GetZDO() => m_zdo;
}

public class ZNetScene
{
    public static ZNetScene instance;
    private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    // Les prefabs vivent sous un conteneur inactif : aucun ne tourne.
    internal readonly GameObject conteneur = new GameObject("Prefabs");

    public ZNetScene() => conteneur.SetActive(false);

    public GameObject GetPrefab(string nom) => prefabs.TryGetValue(nom, out GameObject p) && p != null ? p : null;

    internal void Ajouter(GameObject prefab)
    {
        prefab.transform.SetParent(conteneur.transform, false);
        prefabs[prefab.name] = prefab;
    }
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_maxVol = 1f;
    public string m_closedCaptionToken = "";
    public string m_secondaryCaptionToken = "";
    private float volume = 1f;
    private float hauteur = 1f;

    public void SetVolumeModifier(float v) => volume = v;
    public void SetPitchModifier(float p) => hauteur = p;

    private void Start()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null || m_audioClips.Length == 0) return;
        source.clip = m_audioClips[Random.Range(0, m_audioClips.Length)];
        source.volume = m_maxVol * volume;
        source.pitch = hauteur;
        source.Play();
    }
}
