/*
 * Flight rules with no Unity types: callers fill a Situation snapshot, pass the ReglagesVol
 * values, and receive decisions and new speeds. RefusDOuvrir and DoitFermer decide when the sail
 * may open or must close. Cibles, PasDElan and MonteePayeeSuivante advance forward and vertical
 * speed each step, with the caller feeding back the previous step's outputs. TempsPose, TempsAuSol
 * and the protection tests decide when a fall should be shielded. Vertical speeds are negative
 * downward.
 */
using System;
using System.Collections.Generic;

namespace EnvolCyriVan
{
    /// <summary>
    ///   <para>Ce qu'on observe avant de décider</para>
    /// </summary>
    public struct Situation
    {
        public float Altitude;
        /// <summary>
        /// The distance down to the ground, compared with HauteurMin and HauteurSansDegats.
        /// </summary>
        public float HauteurAuDessusDuSol;
        public bool AuSol;
        public bool DansLEau;
        public bool Attache;
        public bool Mort;
        public bool EnTeleportation;
        public bool Planeur;
        public bool Bonus;
        public float Endurance;
    }


    /// <summary>
    /// The player's input during flight: none, dive or brake.
    /// </summary>
    public enum Commande
    {
        Aucune,
        Piquer,
        Freiner,
    }


    /// <summary>
    ///   <para>La vie de la voile tenue contre le vent</para>
    /// </summary>
    public static class Vol
    {
        /// <summary>
        /// The extra altitude above Plafond that is tolerated before opening is refused.
        /// </summary>
        public const float MargeAuPlafond = 50f;
        public const float G = 9.81f;

        public const float DescenteDePose = 1f;
        public const float SecondesPose = 0.5f;

        public const float SecondesAuSolMax = 2f;

        /// <summary>
        /// The height above ground below which a fall is not shielded.
        /// </summary>
        public const float HauteurSansDegats = 4f;

        public const float SurveillanceApresApparition = 30f;

        /// <summary>
        /// Chooses the forward and fall speeds to aim for. With no bonus and no stamina, the stall
        /// pair wins regardless of glider or command. Otherwise the glider pair (with forward speed
        /// boosted by FacteurBonus under a bonus) or the simple pair is scaled by the command. With
        /// the defaults, a glider diving under a bonus aims at 14 × 1.8 × 1.5 = 37.8 forward and
        /// 7.5 down.
        /// </summary>
        public static void Cibles(ReglagesVol r, Commande commande, bool planeur, bool bonus, bool endurance, out float avant, out float chute)
        {
            if (!bonus && !endurance)
            {
                avant = r.AvantDecrochage;
                chute = r.ChuteDecrochage;
                return;
            }

            if (planeur)
            {
                avant = r.Avant * (bonus ? r.FacteurBonus : 1f);
                chute = r.Chute;
            }
            else
            {
                avant = r.AvantSimple;
                chute = r.ChuteSimple;
            }

            if (commande == Commande.Piquer)
            {
                avant *= r.FacteurPiqueAvant;
                chute *= r.FacteurPiqueChute;
            }
            else if (commande == Commande.Freiner)
            {
                avant *= r.FacteurFreinAvant;
                chute *= r.FacteurFreinChute;
            }
        }

        /// <summary>
        /// A bonus never stalls. Otherwise a stall starts once stamina is at most 0.5, and once
        /// started it lasts until stamina climbs back to EnduranceMin. Between those two levels,
        /// the state passed in as decrochait is kept.
        /// </summary>
        public static bool Decroche(ReglagesVol r, bool decrochait, bool bonus, float endurance)
        {
            if (bonus) return false;
            if (endurance <= 0.5f) return true;
            return decrochait && endurance < r.EnduranceMin;
        }

        /// <summary>
        /// The stamina spent this step: 3 per second by default, so 0.06 for a 0.02 s step, and
        /// none under a bonus.
        /// </summary>
        public static float Endurance(ReglagesVol r, bool bonus, float dt)
        {
            return bonus ? 0f : r.EnduranceParSeconde * dt;
        }

