using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EnvolCyriVan
{
    // Ce que le vol demande au jeu : pesanteur, toits, sol, équipement, regard
    // et commandes du joueur.
    internal static class Envol
    {
        private static int couchesDuToit;
        public static readonly ReglagesVol Reglages = ReglagesVol.ParDefaut();

        private static readonly System.Collections.Generic.HashSet<string> erreursDites = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Errors are keyed by the step name only, so a second, different exception from the same
        /// step is never written.
        /// </summary>
        public static void Erreur(string geste, System.Exception e)
        {
            if (erreursDites.Add(geste))
                Plugin.EcrireUneErreur("Erreur dans " + geste + " (écrite une seule fois) : " + e);
        }

        // La vitesse que la pesanteur retire en un pas.
        public static float Pesanteur(float dt)
        {
            return -UnityEngine.Physics.gravity.y * dt;
        }

        // Distance à laquelle le dessus de la tête du joueur couperait la tôle
        // (juste le matériau, ni végétation, ni joueurs…), avec un rangement des
        // couches pour que raycast et balayage ne puissent pas se désaccorder.
        public static float DistanceDuToit(Character personnage, float portee)
        {
            return DistanceDuToit(personnage, portee, out _);
        }

        public static float DistanceDuToit(Character personnage, float portee, out string quoi)
        {
            quoi = null;
            // Zero means the mask is not built yet; the three methods share this lazy build and
            // the same layer list.
            if (couchesDuToit == 0)
                couchesDuToit = UnityEngine.LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");
            float rayon = personnage.GetRadius() * 0.9f;
            UnityEngine.Vector3 tete = personnage.GetCenterPoint();
            float sommet = personnage.GetTopPoint().y;
            // La boule démarre à la tête, plus ce qu'elle gagnera d'ici la fin du pas.
            float longueur = UnityEngine.Mathf.Max(0f, sommet - tete.y - rayon) + portee;
            UnityEngine.RaycastHit coup;
            if (!UnityEngine.Physics.SphereCast(tete, rayon, UnityEngine.Vector3.up, out coup, longueur, couchesDuToit, UnityEngine.QueryTriggerInteraction.Ignore))
                return float.PositiveInfinity;
            UnityEngine.Transform racine = coup.collider.transform.root;
            quoi = racine.name.Replace("(Clone)", "") + (racine != coup.collider.transform ? " / " + coup.collider.name : "") + ", couche " + UnityEngine.LayerMask.LayerToName(coup.collider.gameObject.layer);
            // Converts the hit back to the gap between the head top and the roof; zero when
            // already touching.
            return UnityEngine.Mathf.Max(0f, tete.y + rayon + coup.distance - sommet);
        }

        // Distance au sol juste sous les pieds, en ligne droite (Physics.Raycast,
        // pas SphereCast, avec la même liste de couches que DistanceDuToit pour la tête).
        public static float HauteurSousLesPieds(Character personnage)
        {
            if (couchesDuToit == 0)
                couchesDuToit = UnityEngine.LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");
            UnityEngine.RaycastHit coup;
            if (!UnityEngine.Physics.Raycast(personnage.GetCenterPoint(), UnityEngine.Vector3.down, out coup, 3000f,
                    couchesDuToit, UnityEngine.QueryTriggerInteraction.Ignore))
                return float.PositiveInfinity;
            // Measured from the feet position, not the ray start; infinity when nothing is hit
            // within 3000.
            return UnityEngine.Mathf.Max(0f, personnage.transform.position.y - coup.point.y);
        }

        public static bool CielLibreAuDessus(UnityEngine.Transform tremplin)
        {
            if (couchesDuToit == 0)
                couchesDuToit = UnityEngine.LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");
            // Sur l'axe du tremplin, à la hauteur où la tête du joueur montera, une
            // petite boule balayée vers le haut dit si rien d'autre que le tremplin ne gêne.
            float tete = 2.2f;
            float toit = Ascension.DegagementAuDepart;
            UnityEngine.RaycastHit[] coups = UnityEngine.Physics.SphereCastAll(
                tremplin.position + UnityEngine.Vector3.up * tete, 0.35f, UnityEngine.Vector3.up, toit,
                couchesDuToit, UnityEngine.QueryTriggerInteraction.Ignore);
            foreach (UnityEngine.RaycastHit coup in coups)
                if (coup.collider != null && !coup.collider.transform.IsChildOf(tremplin)) return false;
            return true;
        }

        // La hauteur de chute repart toujours de zéro
        private static readonly HarmonyLib.AccessTools.FieldRef<Character, float> AltitudeMax = HarmonyLib.AccessTools.FieldRefAccess<Character, float>("m_maxAirAltitude");

        public static void OublierLaChute(Character personnage)
        {
            // Resetting the peak to the current height each step makes the game measure any later
            // fall from here only.
            AltitudeMax(personnage) = personnage.transform.position.y;
        }

        public static bool APlaneur(Player joueur)
        {
            // Un objet équipé dont le dropPrefab est le planeur.
            foreach (ItemDrop.ItemData item in joueur.GetInventory().GetEquippedItems())
                if (item.m_dropPrefab != null && item.m_dropPrefab.name == Plugin.NomDuPlaneur)
                    return true;
            return false;
        }

        public static bool AElan(Character personnage)
        {
            return personnage.GetSEMan().HaveStatusEffect(Plugin.HashElan);
        }

        // Là où la caméra regarde, à plat — ou le corps, au cas où
        public static float CapVoulu(Player joueur)
        {
            UnityEngine.Vector3 regard = GameCamera.instance != null ? GameCamera.instance.transform.forward : joueur.transform.forward;
            regard.y = 0f;
            if (regard.sqrMagnitude < 0.0001f)
                regard = joueur.transform.forward;
            // Degrees clockwise from world north, kept in 0 to 360.
            return UnityEngine.Mathf.Repeat(UnityEngine.Mathf.Atan2(regard.x, regard.z) * UnityEngine.Mathf.Rad2Deg, 360f);
        }

        // Avant/Arrière au clavier, le stick gauche à la manette.
        public static Commande CommandeDuJoueur()
        {
            if (!Plugin.ClavierLibre())
                return Commande.Aucune;
            float gauche = ZInput.GetJoyLeftStickY();
            // Forward wins when both are held; the stick needs more than half travel.
            if (ZInput.GetButton("Forward") || gauche < -0.5f) return Commande.Piquer;
            if (ZInput.GetButton("Backward") || gauche > 0.5f) return Commande.Freiner;
            return Commande.Aucune;
        }
    }
}
