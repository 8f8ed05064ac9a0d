// Doublure du jeu Valheim : un monde neuf, plat (sol à la hauteur 0), avec les prefabs du jeu
// en maquettes vides (la bannière, la ceinture, les matériaux des recettes, les sons joués par
// le mod, la table du marteau), et l'apparition des joueurs.
using UnityEngine;

public static class Monde
{
    // La surface de l'eau, posée par l'hôte ; très bas tant qu'il n'y en a pas.
    public static float NiveauDeLEau = -1000f;

    private static readonly string[] Materiaux =
    {
        "Wood", "DeerHide", "LeatherScraps", "Resin", "Iron", "FineWood", "LinenThread", "Tar",
        "FlametalNew", "Eitr", "CelestialFeather", "BlackMarble", "Feathers",
    };

    private static readonly string[] Sons =
    {
        "sfx_land", "sfx_charred_archer_bow_release", "sfx_catapult_shoot", "sfx_battleaxe_swing_wosh",
        "sfx_cart_hit", "sfx_vulture_wing_flap", "sfx_equip",
    };

    public static void Creer()
    {
        Moteur.Reinitialiser();
        Sortie.Lignes.Clear();
        ZInput.Relacher();
        Player.Oublier();
        Player.m_localPlayer = null;
        ZNetView.m_forceDisableInit = false;
        NiveauDeLEau = -1000f;

        GameObject sol = new GameObject("sol") { layer = LayerMask.NameToLayer("terrain") };
        BoxCollider dessous = sol.AddComponent<BoxCollider>();
        dessous.center = new Vector3(0f, -5f, 0f);
        dessous.size = new Vector3(20000f, 10f, 20000f);

        ObjectDB.instance = new ObjectDB();
        Localization.instance = new Localization();
        MessageHud.instance = new MessageHud();
        AudioMan.instance = new AudioMan();
        RandEventSystem.instance = new RandEventSystem();
        new GameObject("Caméra").AddComponent<GameCamera>();
        new GameObject("Musique").AddComponent<MusicMan>();

        ZNetScene scene = ZNetScene.instance = new ZNetScene();
        GameObject banniere = new GameObject("piece_banner01") { layer = LayerMask.NameToLayer("piece") };
        banniere.AddComponent<Piece>();
        banniere.AddComponent<WearNTear>();
        banniere.AddComponent<LODGroup>();
        GameObject poutre = new GameObject("woodbeam") { layer = banniere.layer };
        poutre.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "woodbeam" };
        poutre.AddComponent<MeshRenderer>().sharedMaterial = new Material(null) { name = "woodbeam" };
        poutre.transform.SetParent(banniere.transform, false);
        scene.Ajouter(banniere);

        GameObject ceinture = new GameObject("BeltStrength");
        ItemDrop.ItemData.SharedData partage = ceinture.AddComponent<ItemDrop>().m_itemData.m_shared;
        partage.m_name = "$item_beltstrength";
        partage.m_itemType = ItemDrop.ItemData.ItemType.Utility;
        partage.m_equipStatusEffect = ScriptableObject.CreateInstance<SE_Stats>();
        partage.m_equipStatusEffect.name = "BeltStrength";
        scene.Ajouter(ceinture);

        foreach (string nom in Materiaux)
        {
            GameObject materiau = new GameObject(nom);
            materiau.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + nom.ToLowerInvariant();
            scene.Ajouter(materiau);
        }
        foreach (string nom in Sons) scene.Ajouter(Son(nom, nom));
        scene.Ajouter(Son("vfx_frozenking_death", "Wind_RushingStormLoop"));

        GameObject table = new GameObject("_HammerPieceTable");
        table.AddComponent<PieceTable>();
        scene.Ajouter(table);
    }

    private static GameObject Son(string nom, string clip)
    {
        GameObject son = new GameObject(nom);
        son.AddComponent<AudioSource>().playOnAwake = false;
        ZSFX effet = son.AddComponent<ZSFX>();
        effet.m_audioClips = new[] { new AudioClip { name = clip } };
        effet.m_maxVol = 0.8f;
        return son;
    }

    // Un joueur à cet endroit ; le joueur local possède ses propres valeurs partagées.
    public static Player Apparaitre(Vector3 position, bool local)
    {
        GameObject corps = new GameObject(local ? "Joueur" : "Autre joueur") { layer = LayerMask.NameToLayer("character") };
        corps.transform.position = position;
        corps.AddComponent<Rigidbody>();
        corps.AddComponent<ZNetView>().GetZDO().proprietaire = local;
        Player joueur = corps.AddComponent<Player>();
        if (local) Player.m_localPlayer = joueur;
        return joueur;
    }
}
