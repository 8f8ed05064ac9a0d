// La lecture des recettes : les refus vident la liste.
using System.Collections.Generic;
using Xunit;

namespace EnvolCyriVan.Tests
{
    public class ReglesTests
    {
        [Fact]
        public void RecetteLireRefuseEtVideLaListe()
        {
            // Lire returns the list of refusals and fills the out list, trimming spaces around
            // each entry.
            Assert.Empty(Recette.Lire(" Wood:20 , DeerHide:6", out List<Ingredient> bons));
            Assert.Equal(new[] { "Wood", "DeerHide" }, bons.ConvertAll(i => i.Nom));
            // Any refusal empties the out list, even when other entries are good, as with a
            // trailing comma.
            Assert.Single(Recette.Lire("Wood:0", out List<Ingredient> ingredients));
            Assert.Empty(ingredients);
            Assert.Single(Recette.Lire("Wood:1,Resin:2,", out ingredients));
            Assert.Empty(ingredients);
            // Names compare without case, so wood and Wood count as the same material twice.
            Assert.Contains("deux fois", Recette.Lire("wood:5,Wood:3", out _)[0]);
            Assert.Contains("pas plus de 4", Recette.Lire("A:1,B:1,C:1,D:1,E:1", out _)[0]);
            Assert.Equal(new[] { "recette vide" }, Recette.Lire("  ", out _));
            // Two bad entries give two refusals, so reading goes on past the first.
            Assert.Equal(2, Recette.Lire("Wood:1.5,Fine Wood:2", out _).Count);
        }
    }
}