        /// <summary>
        /// Only slows a fall that is faster than the target; rising or slower falls are returned
        /// unchanged. Falling at -10 with a target of 2.5, braking 30 and dt 0.1 gives min(-7,
        /// -2.5) = -7.
        /// </summary>
        public static float Verticale(float actuelle, float chuteVisee, float freinage, float dt)
        {
            if (actuelle >= -chuteVisee) return actuelle;
            return Math.Min(actuelle + freinage * dt, -chuteVisee);
        }

        /// <summary>
        /// Runs one step of the momentum model and returns the new forward and vertical speeds,
        /// plus whether the vertical target is held. A dt that is zero, negative or NaN leaves both
        /// speeds as given.
        /// </summary>
        public static void PasDElan(ReglagesVol r, Commande commande, bool planeur, bool bonus, bool endurance, float avant, float verticale, float monteePayee, float altitude, float dt, out float nouvelAvant, out float nouvelleVerticale, out bool tenue)
        {
            nouvelAvant = avant;
            nouvelleVerticale = verticale;
            tenue = false;
            if (!(dt > 0f)) return;

            // With momentum off, or while stalled, speeds simply move toward the targets from
            // Cibles.
            if (!r.VitesseQuiSeGagne || (!bonus && !endurance))
            {
                float avantVise;
                float chuteVisee;
                Cibles(r, commande, planeur, bonus, endurance, out avantVise, out chuteVisee);
                Viser(r, avant, avantVise, verticale, chuteVisee, dt, out nouvelAvant, out nouvelleVerticale, out tenue);
                return;
            }

            float plancher;
            float chutePlanchee;
            // plancher is the cruise forward speed with no command. Under a bonus, the floor is
            // the larger of the glider and simple cruise speeds.
            Cibles(r, Commande.Aucune, planeur, bonus, true, out plancher, out chutePlanchee);
            float minimum = plancher;
            if (bonus)
            {
                float autrePlancher;
                float autreChute;
                Cibles(r, Commande.Aucune, !planeur, true, true, out autrePlancher, out autreChute);
                minimum = Math.Max(minimum, autrePlancher);
            }

            // Braking trades forward speed for climb. When forward speed is already at the floor,
            // it just aims at the brake targets instead.
            if (commande == Commande.Freiner)
            {
                if (avant <= minimum)
                {
                    float avantVise;
                    float chuteVisee;
                    Cibles(r, Commande.Freiner, planeur, bonus, true, out avantVise, out chuteVisee);
                    Viser(r, avant, avantVise, verticale, chuteVisee, dt, out nouvelAvant, out nouvelleVerticale, out tenue);
                    return;
                }

                // A fall faster than one step of braking is slowed first, stopping at zero, before
                // any climb starts.
                if (verticale < -r.Freinage * dt)
                {
                    nouvelleVerticale = Math.Min(0f, verticale + r.Freinage * dt);
                    tenue = true;
                    return;
                }

                // libre is upward speed that was already paid for and is still present, so it is
                // not bought twice.
                float libre = Math.Min(Math.Max(0f, verticale), Math.Max(0f, monteePayee));
                // Forward speed drops by Cabrer per second but not below the floor, and the
                // kinetic energy lost, scaled by Rendement, buys climb. Solving montee²/2 +
                // g·dt·montee = libre²/2 + perdu gives the climb. With the defaults, avant 30,
                // floor 14, dt 0.1 and libre 0 give prochain 29.4, perdu ≈ 14.26 and montee ≈ 4.45
                // m/s.
                float prochain = Math.Max(minimum, avant - r.Cabrer * dt);
                float perdu = r.Rendement * (avant * avant - prochain * prochain) / 2f;
                float poids = G * dt;
                float montee = -poids + (float)Math.Sqrt(poids * poids + libre * libre + 2f * perdu);
                // Climb is capped at MonteeMax. The energy that the capped climb actually costs is
                // then recomputed, and only that much is taken from forward speed, still not below
                // the floor.
                if (montee > r.MonteeMax)
                {
                    montee = r.MonteeMax;
                    float perduAPayer = Math.Max(0f, (G * montee * dt + (montee * montee - libre * libre) / 2f) / r.Rendement);
                    prochain = (float)Math.Sqrt(Math.Max(minimum * minimum, avant * avant - 2f * perduAPayer));
                }

                // At or above the ceiling the climb is dropped, but the forward speed is still
                // spent.
                if (altitude >= r.Plafond) montee = 0f;
                nouvelAvant = prochain;
                nouvelleVerticale = montee;
                tenue = true;
                return;
            }

            // When diving, forward speed above the maximum decays toward it. Below the maximum, it
            // first accelerates to cruise speed, then gains from any fall beyond the cruise fall
            // rate. That gain is scaled by Rendement, divided by the speed (at least 1, so the
            // division is never by zero), and capped at the maximum.
            if (commande == Commande.Piquer)
            {
                // The maximum depends on glider and bonus but is never below cruise speed.
                float maximum = Math.Max(plancher, planeur ? (bonus ? r.VitesseMaxElan : r.VitesseMaxPlaneur) : r.VitesseMaxSimple);
                if (avant > maximum)
                {
                    nouvelAvant = Math.Max(maximum, avant - (avant - maximum) * dt / r.TempsDeRetour);
                }
                else
                {
                    float prochain = avant < plancher ? Avant(avant, plancher, r.Acceleration, dt) : avant;
                    float pesanteur = Math.Max(0f, -verticale - chutePlanchee);
                    prochain += r.Rendement * G * pesanteur / Math.Max(prochain, 1f) * dt;
                    nouvelAvant = Math.Min(prochain, maximum);
                }

                float chuteEnPique = Math.Max(r.ChutePique, chutePlanchee);
                nouvelleVerticale = Verticale(verticale, chuteEnPique, r.Freinage, dt);
                // The target counts as held once the fall has reached it, within 0.01.
                tenue = nouvelleVerticale <= -chuteEnPique + 0.01f;
                return;
            }

            // With no command, speed above cruise loses a share of the excess each step: 30 with
            // cruise 14, dt 0.1 and TempsDeRetour 6 gives 30 − 16 × 0.1 / 6 ≈ 29.73. Speed below
            // cruise accelerates linearly.
            nouvelAvant = avant > plancher
                ? Math.Max(plancher, avant - (avant - plancher) * dt / r.TempsDeRetour)
                : Avant(avant, plancher, r.Acceleration, dt);
            nouvelleVerticale = Verticale(verticale, chutePlanchee, r.Freinage, dt);
            tenue = nouvelleVerticale <= -chutePlanchee + 0.01f;
        }

