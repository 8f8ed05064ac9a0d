using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using static EnvolCyriVan.Plugin;

namespace EnvolCyriVan
{
    // La montée : tant que l'effet dure, le jeu lui demande la vitesse du
    // personnage, et on lui dicte la vitesse de montée, pesanteur comprise.
    // Si la tête toucherait un toit, la montée s'arrête là.
    public class SE_Ascension : StatusEffect
    {
        public float Hauteur; // La hauteur visée de la montée
        public float VitesseMax; // La vitesse de montée, au maximum
        public float Facteur = 1f; // Passé au calcul de la vitesse de montée
        // L'altitude du plafond du monde
        public float Plafond;

        private float depart;
        private float dernierY;
        private float secondes;
        private float bloquee;

        // Le motif d'arrêt de la montée. Null tant qu'elle dure.
        public string Fin { get; private set; }

        // Le toit qui a arrêté la montée : nom et couche.
        public string Obstacle { get; private set; }

        // La hauteur gagnée depuis le départ.
        public float Gagne
        {
            get { return dernierY - depart; }
        }

        public override void Setup(Character character)
        {
            base.Setup(character);
            depart = character.transform.position.y;
            dernierY = depart;
        }

        public override void ModifyWalkVelocity(ref Vector3 vel)
        {
            try
            {
                Monter(ref vel);
            }
            catch (System.Exception e)
            {
                // Même garde-fou que le vol : l'erreur n'est écrite qu'une fois
                // et la montée s'arrête.
                Fin = "erreur dans la montée";
                Envol.Erreur("la montée", e);
            }
        }

        private void Monter(ref Vector3 vel)
        {
            if (Fin != null || m_character == null) return;
            float dt = Time.fixedDeltaTime;
            float y = m_character.transform.position.y;
            float voulue = Ascension.VitesseLancee(y, depart, Hauteur, VitesseMax, Facteur, Plafond);
            // Measured climb speed from the real position change, so a blocked body shows a low
            // value even if the asked speed is high.
            float monte = (y - dernierY) / dt;
            dernierY = y;
            // Pas de jugement de blocage pendant les premiers instants.
            secondes += dt;
            // The blocked time restarts at zero on any step that moves well, so only a continuous
            // stall counts.
            bloquee = secondes > 0.4f && Ascension.Bloquee(voulue, monte) ? bloquee + dt : 0f;
            string quoi;
            // The roof look-ahead is this step's planned rise plus the roof margin.
            bool barree = Ascension.Barree(Envol.DistanceDuToit(m_character, voulue * dt + Ascension.MargeDeToit, out quoi), voulue, dt);
            Fin = Ascension.Fin(y, depart, Hauteur, Plafond, bloquee, secondes, barree);
            if (Fin != null)
            {
                // Arrêtée par un toit ou par le plafond du monde, on annule aussi
                // la montée que le jeu voulait.
                if ((barree || Fin == Ascension.FinAuPlafond) && vel.y > 0f) vel.y = 0f;
                if (barree) Obstacle = quoi;
                return;
            }
            // Adds back the speed gravity will remove this step, so the net climb equals the
            // wanted speed; sideways drift is damped by 10% per step.
            vel = new Vector3(vel.x * 0.9f, voulue + Envol.Pesanteur(dt), vel.z * 0.9f);
            Envol.OublierLaChute(m_character);
        }

        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            damage = 0f;
        }

        public override bool IsDone()
        {
            // Once Fin is set it is never cleared, so the climb ends on the next check.
            return Fin != null || base.IsDone();
        }

