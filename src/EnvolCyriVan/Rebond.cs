using System.Collections.Generic;

namespace EnvolCyriVan
{
    /// <summary>
    /// Le son de la prise d'élan, en couches par niveau. Sans Unity.
    /// </summary>
    public static class Rebond
    {
        /// <summary>
        /// Sobre, ou avec le souffle et le choc métallique en plus.
        /// </summary>
        public enum Assemblage
        {
            Sobre,
            Physique,
        }

        /// <summary>
        /// By default, the breath layer and, at the top level, the metal hit are added.
        /// </summary>
        public const Assemblage ParDefaut = Assemblage.Physique;

        /// <summary>Le contact sec du rebond.</summary>
        public const string Contact = "sfx_land";
        /// <summary>La corde qui part d'un arc.</summary>
        public const string Detente = "sfx_charred_archer_bow_release";
        /// <summary>Le coup grave du lancer.</summary>
        public const string Lancer = "sfx_catapult_shoot";
        /// <summary>Le souffle d'un grand coup de hache.</summary>
        public const string Souffle = "sfx_battleaxe_swing_wosh";
        /// <summary>Le choc métallique, au plus haut niveau seulement.</summary>
        public const string Renfort = "sfx_cart_hit";

        private static Sons.Son S(string nom, float volume, float hauteur)
        {
            return new Sons.Son { Nom = nom, Volume = volume, Hauteur = hauteur };
        }

        /// <summary>Les couches du niveau, plus graves et plus fortes à mesure qu'il monte.</summary>
        public static List<Sons.Son> Couches(int rang, Assemblage assemblage)
        {
            // The rank is clamped, so the default case below always stands for level 2.
            var r = rang < 0 ? 0 : rang > 2 ? 2 : rang;
            var physique = assemblage == Assemblage.Physique;
            // Each call builds a new list, and layers are added in play order.
            var s = new List<Sons.Son>();
            switch (r)
            {
                case 0:
                    s.Add(S(Contact, 0.55f, 1.05f));
                    // Without the breath, the release plays slightly louder: 0.5 instead of 0.45.
                    s.Add(S(Detente, physique ? 0.45f : 0.5f, 1.1f));
                    if (physique) s.Add(S(Souffle, 0.3f, 1.1f));
                    break;
                case 1:
                    s.Add(S(Contact, 0.7f, 1.0f));
                    s.Add(S(Detente, 0.6f, 1.0f));
                    s.Add(S(Lancer, physique ? 0.4f : 0.35f, 1.0f));
                    if (physique) s.Add(S(Souffle, 0.5f, 1.0f));
                    break;
                default:
                    // Level 2 pitches every layer below 1, down to 0.8 for the metal hit, and its
                    // volumes are the highest of the three levels.
                    s.Add(S(Contact, 0.85f, 0.95f));
                    s.Add(S(Lancer, physique ? 0.7f : 0.65f, 0.9f));
                    s.Add(S(Detente, 0.5f, 0.9f));
                    if (physique)
                    {
                        s.Add(S(Renfort, 0.55f, 0.8f));
                        s.Add(S(Souffle, 0.7f, 0.9f));
                    }
                    break;
            }
            return s;
        }

        /// <summary>
        /// Le son suit le joueur chez celui qui saute.
        /// </summary>
        public static bool SuitLeJoueur(bool chezCeluiQuiSaute)
        {
            // This only passes its argument through.
            return chezCeluiQuiSaute;
        }
    }
}
