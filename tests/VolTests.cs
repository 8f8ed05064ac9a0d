// Les règles du vol, de la montée et de ce qui s'affiche, sur lesquelles les travaux reposent.
using Xunit;

namespace EnvolCyriVan.Tests
{
    /// <summary>
    /// Every fact checks its expected values against the defaults from ReglagesVol.ParDefaut,
    /// shared through R, so the numbers below hold only for those defaults.
    /// </summary>
    public class VolTests
    {
        /// <summary>
        /// Facts that need a different setting build their own instance with ParDefaut instead of
        /// touching R, so the other facts keep the defaults.
        /// </summary>
        private static readonly ReglagesVol R = ReglagesVol.ParDefaut();

        /// <summary>
        /// Fixes the fourth flag to true, the argument after verticale to 0 and the step to 0.1, so
        /// each call runs exactly one step of 0.1.
        /// </summary>
        private static void Pas(Commande c, bool planeur, bool bonus, float avant, float verticale, float altitude, out float a, out float v, out bool tenue)
            => Vol.PasDElan(R, c, planeur, bonus, true, avant, verticale, 0f, altitude, 0.1f, out a, out v, out tenue);

        [Fact]
        public void DecrochageTenuJusquAuMinimumDEndurance()
        {
            // The rows bracket the stall threshold. With the second flag set there is no stall
            // even at 0. With neither flag, 0.5 stalls and 5 does not. With only the first flag,
            // 9.9 still stalls and 10 does not.
            Assert.False(Vol.Decroche(R, true, true, 0f));
            Assert.True(Vol.Decroche(R, false, false, 0.5f));
            Assert.False(Vol.Decroche(R, false, false, 5f));
            Assert.True(Vol.Decroche(R, true, false, 9.9f));
            Assert.False(Vol.Decroche(R, true, false, 10f));
        }

        [Fact]
        public void PasDElanSelonLeMode()
        {
            // A step of 0 passes no time: both speeds come back unchanged and tenue stays false.
            Vol.PasDElan(R, Commande.Aucune, true, false, true, 20f, -1f, 0f, 0f, 0f, out float a, out float v, out bool tenue);
            Assert.True(a == 20f && v == -1f && !tenue);
            // A separate instance is needed because VitesseQuiSeGagne is switched off here and R
            // must keep the default.
            ReglagesVol fixe = ReglagesVol.ParDefaut();
            fixe.VitesseQuiSeGagne = false;
            Vol.PasDElan(fixe, Commande.Piquer, true, false, true, 10f, -1f, 0f, 0f, 0.1f, out a, out v, out tenue);
            // With gained speed off, the dive takes the speed from 10 to 11 in one step of 0.1,
            // with the fall at only -1.
            Assert.Equal(11f, a, 3);
            // Sans commande : au-dessus du plancher la vitesse revient doucement.
            Pas(Commande.Aucune, true, false, 20f, -2.5f, 0f, out a, out v, out tenue);
            // With no command, a speed of 20 at a fall of -2.5 loses exactly 0.1 in the step.
            Assert.Equal(19.9f, a, 3);
            // En piqué : la chute plus rapide que la croisière donne de la vitesse, bornée.
            Pas(Commande.Piquer, true, false, 14f, -10f, 0f, out a, out v, out tenue);
            // A fall of -10 at 14 adds 0.4204 in the step.
            Assert.Equal(14.4204f, a, 3);
            Pas(Commande.Piquer, true, false, 40f, -17.5f, 0f, out a, out v, out tenue);
            // At 40 with a fall of -17.5, the speed drops slightly to 39.9167 and tenue turns
            // true, so the bound outweighs the dive gain.
            Assert.Equal(39.9167f, a, 3);
            Assert.True(tenue);
            // En redressant : la chute rapide est freinée d'abord, puis la vitesse devient de la hauteur, sauf au plafond.
            Pas(Commande.Freiner, true, false, 30f, -10f, 0f, out a, out v, out tenue);
            // Braking at a fall of -10 leaves the speed at 30 and only slows the fall to -7, so
            // the fast fall is handled before any speed turns into height.
            Assert.True(a == 30f && v == -7f);
            Pas(Commande.Freiner, true, false, 30f, 0f, 0f, out a, out v, out tenue);
            Assert.Equal(29.4f, a, 3);
            // From a level start, braking trades 0.6 of speed for a climb of about 4.448.
            Assert.Equal(4.448f, v, 2);
            Pas(Commande.Freiner, true, false, 30f, 0f, R.Plafond, out a, out v, out tenue);
            // At R.Plafond the speed is still spent but the vertical stays at 0.
            Assert.True(a < 30f && v == 0f);
            Pas(Commande.Freiner, true, false, 10f, 0f, 0f, out a, out v, out tenue);
            // At 10 the loss is 1 instead of the 0.6 seen at 30.
            Assert.Equal(9f, a, 3);
            // Avec l'élan, le plancher du redressement est le plus haut des deux modes.
            Pas(Commande.Freiner, false, false, 20f, 0f, 0f, out a, out v, out tenue);
            // Without glider or bonus, 20 loses 0.6, the same as at 30 with a glider.
            Assert.Equal(19.4f, a, 3);
            Pas(Commande.Freiner, false, true, 20f, 0f, 0f, out a, out v, out tenue);
            // With the bonus, the same step loses 1.
            Assert.Equal(19f, a, 3);
        }