        /// <summary>
        /// Carries paid-for climb into the next step. It is zero while not rising. While the target
        /// is not held, the stored value loses this step's share of gravity. While held, it becomes
        /// the current upward speed.
        /// </summary>
        public static float MonteePayeeSuivante(bool tenue, float verticale, float monteePayee, float pesanteurDuPas)
        {
            if (verticale <= 0f) return 0f;
            if (!tenue) return Math.Max(0f, monteePayee - pesanteurDuPas);
            return verticale;
        }

        private static void Viser(ReglagesVol r, float avant, float avantVise, float verticale, float chuteVisee, float dt, out float nouvelAvant, out float nouvelleVerticale, out bool tenue)
        {
            nouvelAvant = Avant(avant, avantVise, r.Acceleration, dt);
            nouvelleVerticale = Verticale(verticale, chuteVisee, r.Freinage, dt);
            tenue = nouvelleVerticale <= -chuteVisee + 0.01f;
        }

        /// <summary>
        /// Steps toward the target by at most acceleration × dt, and lands exactly on it when
        /// within one step. For example, 10 toward 14 with acceleration 10 and dt 0.1 gives 11.
        /// </summary>
        public static float Avant(float actuelle, float cible, float acceleration, float dt)
        {
            float pas = acceleration * dt;
            if (Math.Abs(cible - actuelle) <= pas) return cible;
            return actuelle + Math.Sign(cible - actuelle) * pas;
        }

