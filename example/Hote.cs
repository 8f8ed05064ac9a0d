// L'hôte d'exemple : il tient le rôle du jeu autour du mod. Il bâtit le monde, charge le mod
// par le chargeur, annonce les prefabs du jeu, pose le joueur au sol, puis joue les commandes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using EnvolCyriVan;
using Jotunn.Managers;
using UnityEngine;

namespace Exemple
{
    public class Hote
    {
        /// <summary>
        /// Parsing with the invariant culture makes "1.5" read the same on every machine; "1,5"
        /// gives a FormatException, which Executer reports as an unreadable number.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly List<Transform> tremplins = new List<Transform>();
        /// <summary>
        /// The second player. The first Autre command spawns it, and every later one reuses it.
        /// </summary>
        private Player autre;

        public Plugin Mod { get; }

        public Hote(string dossier)
        {
            // The world is built before the plugin is loaded. The vanilla-prefabs event is then
            // raised a single time, so only handlers the plugin subscribed while loading receive
            // it.
            Monde.Creer();
            Mod = Chargeur.Charger<Plugin>(dossier);
            PrefabManager.AnnoncerLesPrefabsDuJeu();
            Monde.Apparaitre(Vector3.zero, true);
            Moteur.Image();
        }

        private static Player Joueur => Player.m_localPlayer;

        public void Executer(string ligne)
        {
            // A null separator array splits on any whitespace, and empty entries are dropped. Runs
            // of spaces count once, and a blank line returns here without being echoed.
            string[] mots = ligne.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (mots.Length == 0) return;
            Sortie.Ecrire("> " + ligne.Trim());
            // Each caught type has one usual cause: FormatException comes from Nombre or a setting
            // value, IndexOutOfRangeException from a missing word m[i], and KeyNotFoundException
            // from the settings indexer. Any other exception leaves Executer.
            try
            {
                Jouer(mots);
            }
            catch (FormatException)
            {
                Sortie.Ecrire("Nombre illisible : " + ligne.Trim());
            }
            catch (IndexOutOfRangeException)
            {
                Sortie.Ecrire("Il manque une valeur : " + ligne.Trim());
            }
            catch (KeyNotFoundException)
            {
                Sortie.Ecrire("Réglage inconnu : " + ligne.Trim());
            }
        }

        private static float Nombre(string texte) => float.Parse(texte, Inv);

        private void Jouer(string[] m)
        {
            switch (m[0])
            {
                // Seconds are rounded to whole 0.02 s frames: "attendre 1" runs 50 frames, and
                // "attendre 0.005" runs none.
                case "attendre": Moteur.Attendre(Nombre(m[1])); break;
                case "appuyer": ZInput.Appuyer(m[1]); Moteur.Image(); break;
                case "tenir":
                    // The duration is parsed before the key goes down, so a bad number aborts the
                    // command without leaving the key held.
                    float duree = Nombre(m[2]);
                    ZInput.Tenir(m[1], true);
                    Moteur.Attendre(duree);
                    ZInput.Tenir(m[1], false);
                    break;
                case "regarder": GameCamera.instance.transform.rotation = Quaternion.Euler(0f, Nombre(m[1]), 0f); break;
                case "tremplin": Tremplin((int)Nombre(m[1])); break;
                case "toit": Toit(Nombre(m[1])); break;
                case "equiper": Equiper(); break;
                case "endurance": Joueur.m_stamina = Nombre(m[1]); break;
                case "eau": Monde.NiveauDeLEau = Nombre(m[1]); break;
                case "apparaitre": Apparaitre(Nombre(m[1])); break;
                case "langue": Localization.instance.SetLanguage(m[1]); break;
                case "reglage": Regler(m); break;
                case "autre": Autre(m[1], (int)Nombre(m[2])); break;
                case "lieu": MusicMan.instance.LocationMusic(m.Length > 1 ? string.Join(" ", m.Skip(1)) : null); break;
                case "viser": Viser(); break;
                case "menu": Menu(); break;
                case "etat": Etat(); break;
                default: Sortie.Ecrire("Commande inconnue : " + m[0]); break;
            }
        }