        [Fact]
        public void CapParLePlusCourt()
        {
            // The heading turns by at most 90 × 0.1 = 9. From 350 toward 10 it goes through 360 to
            // 359.
            Assert.Equal(359f, Vol.Cap(350f, 10f, 90f, 0.1f), 3);
            // From 10 toward 350 it goes down through 0 to 1.
            Assert.Equal(1f, Vol.Cap(10f, 350f, 90f, 0.1f), 3);
            // A gap of 5, smaller than 9, lands exactly on 95 without overshoot.
            Assert.Equal(95f, Vol.Cap(90f, 95f, 90f, 0.1f), 3);
        }

        [Fact]
        public void RefusDOuvrirDansLOrdreEtFermeture()
        {
            // Every refusal cause is set at once. Each assertion clears only the cause just
            // reported, which fixes the order in which causes are checked.
            Situation s = new Situation { Mort = true, EnTeleportation = true, Attache = true, DansLEau = true, AuSol = true, Altitude = 9999f };
            Assert.Equal("mort", Vol.RefusDOuvrir(R, s));
            s.Mort = false;
            Assert.Equal("téléportation en cours", Vol.RefusDOuvrir(R, s));
            s.EnTeleportation = false;
            Assert.Equal("attaché à un siège ou à un bateau", Vol.RefusDOuvrir(R, s));
            s.Attache = false;
            Assert.Equal("dans l'eau", Vol.RefusDOuvrir(R, s));
            s.DansLEau = false;
            Assert.Equal("au sol", Vol.RefusDOuvrir(R, s));
            s.AuSol = false;
            Assert.Equal("trop haut", Vol.RefusDOuvrir(R, s));
            s.Altitude = R.Plafond + 50f;
            // Plafond + 50 no longer counts as too high. With HauteurAuDessusDuSol left at its
            // default, the refusal becomes "trop bas", and a height of 3 clears it.
            Assert.Equal("trop bas", Vol.RefusDOuvrir(R, s));
            s.HauteurAuDessusDuSol = 3f;
            Assert.Equal("pas de planeur équipé", Vol.RefusDOuvrir(R, s));
            s.Planeur = true;
            Assert.Equal("pas assez d'endurance", Vol.RefusDOuvrir(R, s));
            // An equipped glider keeps the wing open even while opening is refused for endurance.
            Assert.False(Vol.DoitFermer(s));
            s.Bonus = true;
            // Bonus alone clears the endurance refusal, and null means opening is allowed.
            Assert.Null(Vol.RefusDOuvrir(R, s));
            Assert.Equal("cyrivan_refus_haut", Vol.CleDuRefus("trop haut"));
            // A null reason maps to the generic refusal key.
            Assert.Equal("cyrivan_envol_refus", Vol.CleDuRefus(null));
            s.Planeur = s.Bonus = false;
            // Only with neither glider nor bonus must the wing close.
            Assert.True(Vol.DoitFermer(s));
        }