        /// <summary>
        /// Turns a heading in degrees toward the wanted one by the shorter way, at most virage × dt
        /// per call. From 350 toward 10 the gap wraps to 20; at 90°/s and dt 0.1 it is clipped to
        /// 9, giving 359. A gap of exactly 180 turns the positive way.
        /// </summary>
        public static float Cap(float cap, float voulu, float virage, float dt)
        {
            float ecart = Modulo(voulu - cap, 360f);
            if (ecart > 180f) ecart -= 360f;

            float applicable = virage * dt;
            if (ecart > applicable) ecart = applicable;
            else if (ecart < -applicable) ecart = -applicable;

            return Modulo(cap + ecart, 360f);
        }

        /// <summary>
        ///   <para>Pourquoi la voile ne s'ouvre pas</para>
        /// </summary>
        public static readonly Dictionary<string, string[]> MessagesDesRefus = new Dictionary<string, string[]>
        {
            { "mort",                       new[] { "cyrivan_refus_mort", "La voile ne s'ouvre pas : tu es mort", "The sail will not open: you are dead" } },
            { "téléportation en cours",     new[] { "cyrivan_refus_teleportation", "La voile ne s'ouvre pas pendant une téléportation", "The sail will not open while teleporting" } },
            { "attaché à un siège ou à un bateau", new[] { "cyrivan_refus_attache", "La voile ne s'ouvre pas : tu es assis ou à bord", "The sail will not open: you are seated or on board" } },
            { "dans l'eau",                 new[] { "cyrivan_refus_eau", "La voile ne s'ouvre pas dans l'eau", "The sail will not open in water" } },
            { "au sol",                     new[] { "cyrivan_refus_sol", "La voile ne s'ouvre pas au sol", "The sail will not open on the ground" } },
            { "trop haut",                  new[] { "cyrivan_refus_haut", "La voile ne s'ouvre pas : trop haut", "The sail will not open: too high" } },
            { "trop bas",                   new[] { "cyrivan_refus_bas", "La voile ne s'ouvre pas : trop bas", "The sail will not open: too low" } },
            { "pas de planeur équipé",      new[] { "cyrivan_refus_planeur", "La voile ne s'ouvre pas : aucun planeur équipé", "The sail will not open: no glider equipped" } },
            { "pas assez d'endurance",      new[] { "cyrivan_refus_endurance", "La voile ne s'ouvre pas : pas assez d'endurance", "The sail will not open: not enough stamina" } },
        };

        /// <summary>
        /// The checks run in this order and the first failure is returned; null means the sail may
        /// open. A bonus lifts the glider and stamina requirements, and the altitude limit allows
        /// MargeAuPlafond above the ceiling.
        /// </summary>
        public static string RefusDOuvrir(ReglagesVol r, Situation s)
        {
            if (s.Mort) return "mort";
            if (s.EnTeleportation) return "téléportation en cours";
            if (s.Attache) return "attaché à un siège ou à un bateau";
            if (s.DansLEau) return "dans l'eau";
            if (s.AuSol) return "au sol";
            if (s.Altitude > r.Plafond + Vol.MargeAuPlafond) return "trop haut";
            if (s.HauteurAuDessusDuSol < r.HauteurMin) return "trop bas";
            if (!s.Planeur && !s.Bonus) return "pas de planeur équipé";
            if (!s.Bonus && s.Endurance < r.EnduranceMin) return "pas assez d'endurance";
            return null;
        }

        /// <summary>
        ///   <para>La clé de localisation du refus</para>
        /// </summary>
        public static string CleDuRefus(string refus)
        {
            string[] message;
            return refus != null && MessagesDesRefus.TryGetValue(refus, out message) ? message[0] : "cyrivan_envol_refus";
        }

        /// <summary>
        /// Unlike opening, closing ignores altitude and stamina.
        /// </summary>
        public static bool DoitFermer(Situation s)
        {
            return s.AuSol || s.DansLEau || s.Attache || s.Mort || s.EnTeleportation || (!s.Planeur && !s.Bonus);
        }

        /// <summary>
        ///   <para>Quand le personnage se pose</para>
        /// </summary>
        public static bool SePose(Situation s) => (s.AuSol || s.DansLEau) && !s.Attache && !s.Mort;