        public override string GetIconText()
        {
            return Affichage.Gagne(Gagne);
        }
    }

    // Le vol plané : à chaque pas, la vitesse suit le cap, l'avant et la montée
    // sont réglés par le vol, et l'endurance est payée tant qu'on vole.
    public class SE_Planer : StatusEffect
    {
        private bool lance; // Le premier pas lit la vitesse de l'élan.
        private bool decroche;
        private float cap;
        private float avant;
        // La montée déjà payée pendant le vol.
        private float monteePayee;
        // Le rigidbody du joueur, tourné dans le sens du vol.
        private Rigidbody corps;
        // Posé une fois pour toutes si le vol plante : l'erreur s'afficherait
        // à chaque pas et noierait tout le reste.
        private bool enPanne;

        public override void ModifyWalkVelocity(ref Vector3 vel)
        {
            try
            {
                Planer(ref vel);
            }
            catch (System.Exception e)
            {
                // Set for good: the effect then ends and the error is not repeated every step.
                enPanne = true;
                Envol.Erreur("le vol plané", e);
            }
        }

        public override bool IsDone()
        {
            return enPanne || base.IsDone();
        }

        // Vrai quand le vol a décroché.
        public bool Decroche
        {
            get { return decroche; }
        }

        public override string GetIconText()
        {
            return Affichage.Vitesse(avant);
        }

        private void Planer(ref Vector3 vel)
        {
            Player joueur = m_character as Player;
            // On the ground nothing is changed, so normal walking is left to the game.
            if (joueur == null || joueur.IsOnGround()) return;
            ReglagesVol reglages = Envol.Reglages;
            float dt = Time.fixedDeltaTime;
            float voulu = Envol.CapVoulu(joueur);
            if (!lance)
            {
                lance = true;
                Vector3 tiree = new Vector3(vel.x, 0f, vel.z);
                avant = tiree.magnitude;
                // Le cap part de l'élan s'il porte, sinon du regard.
                cap = avant > 1f ? Mathf.Repeat(Mathf.Atan2(tiree.x, tiree.z) * Mathf.Rad2Deg, 360f) : voulu;
                corps = joueur.GetComponent<Rigidbody>();
            }
            bool elan = Envol.AElan(joueur);
            bool plane = Envol.APlaneur(joueur);
            decroche = Vol.Decroche(reglages, decroche, elan, joueur.GetStamina());
            bool vole = !decroche;
            cap = Vol.Cap(cap, voulu, reglages.Virage, dt);
            Vol.PasDElan(reglages, Envol.CommandeDuJoueur(), plane, elan, vole, avant, vel.y, monteePayee, joueur.transform.position.y, dt, out avant, out float monteeVisee, out bool tenue);
            // The paid climb is carried across steps, so stamina is not charged twice for the same
            // height.
            monteePayee = Vol.MonteePayeeSuivante(tenue, monteeVisee, monteePayee, Envol.Pesanteur(dt));
            float vertical = monteeVisee;
            Vector3 direction = Quaternion.Euler(0f, cap, 0f) * Vector3.forward;
            // Gravity is offset only while the vertical speed is held; otherwise the body is allowed
            // to sink.
            if (tenue) vertical += Envol.Pesanteur(dt);
            vel = direction * avant + Vector3.up * vertical;
            float endurance = Vol.Endurance(reglages, elan, dt);
            // Stamina is spent only while flying, never after a stall.
            if (endurance > 0f && vole) joueur.UseStamina(endurance);
            Envol.OublierLaChute(joueur);
            // Le corps est tourné dans le sens du vol.
            if (corps != null) corps.MoveRotation(Quaternion.LookRotation(direction));
        }

        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            damage = 0f;
        }
    }

    // Après le vol : pas de dégâts de chute tant que le personnage ne s'est pas
    // posé pour de bon.
    public class SE_Atterrissage : StatusEffect
    {
        private float pose;
        private float auSol;

        public override void ModifyFallDamage(float baseDamage, ref float damage)
        {
            damage = 0f;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_character == null) return;
            bool sol = m_character.IsOnGround();
            // The touchdown timer also sees swimming and vertical speed, so a bounce or splash
            // does not end protection early.
            pose = Vol.TempsPose(pose, dt, sol, m_character.IsSwimming(), m_character.GetVelocity().y);
            auSol = Vol.TempsAuSol(auSol, dt, sol);
        }

        public override bool IsDone()
        {
            // Ends by normal duration or once the landing timers say the player has truly settled.
            return base.IsDone() || Vol.ProtectionFinie(pose, auSol);
        }

        public override void ResetTime()
        {
            base.ResetTime();
            // A refreshed effect must restart both timers, or old ground time could end it at
            // once.
            pose = 0f;
            auSol = 0f;
        }
    }
}
