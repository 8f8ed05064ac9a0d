using System;

namespace EnvolCyriVan
{
    /// <summary>
    /// La montée : la vitesse d'élan selon l'altitude du joueur,
    /// la hauteur du site et la vitesse voulue, et les causes de fin.
    /// Pas de Unity.
    /// </summary>
    public static class Ascension
    {
        /// <summary>Plancher de vitesse en fin de montée.</summary>
        public const float VitesseMin = 6f;

        /// <summary>Les derniers mètres où l'on freine vers le sommet, jamais plus bas que VitesseMin.</summary>
        public const float DistanceDeFreinage = 60f;

        /// <summary>Ou 30 % de la hauteur pour les sites modestes, si c'est plus court.</summary>
        public const float PartDeFreinage = 0.3f;

        /// <summary>Le temps passé sans monter avant de rendre la main.</summary>
        public const float SecondesDeBlocage = 0.5f;

        /// <summary>Une montée plus longue s'arrête.</summary>
        public const float DureeMax = 120f;

        /// <summary>La marge gardée sous une surface au-dessus.</summary>
        public const float MargeDeToit = 1f;

        /// <summary>
        /// Assez de ciel au départ pour prendre vitesse.
        /// </summary>
        public const float DegagementAuDepart = 10f;

        // Les causes de fin de montée.
        public const string FinAuSommet = "sommet atteint";
        public const string FinSousUnToit = "toit au-dessus de la tête";
        public const string FinAuPlafond = "plafond du monde atteint";

        /// <summary>La part de la hauteur sur laquelle le coup d'entrée retombe.</summary>
        public const float PartDuDepart = 0.4f;

        /// <summary>La vitesse la plus haute que le coup d'entrée peut donner.</summary>
        public const float VitesseDeDepartMax = 150f;

        /// <summary>
        /// La vitesse voulue à cette altitude : pleine, puis freinée
        /// sur les derniers mètres jusqu'au plancher VitesseMin.
        /// </summary>
        public static float Vitesse(
            float altitude, float depart, float hauteur,
            float vitesseMax, float plafond = float.PositiveInfinity)
        {
            // The target is the summit, lowered to the world ceiling if that is lower.
            var cible = Math.Min(depart + hauteur, plafond);
            var resteDeMontee = cible - altitude;
            // Un site trop bas pour 60 m de freinage : on freine sur une part de sa hauteur.
            var freinage = Math.Min(DistanceDeFreinage, hauteur * PartDeFreinage);
            // A zero or negative braking distance returns full speed, which also avoids dividing
            // by zero.
            if (resteDeMontee >= freinage || freinage <= 0f) return vitesseMax;

            // If the player has passed the target, the remainder is negative, part becomes 0 and
            // the speed is the floor of 6.
            var part = Math.Max(0f, resteDeMontee / freinage);
            // For a 400 m site, braking starts 60 m out. With 30 m left and a top speed of 45: 6 +
            // 39 × 0.5 = 25.5.
            return Math.Min(vitesseMax, VitesseMin + (vitesseMax - VitesseMin) * part);
        }

        /// <summary>
        /// La même courbe, plus un coup d'entrée : jusqu'à `facteur` fois la vitesse
        /// au départ, borné à VitesseDeDepartMax, qui retombe en carré vers la vitesse
        /// de croisière sur les premiers PartDuDepart de la hauteur.
        /// </summary>
        public static float VitesseLancee(
            float altitude, float depart, float hauteur, float vitesseMax,
            float facteur, float plafond = float.PositiveInfinity)
        {
            var baseMontee = Vitesse(altitude, depart, hauteur, vitesseMax, plafond);
            // The boost applies only while the base speed is full. Inside the braking zone, or
            // with a factor at or below 1, the base speed stands.
            if (float.IsNaN(facteur) || float.IsInfinity(facteur) || facteur <= 1f
                || baseMontee < vitesseMax) return baseMontee;

            var bulle = hauteur * PartDuDepart;
            var monte = altitude - depart;
            if (bulle <= 0f || monte >= bulle) return baseMontee;

            // Below the start point counts as not having climbed, so the full boost applies.
            var part = 1f - Math.Max(0f, monte) / bulle;
            // The boost is never below cruise speed, even when vitesseMax is above 150.
            var coupeAuDepart = Math.Max(vitesseMax, Math.Min(vitesseMax * facteur, VitesseDeDepartMax));
            // For a 400 m site, the boost spans 160 m. With a top speed of 45 and a factor of 3,
            // the launch speed is 135. After 80 m, part is 0.5, giving 45 + 90 × 0.25 = 67.5.
            return vitesseMax + (coupeAuDepart - vitesseMax) * part * part;
        }

        /// <summary>
        /// Pourquoi la montée finit à cette image-ci, ou null si elle continue.
        /// </summary>
        public static string Fin(
            float altitude, float depart, float hauteur, float plafond,
            float secondesBloquee, float secondes, bool barree = false)
        {
            // The order sets the reported cause. The ceiling wins over the summit, and both win
            // over a roof, a block or the time limit.
            if (altitude >= plafond) return FinAuPlafond;
            if (altitude >= depart + hauteur) return FinAuSommet;
            if (barree) return FinSousUnToit;
            // These two causes are not constants, so MonteeComplete never counts them.
            if (secondesBloquee >= SecondesDeBlocage) return "montée bloquée par un obstacle";
            if (secondes > DureeMax) return "montée trop longue";
            return null;
        }

        /// <summary>
        /// S'arrêter au sommet ou au plafond, c'est y être monté.
        /// </summary>
        public static bool MonteeComplete(string fin)
        {
            return fin == FinAuSommet || fin == FinAuPlafond;
        }

        /// <summary>
        /// Une surface au-dessus que l'on atteindrait à cette image-ci.
        /// </summary>
        public static bool Barree(float distanceDuToit, float vitesse, float dt)
        {
            // At speed 45 with dt 0.02, a roof within 0.9 + 1 = 1.9 m bars the climb.
            return distanceDuToit <= vitesse * dt + MargeDeToit;
        }

        /// <summary>Assez de ciel pour partir à pleine vitesse.</summary>
        public static bool DepartLibre(float distanceDuToit)
        {
            // Exactly 10 m of clearance is not enough.
            return distanceDuToit > DegagementAuDepart;
        }

        /// <summary>
        /// Le joueur avance à moins d'un cinquième de la vitesse demandée.
        /// </summary>
        public static bool Bloquee(float voulue, float reelle)
        {
            // A requested speed of 45 counts as blocked below 9. A requested speed of 0 never
            // does.
            return reelle < voulue * 0.2f;
        }
    }
}
