// Un test court par travail du mod, à travers le mod tel que le chargeur le charge et que la
// boucle d'images le fait tourner.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static EnvolCyriVan.Tests.Essai;

namespace EnvolCyriVan.Tests
{
    public class TravauxTests
    {
        /// <summary>
        /// Reads the player's shared sail value under the hash of Plugin.CleVoile, which is 0 while
        /// it was never set; T06 expects 1 after a climb and 2 after a jump.
        /// </summary>
        private static int Voile(Player p) => p.GetComponent<ZNetView>().GetZDO().GetInt(Plugin.CleVoile.GetStableHashCode());

        [Fact]
        public void T01_ChargementEcritLesReglagesEtEnregistreLeContenu()
        {
            // With no file yet, loading writes every section with its defaults and bilingual ##
            // description lines. It also registers four status effects, three hammer pieces and
            // one recipe named Glider.
            Partir();
            Assert.True(Dit("Planeur, trois tremplins et quatre effets enregistrés."));
            string fichier = File.ReadAllText(Fichier);
            foreach (string section in new[] { "[Planeur]", "[Elan du tremplin]", "[Monde]", "[Sons]", "[Tremplin 1]", "[Tremplin 3]" })
                Assert.Contains(section, fichier);
            Assert.Contains("## Glider forward speed, in metres per second.\n## FR : Vitesse d'avance du planeur", fichier);
            Assert.Contains("VitesseAvant = 14\n", fichier);
            Assert.Equal(4, ObjectDB.instance.m_StatusEffects.Count);
            Assert.Equal(3, Jotunn.Managers.PrefabManager.Instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces.Count);
            Assert.Equal("Glider", Localization.instance.Localize(ObjectDB.instance.m_recipes.Single().m_item.m_itemData.m_shared.m_name));
        }

        [Fact]
        public void T02_RecettesLuesDansLeFichierOuRefusees()
        {
            // The file exists before the host starts, so its values are read in place of the
            // defaults. Sections count from 1. The first springboard keeps its original recipe
            // because Wood:0 is refused, while the second takes Wood 3 and Resin 1.
            PartirAvec("[Tremplin 1]\nRecette = Wood:0\n[Tremplin 2]\nRecette = Wood:3, Resin:1\n[Planeur]\nRecette = Pierre:3,Wood:2\n", "menu");
            Assert.True(Dit("Recette du tremplin 1 refusée (« Wood:0 ») : « Wood:0 » ne s'écrit pas Nom:quantité"));
            Assert.True(Dit("Recette du planeur refusée (« Pierre:3,Wood:2 ») : « Pierre » n'est pas un matériau du jeu. La recette d'origine est utilisée."));
            // The menu command lists each hammer piece and the recipe with the ingredient list in
            // force, whether accepted or the original.
            Assert.True(Dit("Marteau : Wooden springboard (piece_workbench) : Wood 20, DeerHide 6, LeatherScraps 10, Resin 10"));
            Assert.True(Dit("Marteau : Iron springboard (forge) : Wood 3, Resin 1"));
            Assert.True(Dit("Recette : Glider (piece_workbench) : Feathers 40, LinenThread 20, FineWood 20, LeatherScraps 20"));
        }

        [Fact]
        public void T03_TexteDuTremplinViseHauteurBorneeOuCielBouche()
        {
            // The tremplin command counts from 0, so tremplin 1 places the second springboard, the
            // iron one, whose hover text promises 400 m.
            var hote = Partir("tremplin 1", "viser");
            Assert.True(Dit("Visé : Iron springboard | Iron springboard | Jump on it: lift of 400 m"));
            // After Monde AltitudeMaximale is set to 300 and 1.1 s pass, the promised lift shows
            // as 300 m.
            Jouer(hote, "reglage Monde AltitudeMaximale 300", "attendre 1.1", "viser");
            Assert.True(Dit("Jump on it: lift of 300 m"));
            // A roof 4 m up replaces the lift line with the blocked-sky warning.
            Jouer(hote, "toit 4", "attendre 0.6", "viser");
            Assert.True(Dit("Iron springboard | Sky blocked above: it will most likely not launch"));
        }