        /// <summary>
        /// Counts time spent settled, meaning swimming or on the ground while falling slower than 1
        /// m/s. Any other state, or a non-finite or negative input, resets it to 0.
        /// </summary>
        public static float TempsPose(float pose, float dt, bool auSol, bool nage, float vitesseVerticale)
        {
            if (!Nombre.Fini(dt) || dt < 0f || !Nombre.Fini(pose)) return 0f;
            return nage || (auSol && Nombre.Fini(vitesseVerticale) && vitesseVerticale > -1.0f)
                ? pose + dt
                : 0f;
        }

        /// <summary>
        /// Counts total grounded time: leaving the ground keeps the count instead of resetting it,
        /// while invalid input resets it to 0.
        /// </summary>
        public static float TempsAuSol(float auSolDepuis, float dt, bool auSol)
        {
            if (!Nombre.Fini(dt) || dt < 0f || !Nombre.Fini(auSolDepuis)) return 0f;
            return auSol ? auSolDepuis + dt : auSolDepuis;
        }

        /// <summary>
        /// Protection ends after half a second settled, or after two seconds of grounded time in
        /// total.
        /// </summary>
        public static bool ProtectionFinie(float tempsPose, float tempsAuSol) => tempsPose > SecondesPose || tempsAuSol > SecondesAuSolMax;

        /// <summary>
        /// A fall is shielded only while airborne, not in water, not seated, alive, and at least
        /// HauteurSansDegats above the ground.
        /// </summary>
        public static bool ChuteAProteger(Situation s)
        {
            return !s.AuSol && !s.DansLEau && !s.Attache && !s.Mort && s.HauteurAuDessusDuSol >= HauteurSansDegats;
        }

        /// <summary>
        /// Unlike ChuteAProteger, this test has no height requirement.
        /// </summary>
        public static bool ErreurAProteger(bool volait, Situation s)
        {
            return volait && !s.AuSol && !s.DansLEau && !s.Attache && !s.Mort;
        }

        /// <summary>
        /// True when the caller reports momentum flight until now, the bonus is gone, no glider
        /// sail is open, and the fall qualifies.
        /// </summary>
        public static bool FinDElanAProteger(Situation s, bool elanJusquIci, bool voileDePlaneurOuverte)
        {
            return elanJusquIci && !s.Bonus && !voileDePlaneurOuverte && ChuteAProteger(s);
        }

        public enum Apparition
        {
            Attendre,
            Proteger,
            Fini,
        }

        /// <summary>
        /// Watches a fresh spawn. After 30 s, or in water, the watch ends. A qualifying fall is
        /// shielded. Being within 4 m of the ground also ends the watch; otherwise it keeps
        /// waiting.
        /// </summary>
        public static Apparition ApresApparition(Situation s, float secondesDepuisLApparition)
        {
            if (secondesDepuisLApparition > SurveillanceApresApparition) return Apparition.Fini;
            if (s.DansLEau) return Apparition.Fini;
            if (ChuteAProteger(s)) return Apparition.Proteger;
            return s.HauteurAuDessusDuSol < HauteurSansDegats ? Apparition.Fini : Apparition.Attendre;
        }

        /// <summary>
        /// Gives the glide distance from height and the ratio of the two speeds: 100 m at 14
        /// forward and 2.5 down gives 560 m. A fall speed of zero or less gives 0.
        /// </summary>
        public static float Portee(float hauteur, float avant, float chute)
        {
            return chute <= 0f ? 0f : hauteur * avant / chute;
        }

        /// <summary>
        /// C#'s % keeps the sign of the dividend, so a negative remainder is shifted up: -340 mod
        /// 360 gives 20.
        /// </summary>
        private static float Modulo(float valeur, float module)
        {
            float reste = valeur % module;
            return reste < 0f ? reste + module : reste;
        }
    }

    internal static class Nombre
    {
        /// <summary>
        /// NaN and both infinities count as not finite.
        /// </summary>
        internal static bool Fini(float x) => !float.IsNaN(x) && !float.IsInfinity(x);
    }
}
