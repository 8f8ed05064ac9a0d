// Un monde neuf par test, le mod chargé dedans ; les tests passent un à un (le monde est global).
using System;
using System.IO;
using System.Linq;
using Exemple;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EnvolCyriVan.Tests
{
    internal static class Essai
    {
        internal static string Dossier;

        internal static Hote Partir(params string[] commandes) => PartirAvec(null, commandes);

        // Un fichier de réglages déjà là, écrit par le joueur avant de lancer le jeu.
        internal static Hote PartirAvec(string reglages, params string[] commandes)
        {
            System.Console.SetOut(TextWriter.Null);
            Dossier = Path.Combine(Path.GetTempPath(), "envol-" + Guid.NewGuid().ToString("N"));
            if (reglages != null)
            {
                Directory.CreateDirectory(Path.Combine(Dossier, "config"));
                File.WriteAllText(Fichier, reglages);
            }
            Hote hote = new Hote(Dossier);
            Jouer(hote, commandes);
            return hote;
        }

        internal static void Jouer(Hote hote, params string[] commandes)
        {
            foreach (string commande in commandes) hote.Executer(commande);
        }

        internal static string Fichier => Path.Combine(Dossier, "config", "cyrivan.envol.cfg");
        internal static bool Dit(string morceau) => Sortie.Lignes.Any(l => l.Contains(morceau));
        internal static int Combien(string morceau) => Sortie.Lignes.Count(l => l.Contains(morceau));
        internal static Player Joueur => Player.m_localPlayer;
        internal static bool A(int effet) => Joueur.GetSEMan().HaveStatusEffect(effet);
        internal static StatusEffect Effet(int effet) => Joueur.GetSEMan().GetStatusEffect(effet);
    }
}