        [Fact]
        public void T04_DecollageDepuisLeTremplinRefuseSousUnToit()
        {
            // Jumping on springboard 0 starts both the climb and the momentum effects. The log
            // reports it as springboard 1, 100 m at 25 m/s after a 62 m/s start.
            Partir("tremplin 0", "attendre 1", "appuyer Jump");
            Assert.True(A(Plugin.HashAscension) && A(Plugin.HashElan));
            Assert.True(Dit("Décollage : tremplin 1, 100 m à 25 m/s (départ à 62 m/s)."));
            Assert.True(Dit("Message (centre) : Lift-off!"));

            // Under a roof the take-off is refused, naming the static_solid layer that was hit,
            // and neither effect starts.
            Partir("toit 4", "tremplin 0", "attendre 1", "appuyer Jump", "attendre 1");
            Assert.True(Dit("Message (centre) : The sky is not clear above the springboard"));
            Assert.True(Dit("Décollage refusé : tremplin 1, toit, couche static_solid"));
            Assert.False(A(Plugin.HashAscension) || A(Plugin.HashElan));
        }

        [Fact]
        public void T05_MonteeJusquAuSommetEtTitreUneFoisParPersonnage()
        {
            // The climb icon reads like +N m, and after 1.5 s N lies between 40 and 95 of the 100
            // m.
            var hote = Partir("tremplin 0", "attendre 1", "appuyer Jump", "attendre 1.5");
            int gagne = int.Parse(Effet(Plugin.HashAscension).GetIconText().Trim('+', ' ', 'm'));
            Assert.InRange(gagne, 40, 95);
            // Six more seconds reach the summit, which ends the climb and gives the First flight
            // title.
            Jouer(hote, "attendre 6");
            Assert.True(Dit("Fin de la montée : sommet atteint, 100 m gagnés."));
            Assert.False(A(Plugin.HashAscension));
            Assert.True(Dit("Titre : First flight"));
            // A second climb 60 s later reports the summit as already seen. AddKnownLocationName
            // writes a Titre line only for a name the player does not know yet, so exactly one
            // appears.
            Jouer(hote, "attendre 60", "tremplin 0", "attendre 1", "appuyer Jump", "attendre 8");
            Assert.True(Dit("Premier sommet du tremplin 1 : déjà vu par ce personnage."));
            Assert.Equal(1, Combien("Titre : "));
        }

        [Fact]
        public void T06_LaVoileSOuvreApresLaMonteeOuAuSautEtDitSesRefus()
        {
            // After the climb the sail opens without a jump and the shared sail value is 1.
            Partir("tremplin 0", "attendre 1", "appuyer Jump", "attendre 8");
            Assert.True(A(Plugin.HashPlaner));
            Assert.Equal(1, Voile(Joueur));

            // Without the glider equipped, a jump from 50 m opens nothing and shows no corner
            // message. Equipped with 5 stamina the sail is refused with a message; with 100 it
            // opens and the value becomes 2.
            var hote = Partir("apparaitre 50", "appuyer Jump");
            Assert.False(A(Plugin.HashPlaner));
            Assert.False(Dit("Message (coin)"));
            Jouer(hote, "equiper", "endurance 5", "appuyer Jump");
            Assert.True(Dit("Message (coin) : The sail will not open: not enough stamina"));
            Jouer(hote, "endurance 100", "appuyer Jump");
            Assert.True(A(Plugin.HashPlaner));
            Assert.Equal(2, Voile(Joueur));
        }

        [Fact]
        public void T07_LeVolSuitLaCameraPiqueRedresseEtDecroche()
        {
            // Looking at 90 degrees sends the flight along +x. The default 14 m/s shows as 50
            // km/h, and about 13.9 m/s over 2 s covers about 28 m, inside 20 to 32 m, with almost
            // no drift on z.
            var hote = Partir("equiper", "apparaitre 300", "appuyer Jump", "attendre 1", "regarder 90", "attendre 4");
            Vector3 avant = Joueur.transform.position;
            Jouer(hote, "attendre 2");
            Vector3 apres = Joueur.transform.position;
            Assert.InRange(apres.x - avant.x, 20f, 32f);
            Assert.InRange(apres.z - avant.z, -1f, 1f);
            Assert.Equal("50 km/h", Effet(Plugin.HashPlaner).GetIconText());
            Assert.True(Joueur.GetStamina() < 100f);
            // Holding Forward dives and takes the speed along x past 25 m/s; holding Backward then
            // pulls up, so height rises.
            Jouer(hote, "tenir Forward 4");
            Assert.True(Joueur.GetVelocity().x > 25f);
            float hauteur = Joueur.transform.position.y;
            Jouer(hote, "tenir Backward 2");
            Assert.True(Joueur.transform.position.y > hauteur);
            // At 1 stamina the sail stalls. The warning shows once over 3 s, the sail stays open
            // and the fall settles near -7 m/s.
            Jouer(hote, "endurance 1", "attendre 3");
            Assert.Equal(1, Combien("Message (coin) : Out of stamina: the sail stalls"));
            Assert.True(A(Plugin.HashPlaner));
            Assert.InRange(Joueur.GetVelocity().y, -7.1f, -6.9f);
        }

