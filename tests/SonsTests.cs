// Les règles des sons et de la musique du vol, et les chemins d'erreur du mod.
using System.Linq;
using Xunit;
using static EnvolCyriVan.Tests.Essai;

namespace EnvolCyriVan.Tests
{
    public class SonsTests
    {
        [Fact]
        public void DecollagesEmpaquetesEtPremiereVue()
        {
            // The expected values fit a counter times four plus a rank. 5 and 2 give 22. A zero
            // counter is stored as counter 1, giving 4. Four times 0x20000000 leaves the int
            // range, so that counter also restarts at 1, giving 5 with rank 1.
            Assert.Equal(22, Sons.Ecrire(5, 2));
            Assert.Equal(4, Sons.Ecrire(0, 0));
            Assert.Equal(5, Sons.Ecrire(0x20000000, 1));
            // The largest counter that still fits, 0x1FFFFFFF, stays positive once packed.
            Assert.True(Sons.Ecrire(0x1FFFFFFF, 2) > 0);
            Assert.Equal(2, Sons.Rang(22));
            // A packed 3 reads back as rank 2, the same rank as 22.
            Assert.Equal(2, Sons.Rang(3));
            // A take-off counts as new only when the first flag is set and the value moves to a
            // different, non-zero one: 5 to 9 counts, 5 to 5 and 5 to 0 do not.
            Assert.False(Sons.NouveauDecollage(false, 0, 5));
            Assert.False(Sons.NouveauDecollage(true, 5, 5) || Sons.NouveauDecollage(true, 5, 0));
            Assert.True(Sons.NouveauDecollage(true, 5, 9));
            // A NaN setting falls back to 1 and a negative one to 0.
            Assert.Equal(1f, Sons.Reglage(float.NaN));
            Assert.Equal(0f, Sons.Reglage(-2f));
            // 0.75 is 0.6 divided by 0.8, and a second value as small as 0.005 leaves the first
            // one unchanged.
            Assert.Equal(0.75f, Sons.Modificateur(0.6f, 0.8f), 4);
            Assert.Equal(0.5f, Sons.Modificateur(0.5f, 0.005f));
        }

        [Fact]
        public void ToileSansRepetitionEtChangements()
        {
            // The next index skips the previous one, so a draw at or above it moves up by one:
            // previous 1 with draw 1 gives 2, while draw 0 stays 0. A previous of -1 takes the
            // draw as it is, and with a single clip the index is 0.
            Assert.Equal(2, Toile.Suivant(1, 1, 4));
            Assert.Equal(0, Toile.Suivant(1, 0, 4));
            Assert.Equal(3, Toile.Suivant(-1, 3, 4));
            Assert.Equal(0, Toile.Suivant(0, 5, 1));
            // With previous 2 among four clips, draws 0 to 2 give 0, 1 and 3, never 2.
            for (int tirage = 0; tirage < 3; tirage++) Assert.NotEqual(2, Toile.Suivant(2, tirage, 4));
            Assert.Equal(1.1f, Toile.Intervalle(31f), 4);
            Assert.Equal(0.375f, Toile.VolumeDuFroissement(31f), 4);
            // Changement gives 1 when the count goes from zero to non-zero and -1 when it goes
            // back to zero. It gives 0 between two non-zero counts or when the first flag is off.
            Assert.Equal(0, Toile.Changement(false, 0, 2));
            Assert.Equal(1, Toile.Changement(true, 0, 2));
            Assert.Equal(-1, Toile.Changement(true, 2, 0));
            Assert.Equal(0, Toile.Changement(true, 1, 2));
        }

        [Fact]
        public void VentSelonLaVitesseEtLisse()
        {
            // Volume is 0 at 8 m/s, rises with speed, tops out at 0.7 and gives 0 for NaN.
            Assert.Equal(0f, VentDuVol.Volume(8f));
            Assert.Equal(0.46f, VentDuVol.Volume(64f), 2);
            Assert.Equal(0.7f, VentDuVol.Volume(500f), 4);
            Assert.Equal(0f, VentDuVol.Volume(float.NaN));
            Assert.Equal(1.025f, VentDuVol.Hauteur(60f), 4);
            // Smoothing rises faster than it falls: from 0 toward 1 with 0.15 it reaches 0.632,
            // while from 1 toward 0 it stays above 0.8. The last flag forces 0, and a negative
            // third argument leaves the value unchanged.
            Assert.Equal(0.632f, VentDuVol.Lisser(0f, 1f, 0.15f), 3);
            Assert.True(VentDuVol.Lisser(1f, 0f, 0.15f) > 0.8f);
            Assert.Equal(0f, VentDuVol.Lisser(1f, 1f, 0.1f, true));
            Assert.Equal(0.3f, VentDuVol.Lisser(0.3f, 1f, -1f));
            Assert.False(VentDuVol.EnVol(true, true, false, false, true, false));
            Assert.True(VentDuVol.EnVol(false, true, false, false, false, false));
        }

