using System;

namespace EnvolCyriVan
{
    /// <summary>
    /// La voile du planeur : le claquement d'ouverture, le son de fermeture,
    /// et le froissement dont le rythme et le volume suivent la vitesse.
    /// </summary>
    public static class Toile
    {
        public const string Ouverture = "sfx_vulture_wing_flap";

        public const string Fermeture = "sfx_equip";

        public const float VolumeOuverture = 0.65f;
        public const float VolumeFermeture = 0.4f;

        // En dessous de Lent, la toile bat au rythme le plus lent ; au-dessus de Rapide, au plus vite.
        private const float Lent = 12f;
        private const float Rapide = 50f;

        private static float Part(float vitesse)
        {
            if (float.IsNaN(vitesse) || float.IsInfinity(vitesse)) return 0f;
            // At speed 31, part = (31 − 12) / 38 = 0.5, giving an interval of 1.1 s and a volume
            // of 0.375.
            return Math.Max(0f, Math.Min(1f, (vitesse - Lent) / (Rapide - Lent)));
        }

        /// <summary>1.6 s au repos, 0.6 s à pleine allure.</summary>
        public static float Intervalle(float vitesse)
        {
            return 1.6f - 1.0f * Part(vitesse);
        }

        /// <summary>0.2 au repos, 0.55 à pleine allure.</summary>
        public static float VolumeDuFroissement(float vitesse)
        {
            return 0.2f + 0.35f * Part(vitesse);
        }

        /// <summary>Tire une variante sans répéter celle qu'on vient de jouer.</summary>
        public static int Suivant(int dernier, int tirage, int nombre)
        {
            if (nombre <= 1) return 0;
            // With no valid previous variant, any variant may come out.
            if (dernier < 0 || dernier >= nombre) return Math.Max(0, Math.Min(nombre - 1, tirage));
            var d = Math.Max(0, Math.Min(nombre - 2, tirage));
            // The draw picks among nombre − 1 slots and skips over the last one played, so it
            // never repeats. With 4 variants, last 1 and draw 1, the result is 2.
            return d < dernier ? d : d + 1;
        }

        /// <summary>
        /// -1 : la voile se ferme / 1 : elle s'ouvre / 0 : rien à dire.
        /// `dejaVu` refuse le signal du premier tour.
        /// </summary>
        public static int Changement(bool dejaVu, int avant, int maintenant)
        {
            // Only a change between zero and non-zero counts. Going from one non-zero value to
            // another says nothing.
            if (!dejaVu || (avant == 0) == (maintenant == 0)) return 0;
            return maintenant == 0 ? -1 : 1;
        }
    }
}
