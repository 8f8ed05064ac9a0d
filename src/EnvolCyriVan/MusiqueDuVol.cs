namespace EnvolCyriVan
{
    /// <summary>
    /// La musique du vol : elle se lance après Delai secondes dans les airs et
    /// s'arrête au sol. On ne pose pas notre morceau par-dessus celui d'un autre.
    /// </summary>
    public static class MusiqueDuVol
    {
        /// <summary>Secondes dans les airs avant de lancer la musique du vol.</summary>
        public const float Delai = 20f;

        /// <summary>
        /// En vol, et depuis au moins Delai secondes.
        /// </summary>
        public static bool Jouer(bool enVol, float secondesDeVol)
        {
            // The music starts at exactly 20 s in the air.
            return enVol && secondesDeVol >= Delai;
        }

        /// <summary>
        /// On ne pose pas notre morceau par-dessus celui d'un autre,
        /// ni par-dessus notre propre morceau : rien à changer.
        /// </summary>
        public static bool Poser(string actuelle, string notre, string aNous)
        {
            // Our own track is already playing, so nothing changes.
            if (actuelle == notre) return false;
            // Our track goes down only over silence (null) or over a track we placed ourselves.
            return actuelle == null || (aNous != null && actuelle == aNous);
        }

        /// <summary>
        /// Un autre morceau passe devant le nôtre : un événement du jeu,
        /// ou le morceau du lieu qui joue.
        /// </summary>
        public static bool AutreDevant(string jouee, string derniereDeLieu, string notre, string aNous, bool evenement)
        {
            // A game event always takes precedence.
            if (evenement) return true;
            // Another track is ahead only if the one playing is the last location track and is
            // neither ours nor the one we placed.
            return !string.IsNullOrEmpty(jouee)
                && jouee == derniereDeLieu
                && jouee != notre
                && jouee != aNous;
        }

        /// <summary>
        /// Le morceau en place est celui qu'on a posé : on peut le retirer.
        /// </summary>
        public static bool Retirer(string actuelle, string aNous)
        {
            // With nothing placed by us, nothing is ever removed.
            return aNous != null && actuelle == aNous;
        }

        /// <summary>
        /// Le jeu a refusé notre morceau : ce qui joue n'est pas le nôtre.
        /// </summary>
        public static bool Refusee(string aNous, string actuelle, string jouee)
        {
            if (aNous == null) return false;
            // If something other than our track is current, this is not a refusal.
            if (actuelle != null && actuelle != aNous) return false;
            return jouee != aNous;
        }

        /// <summary>
        /// Le tour entier dit en nombres : ce qu'il faut poser, retirer ou laisser passer.
        /// </summary>
        public static Geste Image(string aNous, bool refusee, string actuelle, string jouee,
                                  string notre, string derniereDeLieu, bool evenement)
        {
            var g = new Geste { ANous = aNous, Refusee = refusee };
            if (AutreDevant(jouee, derniereDeLieu, notre, aNous, evenement))
            {
                // Having placed nothing, we simply step aside and every flag stays false.
                if (aNous != null)
                {
                    g.Retirer = Retirer(actuelle, aNous);
                    g.LaissePasser = true;
                    // Forgetting our track lets it be placed again once the other track has gone.
                    g.ANous = null;
                }
                return g;
            }
            // The refusal sticks: Refusee stays true, so the step below never places again.
            if (Refusee(aNous, actuelle, jouee))
            {
                g.Retirer = Retirer(actuelle, aNous);
                g.Refus = true;
                g.ANous = null;
                g.Refusee = true;
            }
            // This reads g.ANous, which the refusal branch just cleared.
            if (!g.Refusee && Poser(actuelle, notre, g.ANous))
            {
                g.Poser = true;
                g.ANous = notre;
            }
            return g;
        }

        /// <summary>
        /// Ce que nous laisse le tour.
        /// </summary>
        public struct Geste
        {
            /// <summary>Le morceau posé par nous après le tour, ou null.</summary>
            public string ANous;
            /// <summary>Le refus du jeu, qu'on ne redemande pas.</summary>
            public bool Refusee;
            public bool Poser;
            public bool Retirer;
            public bool Refus;
            /// <summary>Le tour passe tel quel au jeu : un autre morceau est devant.</summary>
            public bool LaissePasser;
        }
    }
}
