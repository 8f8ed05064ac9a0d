using System;
using System.Globalization;

namespace EnvolCyriVan
{
    /// <summary>
    /// Ce qu'on montre au joueur : la vitesse du vol, les mètres gagnés,
    /// les annonces de décrochage et de fin d'élan.
    /// Pas de Unity ici — c'est des nombres et des mots.
    /// </summary>
    public static class Affichage
    {
        /// <summary>
        /// Sous ce nombre de secondes d'élan restant, la fin d'élan s'annonce.
        /// </summary>
        public const float AlerteDeFinDElan = 30f;

        /// <summary>50 m/s s'affiche en « 180 km/h ».</summary>
        public static string Vitesse(float metresParSeconde)
        {
            // A speed that is NaN or infinite shows as 0 km/h. Halves round away from zero rather
            // than to even, and 50 m/s × 3.6 gives "180 km/h".
            var kmh = Nombre.Fini(metresParSeconde) ? System.Math.Round(metresParSeconde * 3.6, MidpointRounding.AwayFromZero) : 0.0;
            // A negative speed is clamped to 0 so the text never shows a minus sign.
            return Math.Max(0.0, kmh).ToString("F0", CultureInfo.InvariantCulture) + " km/h";
        }

        /// <summary>Les mètres gagnés en montée.</summary>
        public static string Gagne(float metres)
        {
            var m = Nombre.Fini(metres) ? System.Math.Round(metres, MidpointRounding.AwayFromZero) : 0.0;
            // The "+" is always written, so a negative gain is clamped to 0 and shows "+0 m"
            // instead of "+-3 m".
            return "+" + Math.Max(0.0, m).ToString("F0", CultureInfo.InvariantCulture) + " m";
        }

        /// <summary>Le titre ne se mérite qu'avec une montée complète d'au moins un mètre.</summary>
        public static bool MeriteLeTitre(string fin, float gagne)
        {
            // The climb must end at the summit or the world ceiling, and gain at least 1 m. A
            // ceiling stop after 0.4 m earns nothing.
            return Ascension.MonteeComplete(fin) && gagne >= 1f;
        }

        /// <summary>
        /// La clé de texte du premier sommet atteint sur ce niveau.
        /// </summary>
        public static string CleDuPremierSommet(int rang)
        {
            // An out-of-range rank is clamped onto the table: -1 reads Bois and 7 reads Flametal.
            // The key ends in the lowercased name, such as "_flametal".
            var r = Math.Max(0, Math.Min(Tremplins.Niveaux.Length - 1, rang));
            return "$cyrivan_premier_sommet_" + Tremplins.Niveaux[r].Nom.ToLowerInvariant();
        }

        /// <summary>Ce que dit le viseur devant le tremplin : la hauteur du saut, bornée au plafond, ou ciel bouché.</summary>
        public static string Visee(int rang, float hauteur, bool cielLibre, float jusquAuPlafond = float.PositiveInfinity)
        {
            var r = Math.Max(0, Math.Min(Tremplins.Niveaux.Length - 1, rang));
            var premiereLigne = "$cyrivan_tremplin_" + Tremplins.Niveaux[r].Nom.ToLowerInvariant() + "\n";
            // With the sky blocked, no height is shown.
            if (!cielLibre) return premiereLigne + "$cyrivan_visee_ciel_bouche";
            // The height is capped at the distance to the ceiling and floored at 0. A height of
            // 400 with 212.6 m to the ceiling shows "213 m". A non-finite height shows the line
            // without a number.
            return Nombre.Fini(hauteur)
                ? premiereLigne + "$cyrivan_visee_saute " + Math.Round(Math.Max(0f, Math.Min(hauteur, jusquAuPlafond)), MidpointRounding.AwayFromZero).ToString("F0", CultureInfo.InvariantCulture) + " m"
                : premiereLigne + "$cyrivan_visee_saute";
        }

        /// <summary>
        /// Ce qu'on a déjà annoncé : sans mention, la même phrase
        /// se redirait à chaque tour.
        /// </summary>
        public struct DejaDit
        {
            public bool Decrochage;
            public bool FinDElanProche;
        }

        /// <summary>
        /// Ce qui est vrai en ce tour, comme un cliché.
        /// </summary>
        public struct ImageDuVol
        {
            public bool VoileOuverte;
            public bool Decroche;
            public bool Elan;
            /// <summary>Allumé au moins une fois depuis le tremplin.</summary>
            public bool ElanJusquIci;
            /// <summary>En secondes, pour savoir que c'est bientôt fini.</summary>
            public float ElanRestant;
            public float ElanDuree;
            public bool AuSol;
            public bool Mort;
        }

        /// <summary>
        /// Ce qu'il faut annoncer à ce tour. Le décrochage ne s'annonce qu'une fois
        /// tant que la voile reste ouverte ; la fin proche de l'élan une fois par élan.
        /// </summary>
        public static Annonces QuoiDire(ImageDuVol v, ref DejaDit dit)
        {
            var a = new Annonces();
            a.VoileClignote = v.VoileOuverte && v.Decroche;
            // The stall is spoken only on its first stalled turn, while the sail keeps blinking on
            // every stalled turn.
            a.Decrochage = a.VoileClignote && !dit.Decrochage;
            if (a.Decrochage) dit.Decrochage = true;
            // Only closing the sail resets the flag. A second stall with the sail still open is
            // not spoken again.
            if (!v.VoileOuverte) dit.Decrochage = false;

            // La fin proche ne s'annonce que pour un élan plus long que l'alerte elle-même.
            bool proche = v.Elan && ElanBientotFini(v.ElanRestant) && v.ElanDuree > AlerteDeFinDElan;
            a.ElanClignote = proche;
            a.FinDElanProche = proche && !dit.FinDElanProche;
            // The flag stays set while the boost runs with at most 30 s left. It clears when the
            // boost stops or the remaining time goes back above 30 s, which lets the next boost
            // announce again.
            dit.FinDElanProche = v.Elan && v.ElanRestant <= AlerteDeFinDElan && (proche || dit.FinDElanProche);

            // L'élan fini s'annonce en l'air, vivant, après un élan.
            a.ElanFini = v.ElanJusquIci && !v.Elan && !v.Mort && !v.AuSol;
            return a;
        }

        /// <summary>
        /// Les secondes qui restent, passé sous ce seuil.
        /// </summary>
        public static bool ElanBientotFini(float secondesRestantes)
        {
            // Zero or negative time left is not "soon", so a finished boost does not blink.
            return secondesRestantes > 0f && secondesRestantes <= AlerteDeFinDElan;
        }

        /// <summary>
        /// Ce qu'il faut annoncer ou faire clignoter à ce tour.
        /// </summary>
        public struct Annonces
        {
            public bool Decrochage;
            public bool FinDElanProche;
            public bool ElanFini;
            public bool VoileClignote;
            public bool ElanClignote;
        }
    }
}
