/*
 * Contains two scene components: Tremplin answers the game's hover queries for a placed launch
 * pad, and Aile owns the sail model shown on a character.
 */
using System;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EnvolCyriVan
{
    public class Tremplin : MonoBehaviour, Hoverable
    {
        public int Rang;
        /// <summary>
        /// Holds the last result of the open-sky check, assumed clear until the first measurement.
        /// </summary>
        private bool cielLibre = true;
        private float prochaineMesure;

        public string GetHoverText()
        {
            try
            {
                // The sky check runs at most once per half second, and the cached result is shown
                // between checks.
                if (Time.time >= this.prochaineMesure)
                {
                    this.prochaineMesure = Time.time + 0.5f;
                    this.cielLibre = Envol.CielLibreAuDessus(this.transform);
                }

                return Localization.instance.Localize(Affichage.Visee(this.Rang, Plugin.HauteurDuTremplin(this.Rang), this.cielLibre, Envol.Reglages.Plafond - this.transform.position.y));
            }
            catch (Exception e)
            {
                Envol.Erreur("le texte du tremplin visé", e);
                return "";
            }
        }

        public string GetHoverName()
        {
            // Rang is clamped to 0..2 before indexing the levels, so an out-of-range value names
            // the nearest level.
            return Localization.instance.Localize("$cyrivan_tremplin_" + Tremplins.Niveaux[Mathf.Clamp(this.Rang, 0, 2)].Nom.ToLowerInvariant());
        }

        public float GetHoverOffset() => 0f;
    }

    /// <summary>
    ///   <para>La voile déployée</para>
    /// </summary>
    public class Aile : MonoBehaviour
    {
        private GameObject voile;
        /// <summary>
        /// The kind currently shown; 0 means none, which is also the starting value.
        /// </summary>
        private int montree;

        public void Montrer(int sorte)
        {
            // Asking again for the kind already shown does nothing, so repeated calls do not
            // rebuild the model.
            if (sorte == this.montree) return;
            this.montree = sorte;

            if (this.voile != null) Object.Destroy(this.voile);
            this.voile = null;
            if (sorte == 0) return;

            this.voile = Plugin.FabriquerUneVoile(sorte);
            if (this.voile == null) return;
            this.voile.transform.SetParent(this.transform, false);
            this.voile.transform.localPosition = new Vector3(0f, 2.55f, 0.1f);
            this.voile.transform.localRotation = Quaternion.Euler(-8f, 0f, 0f);
        }

        private void OnDestroy()
        {
            // The sail is a separate object, so it is destroyed explicitly along with its holder.
            if (this.voile != null) Object.Destroy(this.voile);
        }
    }
}