        // Un tremplin de la table du marteau posé au sol sous le joueur, qui se tient dessus.
        private void Tremplin(int rang)
        {
            List<GameObject> pieces = PrefabManager.Instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces;
            // Ranks outside 0..Count-1 are refused before any object is made; with an empty table,
            // every rank is refused.
            if (rang < 0 || rang >= pieces.Count)
            {
                Sortie.Ecrire("Pas de tremplin de rang " + rang + ".");
                return;
            }
            Vector3 sol = Joueur.transform.position;
            GameObject tremplin = UnityEngine.Object.Instantiate(pieces[rang], sol, Quaternion.identity, null);
            tremplins.Add(tremplin.transform);
            // A 10 m ray is cast down from 5 m above the old feet, on the piece layer only. It
            // finds the ramp's top and lifts the player onto it; if nothing is hit, the player
            // stays put.
            if (Physics.Raycast(sol + Vector3.up * 5f, Vector3.down, out RaycastHit dessus, 10f, LayerMask.GetMask("piece"), QueryTriggerInteraction.Ignore))
                Joueur.transform.position = dessus.point;
            Moteur.Image();
            Sortie.Ecrire("Construit : " + Localization.instance.Localize(pieces[rang].GetComponent<Piece>().m_name) + ".");
        }

        private void Toit(float hauteur)
        {
            GameObject toit = new GameObject("toit") { layer = LayerMask.NameToLayer("static_solid") };
            // The slab is 0.3 m thick and centred hauteur + 0.15 above the top of the head, so its
            // underside lies exactly hauteur above it. For "toit 1", the centre is at 1.15 m and
            // the underside at 1.0 m.
            toit.transform.position = Joueur.GetTopPoint() + Vector3.up * (hauteur + 0.15f);
            toit.AddComponent<BoxCollider>().size = new Vector3(6f, 0.3f, 6f);
        }

        // Le planeur, fabriqué d'après sa recette, porté.
        private void Equiper()
        {
            Recipe recette = ObjectDB.instance.m_recipes.FirstOrDefault();
            if (recette == null)
            {
                Sortie.Ecrire("Aucune recette à fabriquer.");
                return;
            }
            // The item is built straight from the prefab of the first recipe, with no resources
            // spent. It is marked as worn only by setting m_equipped.
            ItemDrop.ItemData planeur = new ItemDrop.ItemData { m_shared = recette.m_item.m_itemData.m_shared, m_dropPrefab = recette.m_item.gameObject, m_equipped = true };
            Joueur.GetInventory().m_inventory.Add(planeur);
            Sortie.Ecrire("Fabriqué et porté : " + Localization.instance.Localize(planeur.m_shared.m_name) + ".");
        }

        // Un nouveau personnage, si haut au-dessus du sol, avec le même profil et les mêmes affaires.
        private void Apparaitre(float hauteur)
        {
            Player ancien = Joueur;
            Vector3 ou = ancien.transform.position;
            UnityEngine.Object.DestroyImmediate(ancien.gameObject);
            // Only x and z of the old position are kept; the new y is hauteur taken as a world
            // height, not as a distance above the ground.
            Player neuf = Monde.Apparaitre(new Vector3(ou.x, hauteur, ou.z), true);
            neuf.m_inventory = ancien.m_inventory;
            neuf.m_knownTexts = ancien.m_knownTexts;
        }

        private void Regler(string[] m)
        {
            // The last two words are the key and the value, and all words between form the
            // section. "reglage Vol libre Vitesse 3" sets key Vitesse in section "Vol libre" to
            // "3"; with three words, the section is empty.
            string section = string.Join(" ", m.Skip(1).Take(m.Length - 3));
            // An unknown section or key throws KeyNotFoundException. Text that does not convert to
            // the entry's type throws FormatException. Executer reports both.
            Mod.Config[section, m[m.Length - 2]].SetSerializedValue(m[m.Length - 1]);
        }