        [Fact]
        public void MinuteriesDAtterrissageEtApparition()
        {
            // A vertical of -1.5 resets the timer to 0, while -0.5 adds the step to 0.4.
            Assert.Equal(0f, Vol.TempsPose(0.4f, 0.1f, true, false, -1.5f));
            Assert.Equal(0.5f, Vol.TempsPose(0.4f, 0.1f, true, false, -0.5f), 4);
            // The second flag keeps the timer running even at a fall of -5.
            Assert.Equal(0.5f, Vol.TempsPose(0.4f, 0.1f, false, true, -5f), 4);
            // A NaN step resets the timer instead of spreading NaN.
            Assert.Equal(0f, Vol.TempsPose(0.4f, float.NaN, true, false, 0f));
            Assert.Equal(1f, Vol.TempsAuSol(1f, 0.1f, false));
            // The ground timer grows by the step only while the flag is true.
            Assert.Equal(1.1f, Vol.TempsAuSol(1f, 0.1f, true), 4);
            Assert.False(Vol.ProtectionFinie(0.5f, 2f));
            // Protection ends past 0.5 on the first timer or past 2 on the second. At exactly 0.5
            // and 2 it still holds.
            Assert.True(Vol.ProtectionFinie(0.51f, 0f) && Vol.ProtectionFinie(0f, 2.1f));

            Situation haut = new Situation { HauteurAuDessusDuSol = 50f };
            // At a height of 50 after 1, protection applies. After 31, or in water, it is over.
            Assert.Equal(Vol.Apparition.Proteger, Vol.ApresApparition(haut, 1f));
            Assert.Equal(Vol.Apparition.Fini, Vol.ApresApparition(haut, 31f));
            Assert.Equal(Vol.Apparition.Fini, Vol.ApresApparition(new Situation { DansLEau = true, HauteurAuDessusDuSol = 50f }, 1f));
            // On the ground the state waits instead of ending.
            Assert.Equal(Vol.Apparition.Attendre, Vol.ApresApparition(new Situation { AuSol = true, HauteurAuDessusDuSol = 50f }, 1f));
            // At a height of 3 protection is not needed.
            Assert.Equal(Vol.Apparition.Fini, Vol.ApresApparition(new Situation { HauteurAuDessusDuSol = 3f }, 1f));
            Assert.True(Vol.FinDElanAProteger(haut, true, false));
            // The third flag turns off end-of-boost protection.
            Assert.False(Vol.FinDElanAProteger(haut, true, true));
        }

        [Fact]
        public void MonteeFreinageCoupDeDepartEtFins()
        {
            // At 370 of 400 the climb speed falls from 45 to 25.5. At 85 of 100 with a maximum of
            // 25 it is 15.5, and past the top at 120 it is 6.
            Assert.Equal(25.5f, Ascension.Vitesse(370f, 0f, 400f, 45f), 3);
            Assert.Equal(15.5f, Ascension.Vitesse(85f, 0f, 100f, 25f), 3);
            Assert.Equal(6f, Ascension.Vitesse(120f, 0f, 100f, 45f), 3);
            // The fifth argument keeps the full 45 at 100, while 170 gives 25.5.
            Assert.Equal(45f, Ascension.Vitesse(100f, 0f, 400f, 45f, 200f));
            Assert.Equal(25.5f, Ascension.Vitesse(170f, 0f, 400f, 45f, 200f), 3);
            // The last argument scales the start: 45 becomes 67.5 with 3, 80 becomes 150 with 4,
            // and 1 leaves 45 unchanged.
            Assert.Equal(67.5f, Ascension.VitesseLancee(80f, 0f, 400f, 45f, 3f), 3);
            Assert.Equal(150f, Ascension.VitesseLancee(0f, 0f, 400f, 80f, 4f), 3);
            Assert.Equal(45f, Ascension.VitesseLancee(0f, 0f, 400f, 45f, 1f));
            // Near the top the boost yields the same 25.5 as Vitesse.
            Assert.Equal(25.5f, Ascension.VitesseLancee(370f, 0f, 400f, 45f, 3f), 3);

            // The final flag, with the fourth argument, selects which end is reported: ceiling,
            // summit or under a roof.
            Assert.Equal(Ascension.FinAuPlafond, Ascension.Fin(500f, 0f, 400f, 450f, 1f, 200f, true));
            Assert.Equal(Ascension.FinAuSommet, Ascension.Fin(400f, 0f, 400f, 2400f, 1f, 200f, true));
            Assert.Equal(Ascension.FinSousUnToit, Ascension.Fin(10f, 0f, 400f, 2400f, 1f, 200f, true));
            // Without that flag, 0.5 means blocked, an elapsed 120.1 is too long, and 0.4 with 120
            // is still under way.
            Assert.Equal("montée bloquée par un obstacle", Ascension.Fin(10f, 0f, 400f, 2400f, 0.5f, 200f));
            Assert.Equal("montée trop longue", Ascension.Fin(10f, 0f, 400f, 2400f, 0f, 120.1f));
            Assert.Null(Ascension.Fin(10f, 0f, 400f, 2400f, 0.4f, 120f));
            // A climb that ended on a failure message does not count as complete.
            Assert.False(Ascension.MonteeComplete("montée trop longue"));

            // 1.9 counts as barred and 1.91 does not.
            Assert.True(Ascension.Barree(1.9f, 45f, 0.02f));
            Assert.False(Ascension.Barree(1.91f, 45f, 0.02f));
            Assert.False(Ascension.DepartLibre(10f));
            Assert.True(Ascension.Bloquee(45f, 8.9f));
            // Blocking needs a nonzero first value and a second below 9.
            Assert.False(Ascension.Bloquee(45f, 9f) || Ascension.Bloquee(0f, 0f));
        }

