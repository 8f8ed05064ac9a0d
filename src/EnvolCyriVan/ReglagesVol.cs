/*
 * Holds the tunable flight values as plain public fields, with speeds in metres per second, which
 * the Vol functions read.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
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
    public sealed class ReglagesVol
    {
        /// <summary>
        /// Each call returns a separate instance, so changing one set of values leaves the others
        /// untouched.
        /// </summary>
        public static ReglagesVol ParDefaut() => new ReglagesVol();
        /// <summary>
        ///   <para>Vitesse par rapport à l'air visée avec le planeur ouvert, en mètres par seconde</para>
        /// </summary>
        public float Avant = 14f;
        /// <summary>
        ///   <para>Vitesse de chute visée avec le planeur ouvert, en mètres par seconde</para>
        /// </summary>
        public float Chute = 2.5f;
        /// <summary>
        /// Dive multipliers for the forward and fall targets. With the defaults, a glider aims at
        /// 21 forward and 7.5 down.
        /// </summary>
        public float FacteurPiqueAvant = 1.5f;
        public float FacteurPiqueChute = 3f;
        /// <summary>
        /// Brake multipliers. With the defaults, a glider aims at 5.6 forward and 1.75 down.
        /// </summary>
        public float FacteurFreinAvant = 0.4f;
        public float FacteurFreinChute = 0.7f;
        public float FacteurBonus = 1.8f;
        public float AvantSimple = 12f;
        public float ChuteSimple = 4f;
        public float AvantDecrochage = 6f;
        public float ChuteDecrochage = 7f;
        public float EnduranceParSeconde = 3f;
        /// <summary>
        /// The stamina needed to open the sail and to recover from a stall.
        /// </summary>
        public float EnduranceMin = 10f;
        public float HauteurMin = 3f;
        public float Virage = 90f;
        public float Acceleration = 10f;
        public float Freinage = 30f;
        public float Plafond = 2400f;
        public float DureeBonus = 600f;
        public float FacteurDeDepart = 2.5f;
        /// <summary>
        /// When false, Vol.PasDElan skips the momentum model and speeds simply chase their targets.
        /// </summary>
        public bool VitesseQuiSeGagne = true;
        public float VitesseMaxPlaneur = 35f;
        public float VitesseMaxElan = 50f;
        public float VitesseMaxSimple = 25f;
        public float ChutePique = 17.5f;
        /// <summary>
        /// The fraction of lost forward energy that becomes climb when braking, and of excess fall
        /// that becomes forward speed when diving.
        /// </summary>
        public float Rendement = 0.8f;
        public float TempsDeRetour = 6f;
        public float Cabrer = 6f;
        public float MonteeMax = 15f;
    }
}