        // Un autre joueur, à dix mètres, dont le réseau apporte cette valeur.
        private void Autre(string quoi, int valeur)
        {
            if (autre == null)
            {
                // On the first call only, the other player is placed 10 m along x and dropped onto
                // the ground found by AuSol; with no ground there, its height becomes negative
                // infinity.
                Vector3 pres = Joueur.transform.position + new Vector3(10f, 0f, 0f);
                autre = Monde.Apparaitre(new Vector3(pres.x, AuSol(pres), pres.z), false);
            }
            // Only "voile" and "decollage" name a key. The value is written into the other
            // player's ZDO under the key's stable hash, as network data would arrive.
            string cle = quoi == "voile" ? Plugin.CleVoile : quoi == "decollage" ? Plugin.CleDecollage : null;
            if (cle == null) Sortie.Ecrire("Valeur inconnue : " + quoi);
            else autre.GetComponent<ZNetView>().GetZDO().Set(cle.GetStableHashCode(), valeur);
        }

        private void Viser()
        {
            // Squared distance gives the same order as distance without a square root. Ramps that
            // now compare equal to null are left out.
            Transform proche = tremplins.Where(t => t != null)
                .OrderBy(t => (t.position - Joueur.transform.position).sqrMagnitude).FirstOrDefault();
            Hoverable cible = proche != null ? proche.GetComponent<Hoverable>() : null;
            if (cible == null) Sortie.Ecrire("Aucun tremplin en vue.");
            else Sortie.Ecrire("Visé : " + cible.GetHoverName() + " | " + cible.GetHoverText().Replace("\n", " | "));
        }

        private void Menu()
        {
            foreach (GameObject piece in PrefabManager.Instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces)
            {
                Piece p = piece.GetComponent<Piece>();
                Sortie.Ecrire("Marteau : " + Texte(p.m_name) + " (" + p.m_craftingStation + ") : " + Besoins(p.m_resources));
            }
            foreach (Recipe recette in ObjectDB.instance.m_recipes)
                Sortie.Ecrire("Recette : " + Texte(recette.m_item.m_itemData.m_shared.m_name) + " (" + recette.m_craftingStation + ") : " + Besoins(recette.m_resources));
        }

        private static string Texte(string cle) => Localization.instance.Localize(cle);

        /// <summary>
        /// Each need reads as an item name and an amount, with "?" standing for an unresolved item;
        /// two needs might read "Wood 10, ? 2".
        /// </summary>
        private static string Besoins(Piece.Requirement[] besoins)
            => string.Join(", ", besoins.Select(b => (b.m_resItem != null ? b.m_resItem.name : "?") + " " + b.m_amount));

        // La hauteur du sol sous ce point, ou moins l'infini.
        private static float AuSol(Vector3 point)
        {
            // The ray starts 1 m above the point, so ground lying exactly at the point is still
            // hit. It reaches 5000 m down and ignores triggers.
            int solides = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");
            return Physics.Raycast(point + Vector3.up, Vector3.down, out RaycastHit sol, 5000f, solides, QueryTriggerInteraction.Ignore)
                ? sol.point.y : float.NegativeInfinity;
        }

        private void Etat()
        {
            Player j = Joueur;
            Sortie.Ecrire(string.Format(Inv, "État : hauteur {0:F1} m, au-dessus du sol {1:F1} m, vitesse {2:F1} m/s, endurance {3:F0}, santé {4:F0}",
                j.transform.position.y, j.transform.position.y - AuSol(j.transform.position), j.GetVelocity().magnitude, j.GetStamina(), j.m_health));
            Sortie.Ecrire("Effets : " + string.Join(", ", j.GetSEMan().GetStatusEffects().Select(e => Texte(e.m_name) + " (" + e.GetIconText() + ")")));
            Sortie.Ecrire("Voiles montrées : " + string.Join(", ", Player.GetAllPlayers().Where(p => p.transform.Find("cyrivan_voile") != null).Select(p => p.name)));
            Sortie.Ecrire("Musique : " + MusicMan.instance.Entendue);
        }
    }
}