        [Fact]
        public void AffichageDesVitessesMetresViseeEtAnnonces()
        {
            // 50 is multiplied by 3.6 to give 180. NaN and negatives show 0.
            Assert.Equal("180 km/h", Affichage.Vitesse(50f));
            Assert.Equal("0 km/h", Affichage.Vitesse(float.NaN));
            Assert.Equal("0 km/h", Affichage.Vitesse(-3f));
            Assert.Equal("+0 m", Affichage.Gagne(-3f));
            // Gains are rounded, 12.4 to 12, and negatives show +0.
            Assert.Equal("+12 m", Affichage.Gagne(12.4f));
            Assert.True(Affichage.MeriteLeTitre(Ascension.FinAuSommet, 1f));
            // Only a summit end with the value 1 earns the title.
            Assert.False(Affichage.MeriteLeTitre(Ascension.FinAuPlafond, 0.4f) || Affichage.MeriteLeTitre(Ascension.FinSousUnToit, 50f));
            Assert.Equal("$cyrivan_premier_sommet_flametal", Affichage.CleDuPremierSommet(7));
            // The distance is rounded, 212.6 to 213. A NaN distance drops the number.
            Assert.Equal("$cyrivan_tremplin_fer\n$cyrivan_visee_saute 213 m", Affichage.Visee(1, 400f, true, 212.6f));
            Assert.Equal("$cyrivan_tremplin_bois\n$cyrivan_visee_ciel_bouche", Affichage.Visee(-1, 100f, false));
            Assert.Equal("$cyrivan_tremplin_bois\n$cyrivan_visee_saute", Affichage.Visee(0, float.NaN, true));

            // DejaDit is carried by ref between frames so each announcement is made once.
            Affichage.DejaDit dit = default;
            Affichage.ImageDuVol vol = new Affichage.ImageDuVol { VoileOuverte = true, Decroche = true };
            Assert.True(Affichage.QuoiDire(vol, ref dit).Decrochage);
            Affichage.Annonces encore = Affichage.QuoiDire(vol, ref dit);
            // A second frame that still stalls only blinks the wing.
            Assert.True(!encore.Decrochage && encore.VoileClignote);
            Affichage.QuoiDire(new Affichage.ImageDuVol(), ref dit);
            // A frame without stall resets memory, so the next stall is announced again.
            Assert.True(Affichage.QuoiDire(vol, ref dit).Decrochage);

            Affichage.ImageDuVol elan = new Affichage.ImageDuVol { Elan = true, ElanRestant = 20f, ElanDuree = 600f, ElanJusquIci = true };
            Assert.True(Affichage.QuoiDire(elan, ref dit).FinDElanProche);
            // The near-end warning fires only once while the boost keeps going.
            Assert.False(Affichage.QuoiDire(elan, ref dit).FinDElanProche);
            elan.ElanDuree = 25f;
            // With 20 left of a duration of 25, no blink.
            Assert.False(Affichage.QuoiDire(elan, ref dit).ElanClignote);
            Assert.True(Affichage.QuoiDire(new Affichage.ImageDuVol { ElanJusquIci = true }, ref dit).ElanFini);
            // On the ground a finished boost is not announced.
            Assert.False(Affichage.QuoiDire(new Affichage.ImageDuVol { ElanJusquIci = true, AuSol = true }, ref dit).ElanFini);
        }
    }
}
