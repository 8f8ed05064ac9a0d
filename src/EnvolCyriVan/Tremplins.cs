using System;
using System.Collections.Generic;

namespace EnvolCyriVan
{
    /// <summary>
    /// Un niveau de tremplin : nom, couleur, établi, hauteur, vitesse et recette.
    /// </summary>
    public sealed class Niveau
    {
        /// <summary>
        /// Nom is lowercased into text keys, so renaming it changes those keys.
        /// </summary>
        public string Nom; public string Couleur;
        /// <summary>L'établi où le tremplin se fabrique.</summary>
        public string Etabli;
        /// <summary>La hauteur de la montée et la vitesse d'élan.</summary>
        public float Hauteur; public float Vitesse;
        /// <summary>Recette au format Nom:quantité, lue par Recette.Lire.</summary>
        public string Recette;
    }

    /// <summary>
    /// The array index is the rank that other code clamps to 0–2, so the order goes from lowest to
    /// highest.
    /// </summary>
    public static class Tremplins
    {
        /// <summary>
        /// Les trois niveaux : bois vert, fer bleu, Flametal rouge,
        /// de plus en plus hauts et de plus en plus rapides.
        /// </summary>
        public static readonly Niveau[] Niveaux =
        {
            new Niveau { Nom = "Bois",   Couleur = "vert",  Etabli = "piece_workbench", Hauteur =   100f, Vitesse =  25f, Recette = "Wood:20,DeerHide:6,LeatherScraps:10,Resin:10" },
            new Niveau { Nom = "Fer",    Couleur = "bleu",  Etabli = "forge",           Hauteur =   400f, Vitesse =  45f, Recette = "Iron:10,FineWood:20,LinenThread:15,Tar:5" },
            new Niveau { Nom = "Flametal", Couleur = "rouge", Etabli = "blackforge",      Hauteur = 1500f, Vitesse =  80f, Recette = "FlametalNew:10,Eitr:20,CelestialFeather:8,BlackMarble:20" },
        };
    }

    /// <summary>
    /// La recette d'un site, de la chaîne au format Nom:quantité à la liste des ingrédients.
    /// </summary>
    public static class Recette
    {
        /// <summary>
        /// Pas plus de quatre matériaux par recette.
        /// </summary>
        public const int IngredientsMax = 4;

        /// <summary>
        /// « Wood:20,DeerHide:6 » en ingrédients, ou les raisons de refus.
        /// Un refus vide la liste des ingrédients.
        /// </summary>
        public static List<string> Lire(string texte, out List<Ingredient> ingredients)
        {
            ingredients = new List<Ingredient>();
            var refus = new List<string>();
            // Null, empty and whitespace-only text are all refused.
            if (string.IsNullOrWhiteSpace(texte))
            {
                refus.Add("recette vide");
                return refus;
            }
            // Duplicates ignore case, so "wood:5,Wood:3" is refused.
            var vus = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Empty pieces are kept, so a trailing comma adds a format refusal.
            foreach (var piece in texte.Split(','))
            {
                var p = piece.Split(':');
                var nom = p.Length == 2 ? p[0].Trim() : "";
                // Spaces around a piece are trimmed, but a space inside a name is refused. The
                // quantity must be a whole number of at least 1, so "Wood:0" and "Wood:1.5" fail.
                if (p.Length != 2 || nom.Length == 0 || nom.Contains(" ")
                    || !int.TryParse(p[1].Trim(), System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var qte) || qte < 1)
                {
                    refus.Add("« " + piece.Trim() + " » ne s'écrit pas Nom:quantité, avec une quantité d'au moins 1");
                    continue;
                }
                // A name is checked for duplicates only once its piece is well formed.
                if (!vus.Add(nom))
                {
                    refus.Add("« " + nom + " » est donné deux fois");
                    continue;
                }
                ingredients.Add(new Ingredient { Nom = nom, Quantite = qte });
            }
            // Only well-formed, distinct ingredients are counted toward the limit of four.
            if (ingredients.Count > IngredientsMax)
                refus.Add("pas plus de " + IngredientsMax + " matériaux");
            // All or nothing: any refusal empties the list.
            if (refus.Count > 0) ingredients.Clear();
            // An empty list of refusals means the recipe was accepted.
            return refus;
        }
    }

    /// <summary>Un matériau de recette et sa quantité.</summary>
    public struct Ingredient
    {
        public string Nom;
        public int Quantite;
    }
}
