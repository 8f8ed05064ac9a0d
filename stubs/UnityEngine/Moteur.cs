// Doublure du moteur Unity : la boucle d'images (0,02 s chacune), le cycle de vie des
// composants trouvé par son nom, les coroutines, les destructions différées, le temps,
// le hasard, et la sortie où le moteur et le jeu écrivent leurs lignes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Moteur
    {
        public const float Pas = 0.02f;

        private static readonly List<MonoBehaviour> comportements = new List<MonoBehaviour>();
        internal static readonly List<Collider> collisions = new List<Collider>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> aDetruire = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodes = new Dictionary<(Type, string), MethodInfo>();

        // Un monde neuf : plus aucun objet, le temps à zéro.
        public static void Reinitialiser()
        {
            comportements.Clear();
            collisions.Clear();
            coroutines.Clear();
            aDetruire.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            // A fixed seed of 7 makes every run draw the same numbers, whereas Unity seeds its
            // generator differently at each start.
            Random.hasard = new System.Random(7);
        }

        internal static void Inscrire(Component composant)
        {
            if (composant is MonoBehaviour comportement) comportements.Add(comportement);
            if (composant is Collider collision) collisions.Add(collision);
        }

        // Awake pour chaque comportement qui vit désormais dans la hiérarchie active.
        internal static void Reveiller(GameObject objet)
        {
            if (!objet.activeInHierarchy) return;
            foreach (MonoBehaviour comportement in objet.GetComponentsInChildren<MonoBehaviour>())
            {
                if (comportement.eveille || comportement.detruit) continue;
                comportement.eveille = true;
                Appeler(comportement, "Awake");
            }
        }

        private static bool Vivant(MonoBehaviour c) => !c.detruit && c.eveille && c.enabled && c.gameObject.activeInHierarchy;

        private static void Appeler(MonoBehaviour comportement, string nom)
        {
            Type type = comportement.GetType();
            if (!methodes.TryGetValue((type, nom), out MethodInfo methode))
            {
                for (Type t = type; methode == null && t != null; t = t.BaseType)
                    methode = t.GetMethod(nom, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methodes[(type, nom)] = methode;
            }
            methode?.Invoke(comportement, null);
        }

        // Une image : Start une fois, FixedUpdate, Update, un pas de chaque coroutine, puis les destructions dues.
        public static void Image()
        {
            Time.frameCount++;
            Time.time += Pas;
            List<MonoBehaviour> presents = comportements.ToList();
            foreach (MonoBehaviour c in presents.Where(Vivant).Where(c => !c.demarre).ToList())
            {
                c.demarre = true;
                Appeler(c, "Start");
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity may run it zero or
            // several times per frame, depending on the time elapsed.
            foreach (MonoBehaviour c in presents) if (Vivant(c) && c.demarre) Appeler(c, "FixedUpdate");
            foreach (MonoBehaviour c in presents) if (Vivant(c) && c.demarre) Appeler(c, "Update");
            foreach (Coroutine routine in coroutines.ToList())
                if (routine.proprietaire.detruit || !routine.pas.MoveNext()) coroutines.Remove(routine);
            foreach (KeyValuePair<Object, float> due in aDetruire.Where(d => d.Value <= Time.time + 1e-4f).ToList())
            {
                aDetruire.Remove(due);
                Detruire(due.Key);
            }
        }

        public static void Attendre(float secondes)
        {
            for (int i = (int)Math.Round(secondes / Pas); i > 0; i--) Image();
        }

        internal static Coroutine Lancer(MonoBehaviour proprietaire, IEnumerator pas)
        {
            Coroutine routine = new Coroutine { proprietaire = proprietaire, pas = pas };
            // Comme le moteur : la coroutine court jusqu'à son premier yield tout de suite.
            if (pas.MoveNext()) coroutines.Add(routine);
            return routine;
        }

        internal static void DetruireDans(Object objet, float secondes)
        {
            if (objet is null) return;
            aDetruire.Add(new KeyValuePair<Object, float>(objet, Time.time + secondes));
        }

        internal static void Detruire(Object objet)
        {
            if (objet is null || objet.detruit) return;
            if (objet is GameObject go)
            {
                foreach (Transform enfant in go.transform.enfants.ToList()) Detruire(enfant.gameObject);
                foreach (Component composant in go.composants.ToList()) if (!(composant is Transform)) Detruire(composant);
                go.transform.SetParent(null, false);
                go.transform.detruit = true;
            }
            else if (objet is Component composant)
            {
                composant.gameObject.composants.Remove(composant);
                if (composant is MonoBehaviour c && c.eveille)
                {
                    c.detruit = true;
                    Appeler(c, "OnDestroy");
                }
                if (composant is MonoBehaviour m) comportements.Remove(m);
                if (composant is Collider collision) collisions.Remove(collision);
            }
            objet.detruit = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float deltaTime => Moteur.Pas;
        public static float fixedDeltaTime => Moteur.Pas;
    }

    public static class Random
    {
        internal static System.Random hasard = new System.Random(7);
        public static int Range(int min, int maxExclu) => hasard.Next(min, maxExclu);
        public static float Range(float min, float max) => min + (float)hasard.NextDouble() * (max - min);
    }

    // Où le moteur, le jeu et le chargeur écrivent : la console, et une liste que l'on peut relire.
    public static class Sortie
    {
        public static readonly List<string> Lignes = new List<string>();

        public static void Ecrire(string ligne)
        {
            Lignes.Add(ligne);
            System.Console.WriteLine(ligne);
        }
    }
}
