namespace CyriVan
{
    // Sait lire la langue choisie dans les options de Valheim.
    // L'anglais sert de repli si la langue ne peut pas être lue.
    internal static class Langue
    {
        /// <summary>
        /// Reads the setting on every call, so a language change in the options applies to the next
        /// message without a restart.
        /// </summary>
        internal static bool Francais
        {
            get
            {
                try
                {
                    return Localization.instance.GetSelectedLanguage() == "French"; // In-game language setting
                }
                catch (System.Exception)
                {
                    // Any failure while reading falls back to English, as T then returns the
                    // second argument.
                    return false;
                }
            }
        }

        internal static string T(string francais, string anglais)
        {
            return Francais ? francais : anglais;
        }

        // Sous-titre bilingue pour le menu des réglages
        internal static string Reglage(string anglais, string francais)
        {
            return anglais + "\nFR : " + francais;
        }
    }
}