        [Fact]
        public void T08_FermetureAtterrissageEtProtections()
        {
            // A second jump in the air closes the sail, and the fall from about 20 m then costs
            // health.
            Partir("equiper", "apparaitre 20", "appuyer Jump", "attendre 1", "appuyer Jump", "attendre 4");
            Assert.False(A(Plugin.HashPlaner));
            Assert.True(Joueur.m_health < 100f);

            // Closing the sail after a springboard climb leads to a long fall, yet health stays at
            // 100, so the landing protection removed all the damage.
            Partir("tremplin 0", "attendre 1", "appuyer Jump", "attendre 8", "appuyer Jump", "attendre 20");
            Assert.True(Dit("Joueur tombe de") && Joueur.m_health == 100f);

            // The line Jeu : bruit d'atterrissage comes only from Character's default m_onLand
            // handler, so the game's landing sound played. The sail closes and no damage is taken.
            Partir("equiper", "apparaitre 30", "appuyer Jump", "attendre 30");
            Assert.True(Dit("Atterrissage sous la voile : bruit d'atterrissage du jeu joué.") && Dit("Jeu : bruit d'atterrissage."));
            Assert.True(Joueur.m_health == 100f && !A(Plugin.HashPlaner));

            // With water at 5 m the same handler finds the landing point at the surface and logs a
            // splash.
            Partir("eau 5", "equiper", "apparaitre 30", "appuyer Jump", "attendre 30");
            Assert.True(Dit("Arrivée dans l'eau sous la voile") && Dit("Jeu : éclaboussure"));

            // Spawning 30 m up with no sail is also protected, so the 30 m fall does no damage.
            Partir("apparaitre 30", "attendre 5");
            Assert.True(Dit("Protection d'atterrissage : apparu en l'air, 30 m de vide dessous.") && Joueur.m_health == 100f);

            // A 40 s momentum and a 1500 m springboard outlast the climb, so both the
            // thirty-seconds warning and the end message appear. Both the momentum-ended and the
            // climb-ended protections hold, and health stays at 100.
            Partir("reglage Elan du tremplin DureeEnSecondes 40", "reglage Tremplin 1 Hauteur 1500", "attendre 1.1",
                "tremplin 0", "attendre 1", "appuyer Jump", "attendre 80");
            Assert.True(Dit("Message (coin) : Springboard momentum ends in thirty seconds") && Dit("Message (coin) : Springboard momentum is over"));
            Assert.True(Dit("Protection d'atterrissage : élan fini en l'air"));
            Assert.True(Dit("Protection d'atterrissage : montée finie sans voile possible"));
            Assert.True(Joueur.m_health == 100f);
        }

        [Fact]
        public void T09_LaVoileDUnAutreJoueurSeVoitEtSEntend()
        {
            // The other player's shared sail value drives what is seen: 2 adds a child named
            // cyrivan_voile with a wing-flap sound, and 0 removes it with an equip sound.
            var hote = Partir("autre voile 0", "attendre 0.5", "autre voile 2", "attendre 0.5");
            Player autre = Player.GetAllPlayers().Single(p => p != Joueur);
            Assert.NotNull(autre.transform.Find("cyrivan_voile"));
            Assert.True(Dit("♪ sfx_vulture_wing_flap : volume 0.65, hauteur 0.90 (Autre joueur)"));
            Jouer(hote, "autre voile 0", "attendre 0.5");
            Assert.Null(autre.transform.Find("cyrivan_voile"));
            Assert.True(Dit("♪ sfx_equip : volume 0.40, hauteur 1.00 (Autre joueur)"));
            // Take-off value 9 fits the packing in SonsTests, counter 2 with rank 1. It is heard
            // as springboard 2 with the physical bounce, played in the world rather than on a
            // player.
            Jouer(hote, "autre decollage 9", "attendre 0.5");
            Assert.True(Dit("Décollage d'un autre joueur entendu : tremplin 2, rebond physique"));
            Assert.True(Dit("♪ sfx_catapult_shoot : volume 0.40, hauteur 1.00 (dans le monde)"));
        }

