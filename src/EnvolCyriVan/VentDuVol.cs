using System;

namespace EnvolCyriVan
{
    /// <summary>
    /// Le souffle autour du joueur en vol : silencieux sous Seuil, plein à Plein,
    /// lissé dans le temps.
    /// </summary>
    public static class VentDuVol
    {
        public const string Modele = "vfx_frozenking_death";

        public const string Boucle = "Wind_RushingStormLoop";

        /// <summary>
        /// The wind is silent up to speed 8 and full from speed 120.
        /// </summary>
        public const float Seuil = 8f;
        public const float Plein = 120f;
        public const float VolumeMax = 0.7f;
        /// <summary>
        /// An exponent below 1 makes the volume rise fast just past the threshold. At speed 64,
        /// part = (64 − 8) / 112 = 0.5, giving 0.7 × 0.5^0.6 ≈ 0.46.
        /// </summary>
        private const float Courbe = 0.6f;

        // La vitesse saute quand l'élan prend ou se termine : le volume suit en
        // exponentielles de temps, sinon le souffle claquerait comme un interrupteur.
        private const float SecondesPourMonter = 0.15f;
        /// <summary>
        /// Fading out takes longer than swelling, so the wind lingers after a burst.
        /// </summary>
        private const float SecondesPourDescendre = 0.8f;

        private static float VitesseLisible(float vitesse)
        {
            // NaN, infinite or negative speeds count as standing still.
            return float.IsNaN(vitesse) || float.IsInfinity(vitesse) || vitesse < 0f ? 0f : vitesse;
        }

        /// <summary>0 sous le seuil, puis une loi de puissance vers VolumeMax.</summary>
        public static float Volume(float vitesse)
        {
            var v = VitesseLisible(vitesse);
            if (v <= Seuil) return 0f;
            var part = Math.Min(1f, (v - Seuil) / (Plein - Seuil));
            return VolumeMax * (float)Math.Pow(part, Courbe);
        }

        /// <summary>0.85 à l'arrêt, 1.2 à pleine allure.</summary>
        public static float Hauteur(float vitesse)
        {
            // At speed 60, the pitch is 0.85 + 0.35 × 0.5 = 1.025. Past 120, it stays at 1.2.
            return 0.85f + 0.35f * Math.Min(1f, VitesseLisible(vitesse) / Plein);
        }

        /// <summary>
        /// Exponentielle de temps vers la cible. `coupure` vide d'un coup le niveau
        /// déjà entendu.
        /// </summary>
        public static float Lisser(float actuel, float cible, float dt, bool coupure = false)
        {
            if (coupure) return 0f;
            if (!Nombre.Fini(actuel)) actuel = 0f;
            if (!Nombre.Fini(cible)) cible = 0f;
            // A negative or non-finite dt leaves the level unchanged, because part becomes 0.
            var ecart = Nombre.Fini(dt) ? Math.Max(0f, dt) : 0f;
            var secondes = cible > actuel ? SecondesPourMonter : SecondesPourDescendre;
            // Rising over dt = 0.15 s covers 1 − e⁻¹ ≈ 63% of the gap to the target.
            var part = 1f - (float)Math.Exp(-ecart / secondes);
            return actuel + (cible - actuel) * part;
        }

        /// <summary>
        /// Le souffle ne porte ni au sol, ni attaché, ni dans l'eau, ni mort.
        /// </summary>
        public static bool EnVol(bool voileOuMontee, bool volaitDeja, bool auSol, bool attache, bool dansLEau, bool mort)
        {
            // Any blocking state wins over the flight flags.
            if (auSol || attache || dansLEau || mort) return false;
            return voileOuMontee || volaitDeja;
        }
    }
}
