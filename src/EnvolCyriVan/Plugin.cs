/*
 * Adds springboards, a craftable glider and four status effects to the game, then drives flight
 * for the local player each frame. When vanilla prefabs become available, Enregistrer builds every
 * asset once from copied game objects, using recipes and settings that Awake bound beforehand.
 * Update re-reads the clamped settings once a second. Every quarter second it reads other players'
 * ZDO values to show their sails and play their sounds. It then runs the local state machine in
 * Piloter, comparing each frame with the previous one through fields such as planaitAvant,
 * elanAvant and montait. Each player's ZDO holds two integers, the sail kind and a takeoff
 * counter: only the owner writes them, and every client reads them.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace EnvolCyriVan
{
    // =====================================================================
    //  SixViking Envol
    //
    //  Un tremplin lance le joueur très haut et lui donne un élan : vol
    //  sans endurance, aucun dégât de chute, planeur plus rapide. Un
    //  planeur fabriqué à l'établi s'ouvre en l'air avec la touche de saut.
    // =====================================================================

    [BepInPlugin(ModGuid, ModNom, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        // Le tremplin est une copie de la bannière vanilla, dont on ne
        // garde que le bois ; le planeur est une copie de la ceinture de
        // force. Les originaux ne changent pas.
        private const string ModeleDePiece = "piece_banner01";
        private const string ModeleDAccessoire = "BeltStrength";

        // Hauteur sous l'origine du tremplin où se posent les pieds.
        internal const float BasDesPieds = -0.35f;

        // Le bois du modèle, matériau de toutes les formes.
        private static Material bois;

        // Les toiles, les motifs, les cadres et les rayons, un rang par tremplin.
        private static readonly Color[] Toiles =
            { new Color(0.25f, 0.62f, 0.22f), new Color(0.18f, 0.42f, 0.85f), new Color(0.85f, 0.2f, 0.12f) };

        /// <summary>
        /// One colour per springboard rank, indexed by rang in EnregistrerUnTremplin, like Toiles,
        /// Cadres and Rayons; these four arrays must keep three entries to match the rank loop.
        /// </summary>
        private static readonly Color[] Motifs =
            { new Color(0.85f, 0.8f, 0.6f), new Color(0.8f, 0.82f, 0.9f), new Color(0.95f, 0.7f, 0.15f) };

        private static readonly Color[] Cadres =
            { new Color(0.8f, 0.68f, 0.5f), new Color(0.5f, 0.52f, 0.56f), new Color(0.22f, 0.2f, 0.22f) };

        /// <summary>
        /// Outer radius per rank; the ring, legs, cloth, pattern and placement box all scale from
        /// it, so rank 2 at 1.8 gets a 2.52-wide placement box (1.8 × 1.40).
        /// </summary>
        private static readonly float[] Rayons = { 1.2f, 1.5f, 1.8f };

        // Les voiles du vol, par sorte (1 : vol simple, 2 : planeur).
        private static readonly Material[][] toilesDeVoile = new Material[3][]; // [pans du milieu, pans du bord]
        /// <summary>
        /// Index 0 stays null because sail kind 0 means no sail; kinds 1 and 2 are filled on the
        /// first FabriquerUneVoile call for that kind and then shared by every later sail of the
        /// same kind.
        /// </summary>
        private static readonly Mesh[][] formesDeVoile = new Mesh[3][];         // [pans du milieu, du bord, barres]

        public const string ModGuid = "cyrivan.envol";
        public const string ModNom = "CyriVan Envol";
        /// <summary>
        /// The attribute on the class makes Jotunn compare this version between peers down to the
        /// minor part, so changing the minor number splits players who must all have the mod.
        /// </summary>
        public const string ModVersion = "1.0.2";

        /// <summary>
        /// The item's prefab name; NomDuTremplin is only a prefix, and each piece is named by
        /// appending its level name.
        /// </summary>
        public const string NomDuPlaneur = "CyriVanPlaneur";
        public const string NomDuTremplin = "CyriVanTremplin";
        /// <summary>
        /// These hashes are the keys SEMan uses to find the effects, so they must come from the
        /// same strings assigned to the effects' name in EnregistrerLesEffets. They can sit above
        /// the names they hash because constants are resolved at compile time, not in static field
        /// order.
        /// </summary>
        public static readonly int HashElan = NomElan.GetStableHashCode();
        public static readonly int HashPlaner = NomPlaner.GetStableHashCode();
        public static readonly int HashAscension = NomAscension.GetStableHashCode();
        public static readonly int HashAtterrissage = NomAtterrissage.GetStableHashCode();
        private const string NomElan = "CyriVanElan";
        private const string NomPlaner = "CyriVanPlaner";
        private const string NomAscension = "CyriVanAscension";
        private const string NomAtterrissage = "CyriVanAtterrissage";

        // La voile et le dernier décollage, dans le ZDO du joueur : chacun
        // écrit les siens, les autres lisent.
        public const string CleVoile = "cyrivan_envol_voile";
        /// <summary>
        /// The same string is the ZDO key for the takeoff counter and a translation key defined in
        /// Traduire, so renaming it changes both.
        /// </summary>
        public const string CleDecollage = "cyrivan_envol_decollage";
        /// <summary>
        /// Sail kind stored in the player's ZDO: 0 none, 1 makeshift sail, 2 glider, as written by
        /// EcrireVoile and read by MontrerLesVoiles on every client.
        /// </summary>
        private static readonly int HashVoile = CleVoile.GetStableHashCode();
        /// <summary>
        /// Holds the value built by Sons.Ecrire from a running counter and the rank; remote clients
        /// play a bounce only when this value changes.
        /// </summary>
        private static readonly int HashDecollage = CleDecollage.GetStableHashCode();
        /// <summary>
        /// Set in Awake; static helpers such as EcrireUneErreur and HauteurDuTremplin check it for
        /// null and fall back when it is unset.
        /// </summary>
        internal static Plugin Instance;

        /// <summary>
        /// Selects which layer set Rebond.Couches returns for the bounce sound, and names the style
        /// in the takeoff log.
        /// </summary>
        internal static Rebond.Assemblage Assemblage = Rebond.ParDefaut;

        // Membres non publics du MusicMan du jeu, lus par réflexion.
        private static readonly FieldInfo ChampMusiqueDeLieu
            = typeof(MusicMan).GetField("m_locationMusic", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Either reflection result is null if the game no longer has that member. MusiqueDeLieu
        /// and MusiqueJouee then throw, and Update catches the error and switches flight sounds off
        /// for the rest of the session.
        /// </summary>
        private static readonly MethodInfo MethodeMusiqueJouee
            = typeof(MusicMan).GetMethod("GetCurrentMusic", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

        /// <summary>
        /// Bound in Regler. AppliquerLesReglages copies them once a second into Envol.Reglages
        /// after clamping, so edits to synced values take effect without a restart.
        /// </summary>
        private ConfigEntry<float> avant;
        private ConfigEntry<float> chute;
        private ConfigEntry<float> endurance;
        private ConfigEntry<float> dureeElan;
        private ConfigEntry<float> facteurElan;
        private ConfigEntry<float> avantSimple;
        private ConfigEntry<float> chuteSimple;
        private ConfigEntry<float> plafond;
        private ConfigEntry<float> facteurDeDepart;
        private ConfigEntry<bool> vitesseQuiSeGagne;
        private ConfigEntry<float> vitesseMaxPlaneur;
        private ConfigEntry<float> vitesseMaxElan;
        private ConfigEntry<float> vitesseMaxSimple;
        private ConfigEntry<float> chutePique;
        /// <summary>
        /// Indexed by rank 0 to 2, one config section "Tremplin 1" to "Tremplin 3" per index.
        /// </summary>
        private readonly ConfigEntry<float>[] hauteurs = new ConfigEntry<float>[3];
        private readonly ConfigEntry<float>[] vitesses = new ConfigEntry<float>[3];
        private readonly ConfigEntry<string>[] recettes = new ConfigEntry<string>[3];
        private ConfigEntry<string> recettePlaneur;
        private ConfigEntry<bool> sonsActifs;
        private ConfigEntry<bool> musiqueDeVol;
        private ConfigEntry<float> volumeRebond;
        private ConfigEntry<float> volumeVent;
        private ConfigEntry<float> volumeToile;
        /// <summary>
        /// Kept so that AppliquerLesReglages can update its lifetime when the momentum duration
        /// setting changes; it stays null until registration has run.
        /// </summary>
        private SE_Stats elan;
        /// <summary>
        /// Next Time.time at which settings are re-applied; prochainesVoiles does the same for the
        /// quarter-second sail and sound polling.
        /// </summary>
        private float prochainsReglages;
        private float prochainesVoiles;
        /// <summary>
        /// True when the previous frame had the climb effect; a true-to-false change in Piloter
        /// marks the end of a climb.
        /// </summary>
        private bool montait;
        /// <summary>
        /// Time the sail last opened; for 0.3 s after that, a jump press does not close it again.
        /// </summary>
        private float ouvertA;
        /// <summary>
        /// Previous-frame flags. planaitAvant and elanAvant detect the sail or the momentum ending.
        /// fermeeIci records that Fermer closed the sail, so the next frame does not treat that
        /// close as spontaneous.
        /// </summary>
        private bool planaitAvant;
        private bool elanAvant;
        private bool fermeeIci;
        /// <summary>
        /// Last springboard stood on and when; a jump counts as a takeoff only within 0.3 s of that
        /// time.
        /// </summary>
        private Tremplin dernierTremplin;
        private float dernierTremplinA;
        /// <summary>
        /// Climb effect and rank of the current takeoff, kept to log the result and award the
        /// first-summit title when the climb ends.
        /// </summary>
        private SE_Ascension monteeEnCours;
        private int rangEnCours;
        /// <summary>
        /// Announcement memory passed by ref to Affichage.QuoiDire; reset to default whenever there
        /// is no local player.
        /// </summary>
        private Affichage.DejaDit dejaDit;
        /// <summary>
        /// Increases on every local takeoff so consecutive takeoffs of the same rank still write a
        /// different ZDO value.
        /// </summary>
        private int decollages;
        /// <summary>
        /// Non-spatial looping wind source, created on first need as a child of the plugin object;
        /// ventVolume is its smoothed volume.
        /// </summary>
        private AudioSource vent;
        private float ventVolume;
        /// <summary>
        /// Flight state used by the sound code, fed back into VentDuVol.EnVol the next frame.
        /// volDepuis is when that state last became true, which times the flight music.
        /// </summary>
        private bool enVolPourLesSons;
        private float volDepuis;
        /// <summary>
        /// Time of the next rustle; 0 means not armed, and the first gliding frame arms it 0.5 s
        /// ahead.
        /// </summary>
        private float prochainFroissement;
        private readonly List<AudioClip> froissements = new List<AudioClip>();
        /// <summary>
        /// Index of the last rustle played, or -1 before the first; it narrows the random range
        /// passed to Toile.Suivant.
        /// </summary>
        private int dernierFroissement = -1;
        private AudioSource toile;
        private int froissementsJoues; // diagnostic, dans le journal
        /// <summary>
        /// Music name this code put on MusicMan as location music, or null; musiqueRefusee marks
        /// that the game declined it for the current flight.
        /// </summary>
        private string musiqueANous;
        private bool musiqueRefusee;
        /// <summary>
        /// Set when a flight-sound error occurs; it is never cleared, so those sounds stay off
        /// until the game closes.
        /// </summary>
        private bool sonsDuVolCoupes;
        /// <summary>
        /// Last takeoff value seen per player, so only a change plays a bounce; entries whose
        /// Player was destroyed are purged after each poll.
        /// </summary>
        private readonly Dictionary<Player, int> decollagesVus = new Dictionary<Player, int>();
        /// <summary>
        /// Names already warned about, so a missing game sound is logged once rather than on every
        /// attempt.
        /// </summary>
        private readonly HashSet<string> sonsIntrouvables = new HashSet<string>();
        /// <summary>
        /// Last sail kind seen per remote player, used to play the cloth sound when it opens or
        /// closes.
        /// </summary>
        private readonly Dictionary<Player, int> voilesEntendues = new Dictionary<Player, int>();
        /// <summary>
        /// The Player instance being watched after it appears, when it appeared, and whether the
        /// check is still running; a new instance restarts the check.
        /// </summary>
        private Player joueurVu;
        private float apparuA;
        private bool surveille;
        /// <summary>
        /// Once the wind clip is not found, CreerLeVent stops looking for it.
        /// </summary>
        private bool ventIntrouvable;

        /// <summary>
        /// Cloth material built from the shared wood material with a 32-sized generated cloth
        /// texture; it needs bois, so it can only run after Enregistrer has set it.
        /// </summary>
        private static Material Etoffe(string nom, Color couleur)
        {
            return Formes.Matiere(bois, nom, Color.white, Formes.Toile(couleur, 32));
        }

        // Enregistrement des prefabs, une seule fois.
        private void Enregistrer()
        {
            // Unsubscribes first, so any later firing of the event does not register the prefabs a
            // second time.
            PrefabManager.OnVanillaPrefabsAvailable -= Enregistrer;
            // Any exception stops registration wherever it is and is only logged, which can leave
            // some assets added and others not.
            try
            {
                GameObject modele = PrefabManager.Instance.GetPrefab(ModeleDePiece);
                // The banner prefab must still have a "woodbeam" child with a shared material;
                // without it the mod adds nothing and exits here.
                Transform rondin = modele != null ? modele.transform.Find("woodbeam") : null;
                MeshRenderer rondinRendu = rondin != null ? rondin.GetComponent<MeshRenderer>() : null;
                if (rondinRendu == null || rondinRendu.sharedMaterial == null)
                {
                    Logger.LogError("Le modèle « " + ModeleDePiece + " » du jeu n'a plus la forme attendue : "
                        + ModNom + " n'ajoute rien. Il faut une nouvelle version du mod.");
                    return;
                }
                // Every later material, including the sail materials and Etoffe results, derives
                // from this one, so it must be set first.
                bois = rondinRendu.sharedMaterial;
                // Index 0 is left empty to match sail kind 0; the two materials per kind are for
                // the middle and edge panels.
                toilesDeVoile[1] = new[] { Etoffe("cyrivan_voile_simple_a", new Color(0.50f, 0.46f, 0.38f)), Etoffe("cyrivan_voile_simple_b", new Color(0.33f, 0.31f, 0.27f)) };
                toilesDeVoile[2] = new[] { Etoffe("cyrivan_voile_planeur_a", new Color(0.62f, 0.56f, 0.40f)), Etoffe("cyrivan_voile_planeur_b", new Color(0.50f, 0.10f, 0.08f)) };
                Sprite icone = Formes.IconeDeVoile(new Color(0.90f, 0.86f, 0.72f), new Color(0.70f, 0.16f, 0.12f));
                // Effects come before the glider and pieces, and this call also fills the elan
                // field that AppliquerLesReglages keeps in step with the duration setting.
                EnregistrerLesEffets(icone);
                EnregistrerLePlaneur(icone);
                // One piece per level in Tremplins.Niveaux; rang also indexes the colour, radius,
                // height, speed and recipe arrays.
                for (int rang = 0; rang < 3; rang++)
                {
                    EnregistrerUnTremplin(rang);
                }
                Logger.LogInfo("Planeur, trois tremplins et quatre effets enregistrés.");
            }
            catch (Exception e)
            {
                Logger.LogError("L'enregistrement de " + ModNom + " a échoué : " + e);
            }
        }

        /// <summary>
        /// Creates four ScriptableObject status effects and registers them with Jotunn. Each name
        /// must equal the string hashed into its Hash field, because every lookup in this file goes
        /// through those hashes.
        /// </summary>
        private void EnregistrerLesEffets(Sprite icone)
        {
            // Le vol sans endurance, la chute annulée, le planeur plus rapide.
            elan = ScriptableObject.CreateInstance<SE_Stats>();
            elan.name = NomElan;
            elan.m_name = "$cyrivan_elan";
            elan.m_tooltip = "$cyrivan_elan_aide";
            elan.m_icon = icone;
            elan.m_ttl = Envol.Reglages.DureeBonus;
            elan.m_fallDamageModifier = -1f; // annule les dégâts de chute
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(elan, false));

            // Le vol plané.
            SE_Planer tenu = ScriptableObject.CreateInstance<SE_Planer>();
            tenu.name = NomPlaner;
            tenu.m_name = "$cyrivan_planer";
            tenu.m_tooltip = "$cyrivan_planer_aide";
            tenu.m_icon = icone;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(tenu, false));

            // La montée du tremplin vers le sommet.
            SE_Ascension monte = ScriptableObject.CreateInstance<SE_Ascension>();
            monte.name = NomAscension;
            monte.m_name = "$cyrivan_ascension";
            monte.m_tooltip = "$cyrivan_ascension_aide";
            monte.m_icon = icone;
            // The climb and landing effects get fixed lifetimes here (125 s and 60 s); only the
            // momentum lifetime follows a setting.
            monte.m_ttl = 125f;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(monte, false));

            // La descente protégée jusqu'au sol.
            SE_Atterrissage atterri = ScriptableObject.CreateInstance<SE_Atterrissage>();
            atterri.name = NomAtterrissage;
            atterri.m_name = "$cyrivan_atterrissage";
            atterri.m_tooltip = "$cyrivan_atterrissage_aide";
            atterri.m_icon = icone;
            atterri.m_ttl = 60f;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(atterri, false));
        }

        /// <summary>
        /// Clones the game's item and reuses it as a single-quality utility item. Its recipe comes
        /// from Besoins, which reads recettePlaneur, already bound because Regler runs in Awake
        /// before the event subscription.
        /// </summary>
        private void EnregistrerLePlaneur(Sprite icone)
        {
            // Le planeur est une copie d'un objet vanilla, porté comme
            // accessoire, sans l'effet de l'original.
            CustomItem planeur = new CustomItem(NomDuPlaneur, ModeleDAccessoire, new ItemConfig
            {
                Name = "$cyrivan_planeur",
                Description = "$cyrivan_planeur_description",
                CraftingStation = CraftingStations.Workbench,
                Requirements = Besoins(recettePlaneur.Value, "Feathers:40,LinenThread:20,FineWood:20,LeatherScraps:20", "du planeur"),
                Icons = new[] { icone },
                Weight = 4f,
            });

            // ItemDrop is null when the clone source is missing; the glider is then skipped, but
            // registration of the pieces goes on.
            if (planeur.ItemDrop == null)
            {
                Logger.LogError("Le modèle « " + ModeleDAccessoire + " » du jeu est introuvable : le planeur n'est pas ajouté.");
                return;
            }

            ItemDrop.ItemData.SharedData etat = planeur.ItemDrop.m_itemData.m_shared;
            // With no equip effect, wearing the glider brings none of the copied item's bonuses.
            etat.m_equipStatusEffect = null;              // pas l'effet de l'original
            etat.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            etat.m_maxStackSize = 1;
            etat.m_maxQuality = 1;
            ItemManager.Instance.AddItem(planeur);
        }

        // Matériaux d'un objet : la recette, lue dans le fichier des
        // réglages, à défaut celle d'origine si elle n'est pas comprise.
        // Les noms qu'il ne connaît pas renvoient aussi à l'origine.
        private RequirementConfig[] Besoins(string recette, string parDefaut, string deQuoi)
        {
            List<Ingredient> voulu;
            List<string> probleme = Recette.Lire(recette, out voulu);
            foreach (Ingredient besoin in voulu)
            {
                if (PrefabManager.Instance.GetPrefab(besoin.Nom) == null)
                {
                    probleme.Add("« " + besoin.Nom + " » n'est pas un matériau du jeu");
                }
            }
            if (probleme.Count > 0)
            {
                Logger.LogError("Recette " + deQuoi + " refusée (« " + recette + " ») : " + string.Join(" ; ", probleme)
                    + ". La recette d'origine est utilisée.");
                // The partly parsed list from the first read is replaced by this second read.
                Recette.Lire(parDefaut, out voulu);
            }

            RequirementConfig[] besoins = new RequirementConfig[voulu.Count];
            for (int i = 0; i < besoins.Length; i++)
            {
                // Jotunn's RequirementConfig arguments are item, amount, amount per level and
                // recover; 0 per level suits these single-quality items, and recover true returns
                // the materials on deconstruction.
                besoins[i] = new RequirementConfig(voulu[i].Nom, voulu[i].Quantite, 0, true);
            }
            return besoins;
        }

        /// <summary>
        /// Clones the banner piece, clears its placement limits, strips its visuals and rebuilds
        /// the springboard from generated meshes. It adds the Tremplin marker, sets health by rank
        /// and registers the piece on the hammer.
        /// </summary>
        private void EnregistrerUnTremplin(int rang)
        {
            Niveau niveau = Tremplins.Niveaux[rang];
            string nom = NomDuTremplin + niveau.Nom;
            GameObject massif = PrefabManager.Instance.CreateClonedPrefab(nom, ModeleDePiece);
            // Every part built below goes on the clone's own layer, so its colliders behave like
            // the rest of the piece.
            int couche = massif.layer;

            Piece piece = massif.GetComponent<Piece>();
            piece.m_notOnFloor = false;
            piece.m_inCeilingOnly = false;
            piece.m_notOnWood = false;
            piece.m_groundOnly = false;
            piece.m_groundPiece = false;
            piece.m_waterPiece = false;
            piece.m_onlyInTeleportArea = false;
            piece.m_clipGround = false;
            piece.m_clipEverything = false;
            piece.m_noClipping = false;
            // Of the placement limits, only tilted surfaces are still refused.
            piece.m_notOnTiltingSurface = true;
            piece.m_comfort = 0;
            piece.m_comfortGroup = Piece.ComfortGroup.None;

            // On retire les formes du modèle : le tremplin est dessiné ici.
            for (int i = massif.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(massif.transform.GetChild(i).gameObject);
            }
            // The LOD group would otherwise keep pointing at the renderers just removed.
            LODGroup niveauxDeDetail = massif.GetComponent<LODGroup>();
            if (niveauxDeDetail != null)
            {
                UnityEngine.Object.DestroyImmediate(niveauxDeDetail);
            }

            float rayon = Rayons[rang];
            Material cadre = Formes.Matiere(bois, "cyrivan_cadre_" + niveau.Nom, Cadres[rang], null);
            Material toileDuTremplin = Etoffe("cyrivan_toile_" + niveau.Nom, Toiles[rang]);
            Material motif = Etoffe("cyrivan_motif_" + niveau.Nom, Motifs[rang]);

            // Le cadre : un anneau de bois.
            GameObject anneau = Formes.Poser(massif.transform, "cadre",
                Formes.Anneau("cyrivan_anneau", rayon * 0.86f, rayon, 0.16f, 24), cadre, couche);
            // The ring sits 0.55 above the origin and gets a non-convex mesh collider matching its
            // shape.
            anneau.transform.localPosition = new Vector3(0f, 0.55f, 0f);
            anneau.AddComponent<MeshCollider>().sharedMesh = anneau.GetComponent<MeshFilter>().sharedMesh;

            // Les pieds, 6, 8 ou 10 selon le rang, un peu écartés vers le bas.
            int pieds = 6 + rang * 2;
            for (int i = 0; i < pieds; i++)
            {
                float angle = i * Mathf.PI * 2f / pieds;
                // Example for rank 1 (radius 1.5, 8 legs): legs are 45° apart; each top sits 1.395
                // from the centre at height 0.57, and each foot is pushed out 8 % to about 1.507
                // at BasDesPieds.
                Vector3 haut = new Vector3(Mathf.Cos(angle) * rayon * 0.93f, 0.57f, Mathf.Sin(angle) * rayon * 0.93f);
                Vector3 bas = new Vector3(haut.x * 1.08f, BasDesPieds, haut.z * 1.08f);
                Formes.Poser(massif.transform, "pied" + i, Formes.Barre("cyrivan_pied", bas, haut, 0.12f), cadre, couche);
            }

            // La toile tendue dans le cadre.
            GameObject tendue = Formes.Poser(massif.transform, "toile",
                Formes.Anneau("cyrivan_toile", 0f, rayon * 0.88f, 0.08f, 24), toileDuTremplin, couche);
            // The cloth disk is the surface jumped on. Its convex mesh collider stays a child of
            // the piece root, which lets TremplinSous find the Tremplin from the ground collider.
            tendue.transform.localPosition = new Vector3(0f, 0.58f, 0f);
            MeshCollider collisionDeLaToile = tendue.AddComponent<MeshCollider>();
            collisionDeLaToile.sharedMesh = tendue.GetComponent<MeshFilter>().sharedMesh;
            collisionDeLaToile.convex = true;

            // Le liseré et l'étoile peints sur la toile.
            const float hauteurDuMotif = 0.66f;
            Formes.Poser(massif.transform, "lisere",
                Formes.Anneau("cyrivan_lisere", rayon * 0.66f, rayon * 0.74f, 0.006f, 24), motif, couche)
                .transform.localPosition = new Vector3(0f, hauteurDuMotif, 0f);
            Formes.Poser(massif.transform, "etoile",
                Formes.Etoile("cyrivan_etoile", rayon * 0.46f, rayon * 0.19f, 4 + rang * 2), motif, couche)
                .transform.localPosition = new Vector3(0f, hauteurDuMotif + 0.006f, 0f);

            // Only the top rank carries a point light, 1.15 above the origin with a 9 m range.
            if (rang == 2)
            {
                GameObject lueur = new GameObject("lueur");
                lueur.transform.SetParent(massif.transform, false);
                lueur.transform.localPosition = new Vector3(0f, 1.15f, 0f);
                Light lumiere = lueur.AddComponent<Light>();
                lumiere.type = LightType.Point;
                lumiere.color = new Color(1f, 0.55f, 0.25f);
                lumiere.range = 9f;
                lumiere.intensity = 1.6f;
            }
            // La collision de pose, sous les pieds.
            BoxCollider collisionDePose = massif.AddComponent<BoxCollider>();
            // Centre -0.325 and height 0.05 make the box span -0.35 to -0.30, so its base is flush
            // with BasDesPieds, the bottom of the legs.
            collisionDePose.center = new Vector3(0f, -0.325f, 0f);
            collisionDePose.size = new Vector3(rayon * 1.40f, 0.05f, rayon * 1.40f);
            // Decoller reads this rank and clamps it to 0..2 before using it.
            massif.AddComponent<Tremplin>().Rang = rang;
            WearNTear robustesse = massif.GetComponent<WearNTear>();
            if (robustesse != null)
            {
                // Gives 200, 800 and 1400 health for ranks 0, 1 and 2.
                robustesse.m_health = 200f + rang * 600f;
                robustesse.m_noRoofWear = false;
                robustesse.m_noSupportWear = false;
                robustesse.m_supports = false;
            }

            // The lower-cased level name must match the keys added in Traduire, or the piece shows
            // its raw key.
            string nomLocalise = "$cyrivan_tremplin_" + niveau.Nom.ToLowerInvariant();
            PieceManager.Instance.AddPiece(new CustomPiece(massif, false, new PieceConfig
            {
                Name = nomLocalise,
                Description = nomLocalise + "_description",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = niveau.Etabli,
                Icon = Formes.IconeDeTremplin(Toiles[rang], Cadres[rang]),
                Requirements = Besoins(recettes[rang].Value, niveau.Recette, "du tremplin " + (rang + 1)),
            }));
        }

        // --- Les voiles : on les dessine, nous-mêmes -----------------------

        // Une voile en vol : deux rangs de pans, une quille, deux bords et
        // un trapèze. Le planeur est plus grand que la voile de fortune.
        internal static GameObject FabriquerUneVoile(int sorte)
        {
            if (bois == null || sorte < 1 || sorte > 2) return null;
            bool planeur = sorte == 2;
            float envergure = planeur ? 5.4f : 3.2f;
            float longueur = planeur ? 3.4f : 2.2f;
            float diedre = planeur ? 0.45f : 0.25f;
            Vector3 nez = new Vector3(0f, 0f, longueur * 0.55f);
            Vector3 queue = new Vector3(0f, 0f, -longueur * 0.25f);
            Vector3 gauche = new Vector3(-envergure * 0.5f, diedre, -longueur * 0.45f);
            Vector3 droite = new Vector3(envergure * 0.5f, diedre, -longueur * 0.45f);
            // The midpoints between tail and each wingtip split every side into a middle panel and
            // an edge panel, each drawn with its own material.
            Vector3 milieuGauche = (queue + gauche) * 0.5f;
            Vector3 milieuDroit = (queue + droite) * 0.5f;
            if (formesDeVoile[sorte] == null)
            {
                Vector3 trapezeGauche = new Vector3(-0.45f, -0.95f, 0.1f);
                Vector3 trapezeDroit = new Vector3(0.45f, -0.95f, 0.1f);
                Vector3 attache = new Vector3(0f, 0f, 0.1f);
                // The order of this array is what the Poser calls below index into: two panel
                // meshes, then the keel, the two leading edges and three trapeze bars.
                formesDeVoile[sorte] = new[]
                {
                    Formes.Pans("cyrivan_pans_a", new[] { nez, milieuDroit, queue, nez, queue, milieuGauche }),
                    Formes.Pans("cyrivan_pans_b", new[] { nez, droite, milieuDroit, nez, milieuGauche, gauche }),
                    Formes.Barre("cyrivan_barre", nez, queue, 0.06f),
                    Formes.Barre("cyrivan_barre", nez, gauche, 0.06f),
                    Formes.Barre("cyrivan_barre", nez, droite, 0.06f),
                    Formes.Barre("cyrivan_barre", attache, trapezeGauche, 0.04f),
                    Formes.Barre("cyrivan_barre", attache, trapezeDroit, 0.04f),
                    Formes.Barre("cyrivan_barre", trapezeGauche, trapezeDroit, 0.04f),
                };
            }
            Mesh[] formes = formesDeVoile[sorte];
            GameObject voile = new GameObject("cyrivan_voile");
            Formes.Poser(voile.transform, "pans du milieu", formes[0], toilesDeVoile[sorte][0], 0);
            Formes.Poser(voile.transform, "pans du bord", formes[1], toilesDeVoile[sorte][1], 0);
            Formes.Poser(voile.transform, "quille", formes[2], bois, 0);
            Formes.Poser(voile.transform, "bord gauche", formes[3], bois, 0);
            Formes.Poser(voile.transform, "bord droit", formes[4], bois, 0);
            Formes.Poser(voile.transform, "trapeze gauche", formes[5], bois, 0);
            Formes.Poser(voile.transform, "trapeze droit", formes[6], bois, 0);
            Formes.Poser(voile.transform, "trapeze bas", formes[7], bois, 0);
            return voile;
        }

        /// <summary>
        /// Regler must run before the subscription, because Enregistrer reads the recipe entries it
        /// binds. Rustle clips are loaded only when there is a display, since a headless server
        /// plays no sound.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Regler();
            Traduire();
            PrefabManager.OnVanillaPrefabsAvailable += Enregistrer;
            if (!GUIManager.IsHeadless())
            {
                StartCoroutine(ChargerLesFroissements());
            }
        }

        /// <summary>
        /// Binds every entry with Jotunn's BindConfig, where true makes the value server-synced.
        /// Recipes and all sound settings pass false and stay per player, as their descriptions
        /// tell users. Defaults come from ReglagesVol.ParDefaut, and the values are applied at
        /// once.
        /// </summary>
        private void Regler()
        {
            ReglagesVol origine = ReglagesVol.ParDefaut();
            avant = Config.BindConfig("Planeur", "VitesseAvant", origine.Avant,
                CyriVan.Langue.Reglage("Glider forward speed, in metres per second.",
                    "Vitesse d'avance du planeur, en mètres par seconde."), true);
            chute = Config.BindConfig("Planeur", "VitesseDeChute", origine.Chute,
                CyriVan.Langue.Reglage("Glider sink speed, in metres per second. The smaller it is, the farther it goes.",
                    "Vitesse de descente du planeur, en mètres par seconde. Plus c'est petit, plus il va loin."), true);
            endurance = Config.BindConfig("Planeur", "EnduranceParSeconde", origine.EnduranceParSeconde,
                CyriVan.Langue.Reglage("Stamina spent per second of flight, outside springboard momentum. Out of stamina, the glider stalls: it stays open but sinks fast.",
                    "Endurance dépensée par seconde de vol, hors élan du tremplin. À bout d'endurance le planeur décroche : il reste ouvert mais descend vite."), true);
            vitesseQuiSeGagne = Config.BindConfig("Planeur", "VitesseQuiSeGagne", origine.VitesseQuiSeGagne,
                CyriVan.Langue.Reglage("True: when diving (forward), lost height turns into speed, which is kept and eases back to cruising speed; pulling up (backward) turns it back into height. False: the earlier flight, at fixed speeds.",
                    "Vrai : en piqué (avancer), la hauteur perdue devient de la vitesse, qui se garde et revient doucement à la croisière ; redresser (reculer) la rend en hauteur. Faux : le vol d'avant, aux vitesses fixes."), true);
            vitesseMaxPlaneur = Config.BindConfig("Planeur", "VitesseMaxEnPique", origine.VitesseMaxPlaneur,
                CyriVan.Langue.Reglage("Highest forward speed reachable in a dive, without springboard momentum, in metres per second.",
                    "Vitesse d'avance la plus haute qu'on puisse prendre en piqué, sans l'élan du tremplin, en mètres par seconde."), true);
            chutePique = Config.BindConfig("Planeur", "VitesseDeChuteEnPique", origine.ChutePique,
                CyriVan.Langue.Reglage("Sink speed in a dive, in metres per second (when speed is earned).",
                    "Vitesse de descente en piqué, en mètres par seconde (quand la vitesse se gagne)."), true);
            recettePlaneur = Config.BindConfig("Planeur", "Recette", "Feathers:40,LinenThread:20,FineWood:20,LeatherScraps:20",
                CyriVan.Langue.Reglage("Glider materials, at the workbench: Name:amount separated by commas, four at most. Read when the game starts, from EACH player's own file (the server does not enforce it): keep it the same for everyone.",
                    "Matériaux du planeur, à l'établi : Nom:quantité séparés par des virgules, quatre au plus. Lu au lancement du jeu, dans le fichier de CHAQUE joueur (le serveur ne l'impose pas) : garder la même chez tous."), false);
            dureeElan = Config.BindConfig("Elan du tremplin", "DureeEnSecondes", origine.DureeBonus,
                CyriVan.Langue.Reglage("Duration of the momentum a springboard gives: flight without stamina, no fall damage, faster glider, makeshift sail without a glider.",
                    "Durée de l'élan donné par un tremplin : vol sans endurance, pas de dégâts de chute, planeur plus rapide, vol simple sans planeur."), true);
            facteurElan = Config.BindConfig("Elan du tremplin", "FacteurDeVitesse", origine.FacteurBonus,
                CyriVan.Langue.Reglage("During momentum, the glider's forward speed is multiplied by this number.",
                    "Pendant l'élan, la vitesse d'avance du planeur est multipliée par ce nombre."), true);
            avantSimple = Config.BindConfig("Elan du tremplin", "VitesseAvantSansPlaneur", origine.AvantSimple,
                CyriVan.Langue.Reglage("Forward speed of the makeshift sail, for players without a glider.",
                    "Vitesse d'avance du vol simple, pour qui n'a pas de planeur."), true);
            chuteSimple = Config.BindConfig("Elan du tremplin", "VitesseDeChuteSansPlaneur", origine.ChuteSimple,
                CyriVan.Langue.Reglage("Sink speed of the makeshift sail.",
                    "Vitesse de descente du vol simple."), true);
            vitesseMaxElan = Config.BindConfig("Elan du tremplin", "VitesseMaxEnPique", origine.VitesseMaxElan,
                CyriVan.Langue.Reglage("Highest forward speed reachable in a dive with momentum and a glider, in metres per second. Above 60, nothing holds back a player arriving in an area not loaded yet.",
                    "Vitesse d'avance la plus haute qu'on puisse prendre en piqué avec l'élan et un planeur, en mètres par seconde. Au-delà de 60, rien ne retient un joueur qui arrive dans une zone pas encore chargée."), true);
            vitesseMaxSimple = Config.BindConfig("Elan du tremplin", "VitesseMaxEnPiqueSansPlaneur", origine.VitesseMaxSimple,
                CyriVan.Langue.Reglage("Highest forward speed reachable in a dive with the makeshift sail (momentum without a glider), in metres per second.",
                    "Vitesse d'avance la plus haute qu'on puisse prendre en piqué en vol simple (élan sans planeur), en mètres par seconde."), true);
            plafond = Config.BindConfig("Monde", "AltitudeMaximale", origine.Plafond,
                CyriVan.Langue.Reglage("Altitude not to exceed. Above 3000, the game treats the player as if inside a dungeon: stay well below.",
                    "Altitude à ne pas dépasser. Au-dessus de 3000 le jeu traite le joueur comme s'il était dans un donjon : ne pas s'en approcher."), true);
            facteurDeDepart = Config.BindConfig("Monde", "FacteurDeDepart", origine.FacteurDeDepart,
                CyriVan.Langue.Reglage("A springboard climb starts at this many times its speed (150 m/s at most), then eases back to it over the first 40 % of the climb. 1: the earlier climb, at constant speed.",
                    "La montée d'un tremplin part à cette fois sa vitesse (150 m/s au plus), puis ralentit sans à-coup jusqu'à elle sur les premiers 40 % de la montée. 1 : la montée d'avant, à vitesse constante."), true);
            sonsActifs = Config.BindConfig("Sons", "Actifs", true,
                CyriVan.Langue.Reglage("The flight sounds: the springboard bounce, the wind that follows speed, the glider cloth, yours and other players', and the flight music. False: none of them (the game's own landing sound under the sail stays).",
                    "Les sons du vol : le rebond du tremplin, le vent qui suit la vitesse, la toile du planeur, les siens et ceux des autres joueurs, et la musique du vol. Faux : aucun d'eux (le bruit d'atterrissage du jeu sous la voile reste)."), false);
            volumeRebond = Config.BindConfig("Sons", "VolumeDuRebond", 1f,
                CyriVan.Langue.Reglage("Volume of the springboard bounce, from 0 to 1.",
                    "Volume du rebond des tremplins, de 0 à 1."), false);
            volumeVent = Config.BindConfig("Sons", "VolumeDuVent", 1f,
                CyriVan.Langue.Reglage("Volume of the flight wind, heard by yourself only, from 0 to 1.",
                    "Volume du vent du vol, que soi seul entend, de 0 à 1."), false);
            volumeToile = Config.BindConfig("Sons", "VolumeDeLaToile", 1f,
                CyriVan.Langue.Reglage("Volume of the glider cloth (opening, closing, rustling in flight), from 0 to 1.",
                    "Volume de la toile du planeur (ouverture, fermeture, froissements en vol), de 0 à 1."), false);
            musiqueDeVol = Config.BindConfig("Sons", "MusiqueDeVol", true,
                CyriVan.Langue.Reglage("After twenty seconds of flight, the game's sailing music, as on a boat; it steps aside for a place's or an event's music, and is handed back to the game on landing, which stops it. False, or Actifs false: the game's music does not change.",
                    "Après vingt secondes de vol, la musique de navigation du jeu, comme en bateau ; elle laisse passer celle d'un lieu ou d'un événement, et est rendue au jeu à l'atterrissage, qui l'arrête. Faux, ou Actifs à faux : la musique du jeu ne change pas."), false);
            // Each rank gets its own section with height, climb speed and recipe, defaulting to
            // that level's values.
            for (int rang = 0; rang < 3; rang++)
            {
                Niveau niveau = Tremplins.Niveaux[rang];
                string section = "Tremplin " + (rang + 1);
                hauteurs[rang] = Config.BindConfig(section, "Hauteur", niveau.Hauteur,
                    CyriVan.Langue.Reglage("Height gained by a jump, in metres.",
                        "Hauteur gagnée par un saut, en mètres."), true);
                vitesses[rang] = Config.BindConfig(section, "VitesseDeMontee", niveau.Vitesse,
                    CyriVan.Langue.Reglage("Climb speed, in metres per second.",
                        "Vitesse de la montée, en mètres par seconde."), true);
                recettes[rang] = Config.BindConfig(section, "Recette", niveau.Recette,
                    CyriVan.Langue.Reglage("Materials of this springboard: Name:amount separated by commas, four at most. Read when the game starts, from EACH player's own file (the server does not enforce it): keep it the same for everyone.",
                        "Matériaux de ce tremplin : Nom:quantité séparés par des virgules, quatre au plus. Lu au lancement du jeu, dans le fichier de CHAQUE joueur (le serveur ne l'impose pas) : garder la même chez tous."), false);
            }
            AppliquerLesReglages();
        }

        /// <summary>
        /// Copies each entry into the shared Envol.Reglages within fixed bounds. A forward speed of
        /// 100 becomes 60, a sink speed of 0.2 becomes 0.5, and the ceiling stays within 200–2800,
        /// below the 3000 limit named in its description.
        /// </summary>
        private void AppliquerLesReglages()
        {
            ReglagesVol reglages = Envol.Reglages;
            ReglagesVol origine = ReglagesVol.ParDefaut();
            reglages.Avant = Borne(avant.Value, 1f, 60f, origine.Avant);
            reglages.Chute = Borne(chute.Value, 0.5f, 20f, origine.Chute);
            reglages.EnduranceParSeconde = Borne(endurance.Value, 0f, 50f, origine.EnduranceParSeconde);
            reglages.DureeBonus = Borne(dureeElan.Value, 10f, 3600f, origine.DureeBonus);
            reglages.FacteurBonus = Borne(facteurElan.Value, 1f, 4f, origine.FacteurBonus);
            reglages.AvantSimple = Borne(avantSimple.Value, 1f, 60f, origine.AvantSimple);
            reglages.ChuteSimple = Borne(chuteSimple.Value, 0.5f, 20f, origine.ChuteSimple);
            reglages.Plafond = Borne(plafond.Value, 200f, 2800f, origine.Plafond);
            reglages.FacteurDeDepart = Borne(facteurDeDepart.Value, 1f, 4f, origine.FacteurDeDepart);
            reglages.VitesseQuiSeGagne = vitesseQuiSeGagne.Value;
            reglages.VitesseMaxPlaneur = Borne(vitesseMaxPlaneur.Value, 1f, 60f, origine.VitesseMaxPlaneur);
            reglages.VitesseMaxElan = Borne(vitesseMaxElan.Value, 1f, 60f, origine.VitesseMaxElan);
            reglages.VitesseMaxSimple = Borne(vitesseMaxSimple.Value, 1f, 60f, origine.VitesseMaxSimple);
            reglages.ChutePique = Borne(chutePique.Value, 0.5f, 40f, origine.ChutePique);
            // elan is null until registration, so early calls only set the duration for later use.
            if (elan != null)
            {
                elan.m_ttl = reglages.DureeBonus;
            }
        }

        /// <summary>
        /// Lets static code log through this plugin's logger; it does nothing before Awake has set
        /// Instance.
        /// </summary>
        internal static void EcrireUneErreur(string texte)
        {
            if (Instance != null)
            {
                Instance.Logger.LogError(texte);
            }
        }

        /// <summary>
        /// Clamps finite values and sends NaN or infinity back to the default: 75 in 1–60 gives 60,
        /// while NaN gives origine.
        /// </summary>
        private static float Borne(float valeur, float min, float max, float origine)
        {
            if (!float.IsNaN(valeur) && !float.IsInfinity(valeur))
            {
                return Mathf.Clamp(valeur, min, max);
            }
            return origine;
        }

        /// <summary>
        /// Read on every call, so a changed height applies from the next takeoff; bounded 10–2800
        /// like the ceiling.
        /// </summary>
        private float Hauteur(int rang)
        {
            return Borne(hauteurs[rang].Value, 10f, 2800f, Tremplins.Niveaux[rang].Hauteur);
        }

        /// <summary>
        /// Climb speed bounded 5–150, the same 150 m/s cap quoted in the FacteurDeDepart
        /// description.
        /// </summary>
        private float Vitesse(int rang)
        {
            return Borne(vitesses[rang].Value, 5f, 150f, Tremplins.Niveaux[rang].Vitesse);
        }

        /// <summary>
        /// Runs every frame: settings each second, then sail display and remote takeoff sounds
        /// every 0.25 s. It then pilots the local player and updates flight sounds. Each stage has
        /// its own catch, so one failing part does not stop the others.
        /// </summary>
        private void Update()
        {
            if (Time.time >= prochainsReglages)
            {
                prochainsReglages = Time.time + 1f;
                AppliquerLesReglages();
            }
            if (Time.time >= prochainesVoiles && !GUIManager.IsHeadless())
            {
                prochainesVoiles = Time.time + 0.25f;
                try
                {
                    MontrerLesVoiles();
                }
                catch (Exception e)
                {
                    Envol.Erreur("l'affichage des voiles", e);
                }
                try
                {
                    EntendreLesDecollages(false);
                }
                catch (Exception e)
                {
                    Envol.Erreur("les sons des autres joueurs", e);
                }
            }
            Player joueur = Player.m_localPlayer;
            if (joueur == null)
            {
                // With no local player, all per-player memory is reset and flight sounds stop, so
                // a new character starts clean.
                montait = false;
                joueurVu = null;
                planaitAvant = false;
                elanAvant = false;
                dejaDit = default(Affichage.DejaDit);
                if (!GUIManager.IsHeadless())
                {
                    try
                    {
                        CouperLesSonsDuVol();
                    }
                    catch (Exception e)
                    {
                        Envol.Erreur("l'arrêt des sons du vol", e);
                    }
                }
                return;
            }
            try
            {
                ProtegerUneReapparition(joueur);
                Piloter(joueur);
            }
            catch (Exception e)
            {
                // On a piloting error, glide and climb are removed. The earlier enVol check lets
                // Vol.ErreurAProteger decide whether to add landing protection. If that check also
                // throws, protection is added without measuring the drop, but only when the player
                // was flying.
                Envol.Erreur("le pilotage du vol (le vol est refermé)", e);
                SEMan effets = joueur.GetSEMan();
                bool enVol = effets.HaveStatusEffect(HashPlaner) || effets.HaveStatusEffect(HashAscension);
                effets.RemoveStatusEffect(HashPlaner, true);
                effets.RemoveStatusEffect(HashAscension, true);
                try
                {
                    if (Vol.ErreurAProteger(enVol, SituationDe(joueur)))
                    {
                        ProtegerLaChute(joueur, "erreur pendant le vol");
                    }
                }
                catch (Exception encore)
                {
                    Envol.Erreur("la protection après une erreur du pilotage", encore);
                    if (enVol)
                    {
                        effets.AddStatusEffect(HashAtterrissage, true);
                        Logger.LogInfo("Protection d'atterrissage : erreur pendant le vol (posée sans mesurer le vide dessous).");
                    }
                }
            }
            // After a sound error, the sounds are stopped once and never tried again this session.
            if (!GUIManager.IsHeadless() && !sonsDuVolCoupes)
            {
                try
                {
                    SonsDuVol(joueur);
                }
                catch (Exception e)
                {
                    sonsDuVolCoupes = true;
                    Envol.Erreur("les sons du vol (coupés jusqu'à la fermeture du jeu)", e);
                    try
                    {
                        CouperLesSonsDuVol();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Watches a newly seen Player instance after it appears. Each frame Vol.ApresApparition
        /// gets the situation and the seconds since it appeared. Proteger adds landing protection
        /// once, Fini stops the watch, and any other result keeps checking.
        /// </summary>
        private void ProtegerUneReapparition(Player joueur)
        {
            if (joueur != joueurVu)
            {
                joueurVu = joueur;
                apparuA = Time.time;
                surveille = true;
            }
            if (!surveille)
            {
                return;
            }
            switch (Vol.ApresApparition(SituationDe(joueur), Time.time - apparuA))
            {
                case Vol.Apparition.Proteger:
                    surveille = false;
                    ProtegerLaChute(joueur, "apparu en l'air");
                    return;
                case Vol.Apparition.Fini:
                    surveille = false;
                    return;
            }
        }

        /// <summary>
        /// Adds the landing effect, makes it visible (ProtegerLeContact instead hides a newly added
        /// one), and logs the measured drop under the player.
        /// </summary>
        private void ProtegerLaChute(Player joueur, string pourquoi)
        {
            SEMan effets = joueur.GetSEMan();
            effets.AddStatusEffect(HashAtterrissage, true);
            StatusEffect protection = effets.GetStatusEffect(HashAtterrissage);
            if (protection != null)
            {
                protection.m_hidden = false;
            }
            Logger.LogInfo("Protection d'atterrissage : " + pourquoi + ", "
                + Envol.HauteurSousLesPieds(joueur).ToString("F0", CultureInfo.InvariantCulture) + " m de vide dessous.");
        }

        /// <summary>
        /// The local flight state machine, run every frame. It checks the protection cases against
        /// the previous frame, then handles a takeoff from a springboard, the end of a climb (with
        /// the sail opening on its own if allowed), and closing or keeping the open sail. Last
        /// comes opening the sail with a jump in the air. Takeoff, climb end and sail handling can
        /// each return early, so at most one of these acts per frame.
        /// </summary>
        private void Piloter(Player joueur)
        {
            SEMan effets = joueur.GetSEMan();
            bool monte = effets.HaveStatusEffect(HashAscension);
            bool plane = effets.HaveStatusEffect(HashPlaner);
            bool saut = SautPresse();
            Situation s = SituationDe(joueur);
            // Captured before elanAvant is overwritten, so it holds the previous frame's momentum
            // state.
            bool elanJusquIci = elanAvant;
            // The sail was open last frame and is gone now without Fermer having closed it, so the
            // effect ended some other way; protection follows if the situation calls for it.
            if (planaitAvant && !plane && !fermeeIci && Vol.ChuteAProteger(s))
            {
                ProtegerLaChute(joueur, "voile refermée d'elle-même en l'air");
            }
            planaitAvant = plane;
            elanAvant = s.Bonus;
            // Cleared once read; Fermer may set it again later in this frame for the next frame to
            // see.
            fermeeIci = false;
            if (Vol.FinDElanAProteger(s, elanJusquIci, plane && s.Planeur))
            {
                ProtegerLaChute(joueur, "élan fini en l'air");
            }
            Prevenir(joueur, effets, s, elanJusquIci, plane);
            if (s.AuSol)
            {
                // Remembered only while grounded. With the 0.3 s window below, a jump shortly
                // after leaving the pad still launches.
                Tremplin sous = TremplinSous(joueur);
                if (sous != null)
                {
                    dernierTremplin = sous;
                    dernierTremplinA = Time.time;
                }
            }
            if (!monte && saut && dernierTremplin != null && Time.time - dernierTremplinA < 0.3f)
            {
                Tremplin tremplin = dernierTremplin;
                // Cleared so one visit to the pad gives at most one takeoff; montait follows
                // whether the launch succeeded.
                dernierTremplin = null;
                montait = Decoller(joueur, tremplin);
                return;
            }
            if (montait && !monte)
            {
                montait = false;
                if (monteeEnCours != null)
                {
                    Logger.LogInfo("Fin de la montée : " + (monteeEnCours.Fin ?? "effet retiré")
                        + (monteeEnCours.Obstacle != null ? " (" + monteeEnCours.Obstacle + ")" : "")
                        + ", " + monteeEnCours.Gagne.ToString("F0", CultureInfo.InvariantCulture) + " m gagnés.");
                    // The climb stopped under a roof, so the player is told why.
                    if (monteeEnCours.Fin == Ascension.FinSousUnToit)
                    {
                        joueur.Message(MessageHud.MessageType.Center, "$cyrivan_envol_obstacle");
                    }
                    if (Affichage.MeriteLeTitre(monteeEnCours.Fin, monteeEnCours.Gagne))
                    {
                        PremierSommet(joueur, rangEnCours);
                    }
                    monteeEnCours = null;
                }
                // When the climb ends and the sail may open, it opens on its own, and the return
                // skips the protection below.
                if (!plane && Vol.RefusDOuvrir(Envol.Reglages, s) == null)
                {
                    Ouvrir(joueur);
                    return;
                }
                if (!plane && Vol.ChuteAProteger(s))
                {
                    ProtegerLaChute(joueur, "montée finie sans voile possible");
                }
            }
            montait = monte;
            if (plane)
            {
                // Closing happens when Vol.DoitFermer says so, or on a jump press more than 0.3 s
                // after opening. Only a forced close that Vol.SePose accepts counts as landing,
                // with a splash in water or a landing sound and brief contact protection on land.
                bool vientDOuvrir = Time.time - ouvertA < 0.3f;
                bool doitFermer = Vol.DoitFermer(s);
                if (doitFermer || saut && !vientDOuvrir)
                {
                    if (doitFermer && Vol.SePose(s))
                    {
                        Atterrir(joueur, s.DansLEau);
                        if (!s.DansLEau)
                        {
                            ProtegerLeContact(joueur);
                        }
                    }
                    Fermer(joueur);
                    return;
                }
                // Rewritten every gliding frame, so unequipping the glider mid-flight switches the
                // shown sail from 2 to 1.
                EcrireVoile(joueur, s.Planeur ? 2 : 1);
                return;
            }
            if (!monte && saut && !s.AuSol)
            {
                string refus = Vol.RefusDOuvrir(Envol.Reglages, s);
                if (refus == null)
                {
                    Ouvrir(joueur);
                    return;
                }
                // A refusal is shown only to players who could fly (glider or momentum) and are at
                // least HauteurMin above ground, so ordinary jumps stay silent.
                if ((s.Planeur || s.Bonus) && s.HauteurAuDessusDuSol >= Envol.Reglages.HauteurMin)
                {
                    joueur.Message(MessageHud.MessageType.TopLeft, "$" + Vol.CleDuRefus(refus));
                }
            }
        }

        /// <summary>
        /// Builds a snapshot of the sail and momentum and lets Affichage.QuoiDire choose which
        /// icons flash and which messages to show, with dejaDit carrying its memory between frames.
        /// Errors are contained so messages never break piloting.
        /// </summary>
        private void Prevenir(Player joueur, SEMan effets, Situation s, bool elanJusquIci, bool plane)
        {
            try
            {
                SE_Planer voile = plane ? effets.GetStatusEffect(HashPlaner) as SE_Planer : null;
                StatusEffect effetElan = s.Bonus ? effets.GetStatusEffect(HashElan) : null;
                Affichage.ImageDuVol image = new Affichage.ImageDuVol
                {
                    VoileOuverte = voile != null,
                    Decroche = voile != null && voile.Decroche,
                    Elan = effetElan != null,
                    ElanJusquIci = elanJusquIci,
                    ElanRestant = effetElan != null ? effetElan.GetRemaningTime() : 0f,
                    ElanDuree = effetElan != null ? effetElan.m_ttl : 0f,
                    AuSol = s.AuSol,
                    Mort = s.Mort,
                };
                Affichage.Annonces annonces = Affichage.QuoiDire(image, ref dejaDit);
                if (voile != null)
                {
                    voile.m_flashIcon = annonces.VoileClignote;
                }
                if (effetElan != null)
                {
                    effetElan.m_flashIcon = annonces.ElanClignote;
                }
                if (annonces.Decrochage)
                {
                    Dire(joueur, "$cyrivan_envol_decroche", "voile décrochée, endurance vide");
                }
                if (annonces.FinDElanProche)
                {
                    Dire(joueur, "$cyrivan_elan_bientot_fini", "élan bientôt fini, "
                        + image.ElanRestant.ToString("F0", CultureInfo.InvariantCulture) + " s");
                }
                if (annonces.ElanFini)
                {
                    Dire(joueur, "$cyrivan_elan_fini", "élan fini");
                }
            }
            catch (Exception e)
            {
                Envol.Erreur("les messages du vol", e);
            }
        }

        /// <summary>
        /// Shows the message in the top-left corner and also writes a plain description to the log.
        /// </summary>
        private void Dire(Player joueur, string cle, string pourJournal)
        {
            joueur.Message(MessageHud.MessageType.TopLeft, cle);
            Logger.LogInfo("Message du vol : " + pourJournal + ".");
        }

        /// <summary>
        /// HaveSeenTutorial is checked before AddKnownLocationName, so the log can tell a first
        /// summit from a repeat; errors are logged and ignored.
        /// </summary>
        private void PremierSommet(Player joueur, int rang)
        {
            try
            {
                string cle = Affichage.CleDuPremierSommet(rang);
                bool nouveau = !joueur.HaveSeenTutorial(cle);
                joueur.AddKnownLocationName(cle);
                Logger.LogInfo("Premier sommet du tremplin " + (rang + 1) + " : "
                    + (nouveau ? "titre affiché" : "déjà vu par ce personnage") + ".");
            }
            catch (Exception e)
            {
                Envol.Erreur("le titre du premier sommet", e);
            }
        }

        /// <summary>
        /// Collects everything the Vol helpers need in one snapshot; Piloter builds it once per
        /// frame and passes it along.
        /// </summary>
        private Situation SituationDe(Player joueur)
        {
            Vector3 position = joueur.transform.position;
            return new Situation
            {
                AuSol = joueur.IsOnGround(),
                DansLEau = joueur.IsSwimming(),
                Attache = joueur.IsAttached(),
                Mort = joueur.IsDead(),
                EnTeleportation = joueur.IsTeleporting(),
                Planeur = Envol.APlaneur(joueur),
                Bonus = Envol.AElan(joueur),
                HauteurAuDessusDuSol = Envol.HauteurSousLesPieds(joueur),
                Altitude = position.y,
                Endurance = joueur.GetStamina(),
            };
        }

        /// <summary>
        /// Looks up from the last ground collider to the nearest Tremplin, so any collider under a
        /// springboard's root counts as standing on it.
        /// </summary>
        private static Tremplin TremplinSous(Player joueur)
        {
            Collider sol = joueur.GetLastGroundCollider();
            return sol != null ? sol.GetComponentInParent<Tremplin>() : null;
        }

        /// <summary>
        /// Returns true only if a climb started. Swimming, attached or teleporting players are
        /// refused silently, and a blocked sky gets a message. Height, speed, ceiling and start
        /// factor are set on the effect after it is added, then momentum is given. The start speed
        /// from Ascension.VitesseLancee is computed only for the log line.
        /// </summary>
        private bool Decoller(Player joueur, Tremplin tremplin)
        {
            int rang = Mathf.Clamp(tremplin.Rang, 0, 2);
            SEMan effets = joueur.GetSEMan();
            if (joueur.IsSwimming() || joueur.IsAttached() || joueur.IsTeleporting())
            {
                return false;
            }
            string quoi;
            float toit = Envol.DistanceDuToit(joueur, Ascension.DegagementAuDepart, out quoi);
            if (!Ascension.DepartLibre(toit))
            {
                joueur.Message(MessageHud.MessageType.Center, "$cyrivan_envol_toit");
                Logger.LogInfo("Décollage refusé : tremplin " + (rang + 1) + ", " + quoi + " à "
                    + toit.ToString("F1", CultureInfo.InvariantCulture) + " m au-dessus de la tête.");
                return false;
            }
            // Any open sail is removed, and its ZDO value cleared, before the climb begins.
            effets.RemoveStatusEffect(HashPlaner, true);
            EcrireVoile(joueur, 0);
            SE_Ascension montee = effets.AddStatusEffect(HashAscension, true) as SE_Ascension;
            if (montee == null)
            {
                Logger.LogError("L'effet de montée n'a pas pu être donné : le tremplin ne fait rien.");
                return false;
            }
            montee.Hauteur = Hauteur(rang);
            montee.VitesseMax = Vitesse(rang);
            montee.Plafond = Envol.Reglages.Plafond;
            montee.Facteur = Envol.Reglages.FacteurDeDepart;
            monteeEnCours = montee;
            rangEnCours = rang;
            effets.AddStatusEffect(HashElan, true);
            AnnoncerLeDecollage(joueur, rang);
            joueur.Message(MessageHud.MessageType.Center, "$cyrivan_envol_decollage");
            float depart = Ascension.VitesseLancee(joueur.transform.position.y, joueur.transform.position.y,
                montee.Hauteur, montee.VitesseMax, montee.Facteur, montee.Plafond);
            Logger.LogInfo("Décollage : tremplin " + (rang + 1) + ", "
                + montee.Hauteur.ToString("F0", CultureInfo.InvariantCulture) + " m à "
                + montee.VitesseMax.ToString("F0", CultureInfo.InvariantCulture) + " m/s (départ à "
                + depart.ToString("F0", CultureInfo.InvariantCulture) + " m/s).");
            return true;
        }

        /// <summary>
        /// Does nothing if the effect cannot be added. Opening removes any landing protection, then
        /// records the time, publishes the sail kind and plays the opening sound.
        /// </summary>
        private void Ouvrir(Player joueur)
        {
            if (joueur.GetSEMan().AddStatusEffect(HashPlaner, true) == null)
            {
                return;
            }
            joueur.GetSEMan().RemoveStatusEffect(HashAtterrissage, true);
            ouvertA = Time.time;
            EcrireVoile(joueur, Envol.APlaneur(joueur) ? 2 : 1);
            JouerLaToile(joueur, true);
        }

        /// <summary>
        /// The closing sound plays only if a sail was actually open, but the ZDO value and
        /// fermeeIci are updated either way.
        /// </summary>
        private void Fermer(Player joueur)
        {
            bool ouverte = joueur.GetSEMan().HaveStatusEffect(HashPlaner);
            joueur.GetSEMan().RemoveStatusEffect(HashPlaner, true);
            EcrireVoile(joueur, 0);
            fermeeIci = true;
            if (ouverte)
            {
                JouerLaToile(joueur, false);
            }
        }

        /// <summary>
        /// False whenever the console, a text field, inventory, menu, map, trader or chat has
        /// focus, so typing a jump key there never opens or launches anything.
        /// </summary>
        internal static bool ClavierLibre()
        {
            return !Console.IsVisible() && !TextInput.IsVisible() && !InventoryGui.IsVisible() && !Menu.IsVisible()
                && !Minimap.IsOpen() && !StoreGui.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus());
        }

        /// <summary>
        /// GetButtonDown is true only on the frame of the press, so holding jump does not repeat.
        /// </summary>
        private static bool SautPresse()
        {
            return ClavierLibre() && (ZInput.GetButtonDown("Jump") || ZInput.GetButtonDown("JoyJump"));
        }

        /// <summary>
        /// Only the owner of the ZNetView writes, so a client never writes another player's value.
        /// </summary>
        private static void EcrireVoile(Player joueur, int voile)
        {
            ZNetView vue = joueur.GetComponent<ZNetView>();
            if (vue != null && vue.IsValid() && vue.IsOwner())
            {
                vue.GetZDO().Set(HashVoile, voile);
            }
        }

        /// <summary>
        /// For every player, reads the sail kind from the ZDO. For remote players, a change
        /// reported by Toile.Changement plays the cloth sound, and for the local player a nonzero
        /// value without the glide effect is reset to 0. An Aile component is added only when a
        /// sail must be shown, and an existing one gets Montrer(0) to hide it.
        /// </summary>
        private void MontrerLesVoiles()
        {
            foreach (Player autre in Player.GetAllPlayers())
            {
                if (autre == null) continue;
                ZNetView vue = autre.GetComponent<ZNetView>();
                int voile = vue != null && vue.IsValid() ? vue.GetZDO().GetInt(HashVoile, 0) : 0;
                if (autre != Player.m_localPlayer)
                {
                    try
                    {
                        int avantCela;
                        bool connu = voilesEntendues.TryGetValue(autre, out avantCela);
                        voilesEntendues[autre] = voile;
                        int changement = Toile.Changement(connu, avantCela, voile);
                        if (changement != 0)
                        {
                            JouerLaToile(autre, changement > 0);
                        }
                    }
                    catch (Exception e)
                    {
                        Envol.Erreur("la toile des autres joueurs", e);
                    }
                }
                if (autre == Player.m_localPlayer && !autre.GetSEMan().HaveStatusEffect(HashPlaner))
                {
                    if (voile != 0)
                    {
                        EcrireVoile(autre, 0);
                    }
                    voile = 0;
                }
                Aile aile = autre.GetComponent<Aile>();
                if (aile == null)
                {
                    if (voile == 0) continue;
                    aile = autre.gameObject.AddComponent<Aile>();
                }
                aile.Montrer(voile);
            }
            // Unity's overloaded == makes a destroyed Player equal null while the dictionary still
            // holds it. This finds departed players, who are removed after the loop because a
            // dictionary cannot change while it is enumerated.
            List<Player> partis = null;
            foreach (Player autre in voilesEntendues.Keys)
            {
                if (autre == null)
                {
                    if (partis == null) partis = new List<Player>();
                    partis.Add(autre);
                }
            }
            if (partis != null)
            {
                foreach (Player parti in partis)
                {
                    voilesEntendues.Remove(parti);
                }
            }
        }

        /// <summary>
        /// Increments the counter, publishes the encoded value and records it as seen for this
        /// player, then plays the bounce locally; errors affect only the sound.
        /// </summary>
        private void AnnoncerLeDecollage(Player joueur, int rang)
        {
            try
            {
                decollages++;
                int valeur = Sons.Ecrire(decollages, rang);
                ZNetView vue = joueur.GetComponent<ZNetView>();
                if (vue != null && vue.IsValid() && vue.IsOwner())
                {
                    vue.GetZDO().Set(HashDecollage, valeur);
                }
                decollagesVus[joueur] = valeur;
                JouerLeDecollage(joueur, rang, true);
            }
            catch (Exception e)
            {
                Envol.Erreur("les sons du décollage", e);
            }
        }

        /// <summary>
        /// Calls the player's landing delegate when one is set, so the game's own landing effects
        /// play. In water the point is lifted to the liquid surface so the splash appears there.
        /// </summary>
        private void Atterrir(Player joueur, bool dansLEau = false)
        {
            try
            {
                if (joueur.m_onLand == null)
                {
                    return;
                }
                Vector3 point = joueur.transform.position;
                if (dansLEau)
                {
                    point.y = joueur.GetLiquidLevel();
                }
                joueur.m_onLand(point);
                Logger.LogInfo(dansLEau
                    ? "Arrivée dans l'eau sous la voile : éclaboussure du jeu jouée."
                    : "Atterrissage sous la voile : bruit d'atterrissage du jeu joué.");
            }
            catch (Exception e)
            {
                Envol.Erreur("le bruit de l'atterrissage", e);
            }
        }

        /// <summary>
        /// A newly added landing effect is hidden, as this protection only covers the moment of
        /// contact; one that was already present keeps its visibility.
        /// </summary>
        private void ProtegerLeContact(Player joueur)
        {
            try
            {
                SEMan effets = joueur.GetSEMan();
                bool dejaLa = effets.HaveStatusEffect(HashAtterrissage);
                StatusEffect protection = effets.AddStatusEffect(HashAtterrissage, true);
                if (protection != null && !dejaLa)
                {
                    protection.m_hidden = true;
                }
                Logger.LogInfo("Contact au sol, voile refermée : protection d'un instant posée.");
            }
            catch (Exception e)
            {
                Envol.Erreur("la protection d'un contact bref", e);
            }
        }

        /// <summary>
        /// Gives other classes the configured height of a rank, clamped to 0..2, or the level
        /// default when the plugin has no instance.
        /// </summary>
        internal static float HauteurDuTremplin(int rang)
        {
            int borne = Mathf.Clamp(rang, 0, 2);
            if (Instance == null)
            {
                return Tremplins.Niveaux[borne].Hauteur;
            }
            return Instance.Hauteur(borne);
        }

        /// <summary>
        /// Records every player's takeoff value each poll and plays a bounce when
        /// Sons.NouveauDecollage reports a new one; the local player is skipped unless asked for,
        /// since AnnoncerLeDecollage already plays its own.
        /// </summary>
        private void EntendreLesDecollages(bool aussiLeJoueurLocal = false)
        {
            foreach (Player autre in Player.GetAllPlayers())
            {
                if (autre == null) continue;
                if (autre == Player.m_localPlayer && !aussiLeJoueurLocal) continue;
                ZNetView vue = autre.GetComponent<ZNetView>();
                if (vue == null || !vue.IsValid()) continue;
                int valeur = vue.GetZDO().GetInt(HashDecollage, 0);
                int vu;
                bool connu = decollagesVus.TryGetValue(autre, out vu);
                decollagesVus[autre] = valeur;
                if (Sons.NouveauDecollage(connu, vu, valeur))
                {
                    JouerLeDecollage(autre, Sons.Rang(valeur), false);
                }
            }
            List<Player> partis = null;
            foreach (Player autre in decollagesVus.Keys)
            {
                if (autre == null)
                {
                    if (partis == null) partis = new List<Player>();
                    partis.Add(autre);
                }
            }
            if (partis != null)
            {
                foreach (Player parti in partis)
                {
                    decollagesVus.Remove(parti);
                }
            }
        }

        /// <summary>
        /// Scales each bounce layer by the configured volume, skips silent ones and collects what
        /// played for a single log line. Rebond.SuitLeJoueur chooses whether the sound follows the
        /// player.
        /// </summary>
        private void JouerLeDecollage(Player joueur, int rang, bool local)
        {
            if (!sonsActifs.Value || GUIManager.IsHeadless())
            {
                return;
            }
            float volume = Sons.Reglage(volumeRebond.Value);
            List<string> joues = new List<string>();
            foreach (Sons.Son couche in Rebond.Couches(rang, Assemblage))
            {
                Sons.Son son = couche;
                son.Volume *= volume;
                if (son.Volume > 0f && Jouer(son, joueur, Rebond.SuitLeJoueur(local)))
                {
                    joues.Add(son.Nom + " " + son.Volume.ToString("F2", CultureInfo.InvariantCulture));
                }
            }
            Logger.LogInfo((local ? "Sons du décollage" : "Décollage d'un autre joueur entendu")
                + " : tremplin " + (rang + 1) + ", rebond "
                + (Assemblage == Rebond.Assemblage.Sobre ? "sobre" : "physique") + ", "
                + (joues.Count == 0 ? "aucun son joué" : string.Join(", ", joues)) + ".");
        }

        /// <summary>
        /// Plays the open or close sound on the player, opening at pitch 0.9; a volume of zero or
        /// less plays nothing.
        /// </summary>
        private void JouerLaToile(Player joueur, bool ouverte)
        {
            try
            {
                if (!sonsActifs.Value || GUIManager.IsHeadless())
                {
                    return;
                }
                float volume = (ouverte ? Toile.VolumeOuverture : Toile.VolumeFermeture) * Sons.Reglage(volumeToile.Value);
                if (volume <= 0f)
                {
                    return;
                }
                Jouer(new Sons.Son
                {
                    Nom = ouverte ? Toile.Ouverture : Toile.Fermeture,
                    Volume = volume,
                    Hauteur = ouverte ? 0.9f : 1f,
                }, joueur, true);
            }
            catch (Exception e)
            {
                Envol.Erreur("le son de la toile", e);
            }
        }

        // Joue un son du jeu sur le joueur, sans les autres effets de son prefab.
        private bool Jouer(Sons.Son son, Player joueur, bool monteAvecLui)
        {
            GameObject modele = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(son.Nom) : null;
            if (modele == null || modele.GetComponentInChildren<ZSFX>(true) == null)
            {
                if (sonsIntrouvables.Add(son.Nom))
                {
                    Logger.LogWarning("Son du jeu introuvable ou inutilisable : " + son.Nom + " (ce son reste muet, les autres jouent).");
                }
                return false;
            }
            // The sound starts one metre above the player's feet.
            Vector3 ou = joueur.transform.position + Vector3.up;
            GameObject attente = new GameObject("CyriVan son en attente");
            attente.SetActive(false);
            GameObject instance = UnityEngine.Object.Instantiate(modele, ou, Quaternion.identity, attente.transform);
            GarderLeSonSeul(instance);
            bool initCoupee = ZNetView.m_forceDisableInit;
            try
            {
                ZNetView.m_forceDisableInit = true;
                instance.transform.SetParent(monteAvecLui ? joueur.transform : null, true);
            }
            finally
            {
                ZNetView.m_forceDisableInit = initCoupee;
                UnityEngine.Object.Destroy(attente);
            }
            foreach (ZSFX effet in instance.GetComponentsInChildren<ZSFX>(true))
            {
                // Sons.Modificateur turns the wanted volume into a modifier relative to the
                // effect's own maximum, and captions are blanked so these sounds add no subtitles.
                effet.SetVolumeModifier(Sons.Modificateur(son.Volume, effet.m_maxVol));
                effet.SetPitchModifier(son.Hauteur);
                effet.m_closedCaptionToken = "";
                effet.m_secondaryCaptionToken = "";
            }
            UnityEngine.Object.Destroy(instance, 15f);
            return true;
        }

        /// <summary>
        /// Disables every behaviour, renderer and collider in the copy except the audio parts.
        /// AudioSource, ZSFX and ZNetView must be skipped before the Behaviour cast, or that cast
        /// would switch them off too.
        /// </summary>
        internal static void GarderLeSonSeul(GameObject objet)
        {
            foreach (Component composant in objet.GetComponentsInChildren<Component>(true))
            {
                if (composant == null || composant is Transform || composant is AudioSource
                    || composant is ZSFX || composant is ZNetView)
                {
                    continue;
                }
                Behaviour comportement = composant as Behaviour;
                if (comportement != null)
                {
                    comportement.enabled = false;
                    continue;
                }
                Renderer rendu = composant as Renderer;
                if (rendu != null)
                {
                    rendu.enabled = false;
                    continue;
                }
                Collider collision = composant as Collider;
                if (collision != null)
                {
                    collision.enabled = false;
                }
            }
        }

        /// <summary>
        /// Decides flight for sound purposes with VentDuVol.EnVol, passing the previous state, and
        /// restarts the music timer when flight begins. The wind volume follows speed and is
        /// smoothed, with the faster fade used when dead, in water or with sounds off. It also runs
        /// the rustles while gliding and the music once MusiqueDuVol.Jouer allows it.
        /// </summary>
        private void SonsDuVol(Player joueur)
        {
            SEMan effets = joueur.GetSEMan();
            bool plane = effets.HaveStatusEffect(HashPlaner);
            bool voleOuMonte = plane || effets.HaveStatusEffect(HashAscension);
            bool mort = joueur.IsDead();
            bool dansLEau = joueur.InWater();
            bool enVol = VentDuVol.EnVol(voleOuMonte, enVolPourLesSons, joueur.IsOnGround(), joueur.IsAttached(), dansLEau, mort);
            if (enVol && !enVolPourLesSons)
            {
                volDepuis = Time.time;
            }
            enVolPourLesSons = enVol;
            bool actifs = sonsActifs.Value;
            float vitesse = joueur.GetVelocity().magnitude;
            float voulu = enVol && actifs ? VentDuVol.Volume(vitesse) * Sons.Reglage(volumeVent.Value) : 0f;
            ventVolume = VentDuVol.Lisser(ventVolume, voulu, Time.deltaTime, mort || dansLEau || !actifs);
            JouerLeVent(ventVolume, VentDuVol.Hauteur(vitesse));
            if (plane && actifs)
            {
                Froisser(joueur, vitesse);
            }
            else
            {
                prochainFroissement = 0f;
            }
            Musique(MusiqueDuVol.Jouer(enVol && actifs && musiqueDeVol.Value, Time.time - volDepuis));
        }

        /// <summary>
        /// Resets the sound state, stops the wind and hands any flight music back to the game.
        /// </summary>
        private void CouperLesSonsDuVol()
        {
            ventVolume = 0f;
            enVolPourLesSons = false;
            prochainFroissement = 0f;
            if (vent != null && vent.isPlaying)
            {
                vent.Stop();
            }
            Musique(false);
        }

        /// <summary>
        /// Below 0.002 the wind is stopped rather than played almost silent; the source is created
        /// only once there is something to hear.
        /// </summary>
        private void JouerLeVent(float volume, float hauteur)
        {
            if (volume < 0.002f)
            {
                if (vent != null && vent.isPlaying)
                {
                    vent.Stop();
                }
                return;
            }
            if (vent == null && !CreerLeVent())
            {
                return;
            }
            vent.volume = volume;
            vent.pitch = hauteur;
            if (!vent.isPlaying)
            {
                vent.Play();
            }
        }

        /// <summary>
        /// Builds the looping, non-spatial wind source on the plugin object, so it survives a
        /// change of player. Its mixer group comes from the game sound or, failing that, the
        /// ambient mixer.
        /// </summary>
        private bool CreerLeVent()
        {
            if (ventIntrouvable)
            {
                return false;
            }
            AudioSource source;
            AudioClip clip = SonDuJeu(VentDuVol.Modele, VentDuVol.Boucle, out source);
            if (clip == null)
            {
                ventIntrouvable = true;
                Logger.LogWarning("Son du jeu introuvable ou inutilisable : " + VentDuVol.Modele + " (le vol reste sans vent).");
                return false;
            }
            GameObject objet = new GameObject("CyriVan Vent");
            objet.transform.SetParent(transform, false);
            vent = objet.AddComponent<AudioSource>();
            vent.clip = clip;
            vent.loop = true;
            vent.playOnAwake = false;
            vent.spatialBlend = 0f;
            vent.dopplerLevel = 0f;
            vent.outputAudioMixerGroup = source != null && source.outputAudioMixerGroup != null
                ? source.outputAudioMixerGroup
                : AudioMan.instance != null ? AudioMan.instance.m_ambientMixer : null;
            return true;
        }

        /// <summary>
        /// Returns the clip named nomDuClip from the prefab's ZSFX, or else its first non-null
        /// clip. A null name always gets the first clip, as SourceDeLaToile uses it just to obtain
        /// the AudioSource.
        /// </summary>
        private static AudioClip SonDuJeu(string nomDuModele, string nomDuClip, out AudioSource source)
        {
            source = null;
            GameObject modele = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(nomDuModele) : null;
            ZSFX effet = modele != null ? modele.GetComponentInChildren<ZSFX>(true) : null;
            if (effet == null || effet.m_audioClips == null)
            {
                return null;
            }
            source = effet.GetComponent<AudioSource>();
            AudioClip premier = null;
            foreach (AudioClip clip in effet.m_audioClips)
            {
                if (clip == null) continue;
                if (clip.name == nomDuClip)
                {
                    return clip;
                }
                if (premier == null)
                {
                    premier = clip;
                }
            }
            return premier;
        }

        /// <summary>
        /// Needs at least one loaded clip. Unity's integer Random.Range excludes its maximum, so
        /// the draw covers 0..n-1 on the first rustle and 0..n-2 afterwards before Toile.Suivant
        /// picks the index. The next delay is Toile.Intervalle times 0.85–1.15, so an interval of 2
        /// s gives 1.7–2.3 s.
        /// </summary>
        private void Froisser(Player joueur, float vitesse)
        {
            if (froissements.Count == 0)
            {
                return;
            }
            if (prochainFroissement == 0f)
            {
                prochainFroissement = Time.time + 0.5f;
                return;
            }
            if (Time.time < prochainFroissement)
            {
                return;
            }
            int nombre = froissements.Count;
            int suivant = Toile.Suivant(dernierFroissement,
                UnityEngine.Random.Range(0, dernierFroissement < 0 ? nombre : nombre - 1), nombre);
            dernierFroissement = suivant;
            float volume = Toile.VolumeDuFroissement(vitesse) * Sons.Reglage(volumeToile.Value);
            if (volume > 0f)
            {
                SourceDeLaToile(joueur).PlayOneShot(froissements[suivant], volume);
            }
            froissementsJoues++;
            prochainFroissement = Time.time + Toile.Intervalle(vitesse) * UnityEngine.Random.Range(0.85f, 1.15f);
        }

        /// <summary>
        /// Reuses the source while it is still parented to this player, and otherwise builds a new
        /// 3D one 1.6 m up, with linear falloff from 3 to 25 m and the mixer of the game's opening
        /// sound.
        /// </summary>
        private AudioSource SourceDeLaToile(Player joueur)
        {
            if (toile != null && toile.transform.parent == joueur.transform)
            {
                return toile;
            }
            GameObject objet = new GameObject("CyriVan Toile");
            objet.transform.SetParent(joueur.transform, false);
            objet.transform.localPosition = Vector3.up * 1.6f;
            toile = objet.AddComponent<AudioSource>();
            toile.playOnAwake = false;
            toile.spatialBlend = 1f;
            toile.dopplerLevel = 0f;
            toile.rolloffMode = AudioRolloffMode.Linear;
            toile.minDistance = 3f;
            toile.maxDistance = 25f;
            AudioSource source;
            SonDuJeu(Toile.Ouverture, null, out source);
            if (source != null)
            {
                toile.outputAudioMixerGroup = source.outputAudioMixerGroup;
            }
            return toile;
        }

        /// <summary>
        /// Stopping clears the refusal, so the next flight may try again, and does nothing more if
        /// no music of ours is set. While flying, MusiqueDuVol.Image decides whether to remove,
        /// yield, accept a refusal or set the sailing music, and its result becomes the new state.
        /// On stop, MusiqueDuVol.Retirer decides whether to clear the location music or leave it
        /// for the game to end.
        /// </summary>
        private void Musique(bool jouer)
        {
            if (!jouer)
            {
                musiqueRefusee = false;
            }
            if (!jouer && musiqueANous == null)
            {
                return;
            }
            MusicMan musique = MusicMan.instance;
            if (musique == null)
            {
                musiqueANous = null;
                return;
            }
            string deLieu = MusiqueDeLieu(musique);
            if (jouer)
            {
                string navigation = musique.GetSailingMusic();
                string jouee = MusiqueJouee(musique);
                bool evenement = RandEventSystem.instance != null && RandEventSystem.instance.GetMusicOverride() != null;
                MusiqueDuVol.Geste geste = MusiqueDuVol.Image(musiqueANous, musiqueRefusee, deLieu, jouee, navigation,
                    musique.m_lastLocationMusic, evenement);
                if (geste.Retirer)
                {
                    musique.LocationMusic(null);
                }
                if (geste.LaissePasser)
                {
                    Logger.LogInfo("Musique du vol : « " + musiqueANous + " » laisse passer "
                        + (evenement ? "la musique d'un événement" : "« " + jouee + " »") + " ; elle reviendra après.");
                }
                if (geste.Refus)
                {
                    Logger.LogInfo("Musique du vol : le jeu ne joue pas « " + musiqueANous
                        + " » (« Musique continue » décochée et déjà jouée il y a peu, ou finie) : laissée pour ce vol.");
                }
                if (geste.Poser)
                {
                    musique.LocationMusic(navigation);
                    if (musiqueANous != navigation)
                    {
                        Logger.LogInfo("Musique du vol : « " + navigation + " » posée.");
                    }
                }
                musiqueANous = geste.ANous;
                musiqueRefusee = geste.Refusee;
                return;
            }
            if (musiqueANous != null)
            {
                bool retiree = MusiqueDuVol.Retirer(deLieu, musiqueANous);
                if (retiree)
                {
                    musique.LocationMusic(null);
                }
                Logger.LogInfo("Musique du vol : « " + musiqueANous + " » "
                    + (retiree ? "retirée." : "laissée au jeu, qui l'arrête comme à la descente d'un bateau."));
                musiqueANous = null;
            }
        }

        /// <summary>
        /// Reads a private MusicMan field by reflection and throws if the field could not be found.
        /// </summary>
        private static string MusiqueDeLieu(MusicMan musique)
        {
            if (ChampMusiqueDeLieu == null)
            {
                throw new MissingFieldException("MusicMan", "m_locationMusic");
            }
            return ChampMusiqueDeLieu.GetValue(musique) as string;
        }

        /// <summary>
        /// Calls a private MusicMan method by reflection and throws if the method could not be
        /// found.
        /// </summary>
        internal static string MusiqueJouee(MusicMan musique)
        {
            if (MethodeMusiqueJouee == null)
            {
                throw new MissingMethodException("MusicMan", "GetCurrentMusic");
            }
            return MethodeMusiqueJouee.Invoke(musique, null) as string;
        }

        // Les froissements de toile : les fichiers catch_air_*.ogg à côté
        // du mod et dans son dossier « sons ».
        private IEnumerator ChargerLesFroissements()
        {
            // The file search sits in its own try because C# forbids yield return inside a try
            // that has a catch, so any error here just ends the coroutine. Files beside the plugin
            // and anywhere under "sons" are sorted by ordinal name, so the order is the same on
            // every run.
            string[] fichiers;
            try
            {
                string dossier = Path.GetDirectoryName(Info.Location);
                string sons = Path.Combine(dossier, "sons");
                List<string> trouves = new List<string>(Directory.GetFiles(dossier, "catch_air_*.ogg", SearchOption.TopDirectoryOnly));
                if (Directory.Exists(sons))
                {
                    trouves.AddRange(Directory.GetFiles(sons, "catch_air_*.ogg", SearchOption.AllDirectories));
                }
                fichiers = trouves.ToArray();
                Array.Sort(fichiers, StringComparer.Ordinal);
            }
            catch (Exception e)
            {
                Envol.Erreur("la recherche des froissements de toile", e);
                yield break;
            }
            foreach (string fichier in fichiers)
            {
                // new Uri(...).AbsoluteUri turns the disk path into a file URI for
                // UnityWebRequest; each file is awaited in turn, and one that fails is logged and
                // skipped.
                using (UnityWebRequest lecture = UnityWebRequestMultimedia.GetAudioClip(new Uri(fichier).AbsoluteUri, AudioType.OGGVORBIS))
                {
                    yield return lecture.SendWebRequest();
                    AudioClip clip = lecture.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(lecture) : null;
                    if (clip == null)
                    {
                        Logger.LogWarning("Froissement de toile illisible : " + Path.GetFileName(fichier) + " (" + lecture.error + ").");
                        continue;
                    }
                    // The clip takes the file's name without extension, which makes log entries
                    // readable.
                    clip.name = Path.GetFileNameWithoutExtension(fichier);
                    froissements.Add(clip);
                }
            }
            Logger.LogInfo("Toile du planeur : " + froissements.Count + " froissement(s) chargé(s)"
                + (fichiers.Length == 0 ? " (aucun fichier catch_air_*.ogg à côté du mod)" : "") + ".");
        }

        /// <summary>
        /// Registers French and English text for every key this file and the helper classes show;
        /// keys are given without the "$" that the item, piece and message fields put in front.
        /// </summary>
        private void Traduire()
        {
            CustomLocalization traductions = LocalizationManager.Instance.GetLocalization();
            traductions.AddTranslation("French", new Dictionary<string, string>
            {
                { "cyrivan_planeur", "Planeur" },
                { "cyrivan_planeur_description", "Un harnais et sa voile repliée. En l'air, la touche de saut l'ouvre ou la referme. Il vole là où tu regardes. Avancer pique et prend de la vitesse ; reculer redresse : tu remontes tant qu'il te reste de la vitesse, puis tu freines. Il coûte de l'endurance." },
                { "cyrivan_tremplin_bois", "Tremplin de bois" },
                { "cyrivan_tremplin_fer", "Tremplin de fer" },
                { "cyrivan_tremplin_flametal", "Tremplin de flammétal" },
                { "cyrivan_tremplin_bois_description", "Saute dessus : il te lance à cent mètres et te donne dix minutes d'élan." },
                { "cyrivan_tremplin_fer_description", "Saute dessus : il te lance à quatre cents mètres et te donne dix minutes d'élan." },
                { "cyrivan_tremplin_flametal_description", "Saute dessus : il te lance à mille cinq cents mètres et te donne dix minutes d'élan." },
                { "cyrivan_elan", "Élan du tremplin" },
                { "cyrivan_elan_aide", "Vol sans endurance, aucun dégât de chute, planeur plus rapide. Sans planeur, la touche de saut en l'air ouvre une voile de fortune." },
                { "cyrivan_planer", "Vol plané" },
                { "cyrivan_planer_aide", "Tu voles là où tu regardes. Avancer pique et prend de la vitesse, reculer remonte en la dépensant puis freine. La touche de saut referme la voile." },
                { "cyrivan_ascension", "Envol" },
                { "cyrivan_ascension_aide", "Le tremplin te porte vers le ciel." },
                { "cyrivan_atterrissage", "Atterrissage protégé" },
                { "cyrivan_atterrissage_aide", "Aucun dégât de chute jusqu'au sol." },
                { CleDecollage, "Envol !" },
                { "cyrivan_envol_toit", "Le ciel n'est pas dégagé au-dessus du tremplin" },
                { "cyrivan_envol_obstacle", "Un obstacle arrête la montée" },
                { "cyrivan_envol_refus", "La voile ne s'ouvre pas" },
                { "cyrivan_envol_decroche", "Plus d'endurance : la voile décroche" },
                { "cyrivan_elan_bientot_fini", "L'élan du tremplin s'achève dans trente secondes" },
                { "cyrivan_elan_fini", "L'élan du tremplin est fini" },
                { "cyrivan_premier_sommet_bois", "Premier envol" },
                { "cyrivan_premier_sommet_fer", "Au-dessus des forêts" },
                { "cyrivan_premier_sommet_flametal", "Le toit du monde" },
                { "cyrivan_visee_saute", "Saute dessus : envol de" },
                { "cyrivan_visee_ciel_bouche", "Ciel bouché au-dessus : il ne lancera sans doute pas" },
            });
            // Each refusal message entry is an array of key, French text and English text, read
            // here by index 0, 1 and 2.
            traductions.AddTranslation("French", Vol.MessagesDesRefus.Values.ToDictionary(m => m[0], m => m[1]));
            traductions.AddTranslation("English", Vol.MessagesDesRefus.Values.ToDictionary(m => m[0], m => m[2]));
            traductions.AddTranslation("English", new Dictionary<string, string>
            {
                { "cyrivan_planeur", "Glider" },
                { "cyrivan_planeur_description", "A harness and its folded sail. In the air, the jump key opens or closes it. It flies where you look. Forward dives and gains speed; backward pulls up: you climb while that speed lasts, then you brake. It costs stamina." },
                { "cyrivan_tremplin_bois", "Wooden springboard" },
                { "cyrivan_tremplin_fer", "Iron springboard" },
                { "cyrivan_tremplin_flametal", "Flametal springboard" },
                { "cyrivan_tremplin_bois_description", "Jump on it: it throws you a hundred meters up and gives you ten minutes of momentum." },
                { "cyrivan_tremplin_fer_description", "Jump on it: it throws you four hundred meters up and gives you ten minutes of momentum." },
                { "cyrivan_tremplin_flametal_description", "Jump on it: it throws you fifteen hundred meters up and gives you ten minutes of momentum." },
                { "cyrivan_elan", "Springboard momentum" },
                { "cyrivan_elan_aide", "Flight without stamina, no fall damage, faster glider. Without a glider, the jump key in the air opens a makeshift sail." },
                { "cyrivan_planer", "Gliding" },
                { "cyrivan_planer_aide", "You fly where you look. Forward dives and gains speed, backward climbs by spending it, then brakes. The jump key closes the sail." },
                { "cyrivan_ascension", "Lift-off" },
                { "cyrivan_ascension_aide", "The springboard carries you to the sky." },
                { "cyrivan_atterrissage", "Protected landing" },
                { "cyrivan_atterrissage_aide", "No fall damage until you reach the ground." },
                { CleDecollage, "Lift-off!" },
                { "cyrivan_envol_toit", "The sky is not clear above the springboard" },
                { "cyrivan_envol_obstacle", "Something overhead stops the lift-off" },
                { "cyrivan_envol_refus", "The sail will not open" },
                { "cyrivan_envol_decroche", "Out of stamina: the sail stalls" },
                { "cyrivan_elan_bientot_fini", "Springboard momentum ends in thirty seconds" },
                { "cyrivan_elan_fini", "Springboard momentum is over" },
                { "cyrivan_premier_sommet_bois", "First flight" },
                { "cyrivan_premier_sommet_fer", "Above the forests" },
                { "cyrivan_premier_sommet_flametal", "Roof of the world" },
                { "cyrivan_visee_saute", "Jump on it: lift of" },
                { "cyrivan_visee_ciel_bouche", "Sky blocked above: it will most likely not launch" },
            });
        }
    }
}