        [Fact]
        public void T10_SonsDuVolEtCoupure()
        {
            // A flight from springboard 0 plays the take-off, swing and flap sounds and at least
            // one catch_air_ sound. The wind loop plays on an AudioSource under the mod's object.
            var hote = Partir("tremplin 0", "attendre 1", "appuyer Jump", "attendre 12");
            Assert.True(Dit("♪ sfx_land : volume 0.55, hauteur 1.05 (Joueur)"));
            Assert.True(Dit("♪ sfx_battleaxe_swing_wosh : volume 0.30, hauteur 1.10 (Joueur)"));
            Assert.True(Dit("♪ sfx_vulture_wing_flap : volume 0.65"));
            Assert.True(Dit("♪ catch_air_"));
            AudioSource vent = hote.Mod.gameObject.GetComponentInChildren<AudioSource>();
            Assert.True(vent.isPlaying);
            // The wind volume stays within 0.01 of VentDuVol.Volume for the player's current
            // speed.
            Assert.InRange(vent.volume, VentDuVol.Volume(Joueur.GetVelocity().magnitude) - 0.01f, VentDuVol.Volume(Joueur.GetVelocity().magnitude) + 0.01f);

            // With Sons Actifs false the flight still runs, but no ♪ line is logged at all.
            Partir("reglage Sons Actifs false", "tremplin 0", "attendre 1", "appuyer Jump", "attendre 12");
            Assert.True(A(Plugin.HashPlaner));
            Assert.False(Dit("♪"));
        }

        [Fact]
        public void T11_MusiqueDuVolLaissePasserLeLieuPuisRendue()
        {
            // After 25 s of flight from the iron springboard, the flight tune sailing is heard.
            var hote = Partir("tremplin 1", "attendre 1", "appuyer Jump", "attendre 25");
            Assert.Equal("sailing", MusicMan.instance.Entendue);
            // Entering the Donjon location lets its tune through, and leaving it brings sailing
            // back.
            Jouer(hote, "lieu Donjon", "attendre 1");
            Assert.Equal("Donjon", MusicMan.instance.Entendue);
            Assert.True(Dit("Musique du vol : « sailing » laisse passer « Donjon »"));
            Jouer(hote, "lieu", "attendre 1");
            Assert.Equal("sailing", MusicMan.instance.Entendue);
            // After 200 s more the flight music is removed and the biome ambiance returns.
            Jouer(hote, "attendre 200");
            Assert.True(Dit("Musique du vol : « sailing » retirée."));
            Assert.Equal("ambiance du biome", MusicMan.instance.Entendue);
        }

        [Fact]
        public void T12_ReglageChangeEnJeuPrisEnCompteEtBorne()
        {
            // A setting changed mid-flight is written to the file and applied, but capped: 100 m/s
            // shows as 216 km/h, which is 60 m/s.
            Partir("equiper", "apparaitre 300", "appuyer Jump", "attendre 1", "reglage Planeur VitesseAvant 100", "attendre 8");
            Assert.Contains("VitesseAvant = 100\n", File.ReadAllText(Fichier));
            Assert.Equal("216 km/h", Effet(Plugin.HashPlaner).GetIconText());
        }

        [Fact]
        public void T13_TextesEnFrancaisQuandLeJeuEstEnFrancais()
        {
            // Switching the game language switches the mod's messages at once, from French back to
            // English.
            var hote = Partir("langue French", "equiper", "apparaitre 50", "endurance 5", "appuyer Jump");
            Assert.True(Dit("Message (coin) : La voile ne s'ouvre pas : pas assez d'endurance"));
            Jouer(hote, "langue English", "appuyer Jump");
            Assert.True(Dit("Message (coin) : The sail will not open: not enough stamina"));
        }
    }
}
