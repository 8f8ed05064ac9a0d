using System;

namespace EnvolCyriVan
{
    /// <summary>
    /// Le calcul des sons du tremplin, sans Unity : combien et à quel niveau.
    /// </summary>
    public static class Sons
    {
        /// <summary>Un réglage illisible vaut 1 ; sinon il est borné entre 0 et 1.</summary>
        public static float Reglage(float reglage)
        {
            // An unreadable setting plays at full volume rather than muting.
            if (float.IsNaN(reglage) || float.IsInfinity(reglage)) return 1f;
            return Math.Max(0f, Math.Min(1f, reglage));
        }

        /// <summary>
        /// Le facteur qui porte un son de volume donné au volume voulu.
        /// Un volume presque nul n'est pas corrigé.
        /// </summary>
        public static float Modificateur(float voulu, float volumeDuSon)
        {
            // Below 0.01 the factor would blow up, since 0.5 / 0.005 = 100, so the wanted volume
            // is returned as is. For example, wanted 0.6 on a sound of 0.8 gives 0.75.
            return volumeDuSon > 0.01f ? voulu / volumeDuSon : voulu;
        }

        /// <summary>
        /// Empaquette un compteur et un rang : rang sur les deux bits de droite, compteur
        /// au-dessus — 0 réservé au « pas encore ». Le compteur est gardé sur 29 bits,
        /// pour que la valeur ne devienne jamais négative.
        /// </summary>
        public static int Ecrire(int compteur, int rang)
        {
            // Bits 29 and up of the counter are dropped, and 29 bits shifted by 2 stay under the
            // sign bit. A counter that masks to 0 becomes 1, so the result is never 0, even at
            // rank 0. Counter 5 at rank 2 gives (5 << 2) | 2 = 22.
            var propre = ((compteur & 0x1FFFFFFF) == 0 ? 1 : compteur & 0x1FFFFFFF) << 2;
            return propre | Math.Max(0, Math.Min(2, rang));
        }

        /// <summary>Le rang lu sur les deux bits de droite, borné à 2.</summary>
        public static int Rang(int valeur)
        {
            return Math.Max(0, Math.Min(2, valeur & 0x3));
        }

        /// <summary>
        /// Le départ qui a le droit de parler. `dejaVu` veut que le premier coup soit
        /// un relevé et non un départ.
        /// </summary>
        public static bool NouveauDecollage(bool dejaVu, int avant, int maintenant)
        {
            // A value of 0 means nothing has happened yet. On the first call (`dejaVu` false), the
            // value is only recorded.
            return dejaVu && maintenant != 0 && maintenant != avant;
        }

        /// <summary>Un son à poser : son nom, volume (0–1), hauteur (1 = normale).</summary>
        public struct Son
        {
            public string Nom;
            public float Volume;
            public float Hauteur;
        }
    }
}