        [Fact]
        public void MusiquePoseeLaissePasserEtRefus()
        {
            // With nothing of ours playing and ambiance heard, the flight tune sailing is put on
            // and recorded as ours.
            MusiqueDuVol.Geste g = MusiqueDuVol.Image(null, false, null, "ambiance", "sailing", null, false);
            Assert.True(g.Poser && g.ANous == "sailing");
            // Once our tune is the one heard, nothing more is done.
            g = MusiqueDuVol.Image("sailing", false, "sailing", "sailing", "sailing", "sailing", false);
            Assert.False(g.Poser || g.Retirer || g.Refus);
            // The location tune Donjon is let through, and ours is not removed but no longer
            // recorded as ours.
            g = MusiqueDuVol.Image("sailing", false, "Donjon", "Donjon", "sailing", "Donjon", false);
            Assert.True(g.LaissePasser && !g.Retirer && g.ANous == null);
            // With the last flag set, our tune is let through and removed.
            g = MusiqueDuVol.Image("sailing", false, "sailing", "sailing", "sailing", "sailing", true);
            Assert.True(g.LaissePasser && g.Retirer);
            // With nothing of ours and the last flag set, nothing is let through or put on.
            g = MusiqueDuVol.Image(null, false, "Donjon", "Donjon", "sailing", "Donjon", true);
            Assert.False(g.LaissePasser || g.Poser);
            // When the fourth argument, ambiance, differs from the tune we hold, that tune is
            // refused, removed and marked refused, and nothing is put on.
            g = MusiqueDuVol.Image("sailing", false, "sailing", "ambiance", "sailing", "sailing", false);
            Assert.True(g.Refus && g.Retirer && g.Refusee && !g.Poser && g.ANous == null);
            // The second flag set blocks putting on the tune, even in the first case's situation.
            Assert.False(MusiqueDuVol.Image(null, true, null, "ambiance", "sailing", null, false).Poser);
            Assert.False(MusiqueDuVol.Poser("Donjon", "sailing", null));
            // Jouer needs the flag and a value above 19.9: 19.9 with the flag, or 30 without it,
            // gives false.
            Assert.False(MusiqueDuVol.Jouer(true, 19.9f) || MusiqueDuVol.Jouer(false, 30f));
        }

        [Fact]
        public void RebondEnCouchesParNiveau()
        {
            // At level 0 the physical assembly stacks contact, release and breath in that order.
            // The sober one keeps two layers there, and at level -1 its second layer plays at
            // volume 0.5.
            Assert.Equal(new[] { Rebond.Contact, Rebond.Detente, Rebond.Souffle }, Rebond.Couches(0, Rebond.Assemblage.Physique).Select(s => s.Nom));
            Sons.Son detente = Rebond.Couches(-1, Rebond.Assemblage.Sobre)[1];
            Assert.Equal(0.5f, detente.Volume);
            Assert.Equal(2, Rebond.Couches(0, Rebond.Assemblage.Sobre).Count);
            // At level 7 the physical stack has five layers, with a reinforcement at pitch 0.8,
            // and the sober stack at level 1 has no breath layer.
            var haut = Rebond.Couches(7, Rebond.Assemblage.Physique);
            Assert.Equal(5, haut.Count);
            Assert.Equal(0.8f, haut.Single(s => s.Nom == Rebond.Renfort).Hauteur);
            Assert.DoesNotContain(Rebond.Couches(1, Rebond.Assemblage.Sobre), s => s.Nom == Rebond.Souffle);
        }

        [Fact]
        public void UneErreurDuVolEstEcriteUneFoisFermeLeVolEtProtegeLaChute()
        {
            // The null inventory makes the running flight throw. Over 10 s each error line is
            // written once and the flight is closed. The landing line still shows full health, so
            // the fall damage was brought to 0.
            var hote = Partir("equiper", "apparaitre 100", "appuyer Jump", "attendre 1");
            Assert.True(A(Plugin.HashPlaner));
            Joueur.m_inventory = null;
            Jouer(hote, "attendre 10");
            Assert.Equal(1, Combien("Erreur dans le vol plané (écrite une seule fois)"));
            Assert.Equal(1, Combien("Erreur dans le pilotage du vol (le vol est refermé)"));
            Assert.True(Dit("Protection d'atterrissage : erreur pendant le vol (posée sans mesurer le vide dessous)."));
            Assert.False(A(Plugin.HashPlaner));
            Assert.True(Dit("Joueur tombe de") && Joueur.m_health == 100f);
        }
    }
}
