// Doublure du moteur Unity : objets, composants, hiérarchie des transformations et copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects, components and the transform tree are kept as plain lists and fields here, and
    /// copies are built by reflection. Unlike Unity, transforms carry no scale. A cloned component
    /// gets only its public instance fields, so private fields marked SerializeField are left at
    /// their defaults, whereas Unity copies them.
    /// </summary>
    public class Object
    {
        private string nom = "";
        internal bool detruit;

        public virtual string name { get => nom; set => nom = value; }

        // Comme dans le moteur : un objet détruit est égal à null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNul = a is null || a.detruit;
            bool bNul = b is null || b.detruit;
            return aNul || bNul ? aNul && bNul : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject modele) return (T)(Object)Copier(modele, null);
            // A component passed here is copied shallowly on its own, still pointing at the same
            // GameObject. Unity instead clones the component's whole GameObject and returns the
            // matching component on the copy.
            T copie = (T)original.MemberwiseClone();
            copie.detruit = false;
            copie.name = original.name + "(Clone)";
            return copie;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copie = Copier(original, parent);
            copie.transform.position = position;
            copie.transform.rotation = rotation;
            return copie;
        }

        public static void Destroy(Object o, float t = 0f) => Moteur.DetruireDans(o, t);
        public static void DestroyImmediate(Object o) => Moteur.Detruire(o);

        // La copie est bâtie inactive, puis rendue à son état et réveillée si elle vit.
        private static GameObject Copier(GameObject modele, Transform parent)
        {
            GameObject copie = CopierSansReveil(modele);
            copie.name = modele.name + "(Clone)";
            copie.transform.SetParent(parent, false);
            copie.actif = modele.actif;
            Moteur.Reveiller(copie);
            return copie;
        }

        private static GameObject CopierSansReveil(GameObject modele)
        {
            GameObject copie = new GameObject(modele.name) { layer = modele.layer, actif = false };
            copie.transform.localPosition = modele.transform.localPosition;
            copie.transform.localRotation = modele.transform.localRotation;
            foreach (Component composant in modele.composants)
            {
                if (composant is Transform) continue;
                Component neuf = copie.Ajouter(composant.GetType());
                // Les champs publics sont copiés ; les classes sérialisables et tableaux le sont en profondeur.
                for (Type t = composant.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo champ in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        champ.SetValue(neuf, Dupliquer(champ.GetValue(composant)));
            }
            foreach (Transform enfant in modele.transform.enfants)
            {
                GameObject sienne = CopierSansReveil(enfant.gameObject);
                sienne.actif = enfant.gameObject.actif;
                sienne.transform.SetParent(copie.transform, false);
            }
            return copie;
        }

        private static object Dupliquer(object valeur)
        {
            if (valeur == null || valeur is Object || valeur is string || valeur.GetType().IsValueType) return valeur;
            if (valeur is Array tableau)
            {
                Array neuf = (Array)tableau.Clone();
                for (int i = 0; i < neuf.Length; i++) neuf.SetValue(Dupliquer(neuf.GetValue(i)), i);
                return neuf;
            }
            if (!Attribute.IsDefined(valeur.GetType(), typeof(SerializableAttribute))) return valeur;
            object copie = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(valeur, null);
            foreach (FieldInfo champ in valeur.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                champ.SetValue(copie, Dupliquer(champ.GetValue(valeur)));
            return copie;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> composants = new List<Component>();
        internal bool actif = true;
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            composants.Add(transform);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => actif && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool valeur)
        {
            actif = valeur;
            Moteur.Reveiller(this);
        }

        internal Component Ajouter(Type type)
        {
            Component composant = (Component)Activator.CreateInstance(type, true);
            composant.gameObject = this;
            composants.Add(composant);
            Moteur.Inscrire(composant);
            return composant;
        }

        public T AddComponent<T>() where T : Component
        {
            T composant = (T)Ajouter(typeof(T));
            Moteur.Reveiller(this);
            return composant;
        }

        public T GetComponent<T>() => composants.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> trouves = new List<T>();
            Parcourir(this, includeInactive, trouves);
            return trouves.ToArray();
        }

        private static void Parcourir<T>(GameObject objet, bool inactifs, List<T> trouves)
        {
            if (!inactifs && !objet.activeInHierarchy) return;
            trouves.AddRange(objet.composants.OfType<T>());
            foreach (Transform enfant in objet.transform.enfants) Parcourir(enfant.gameObject, inactifs, trouves);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T composant = t.gameObject.GetComponent<T>();
                if (composant != null) return composant;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        private Transform parentDirect;
        internal readonly List<Transform> enfants = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => parentDirect;
        public int childCount => enfants.Count;
        public Transform GetChild(int i) => enfants[i];
        /// <summary>
        /// Only direct children whose name matches exactly are found. Unity's Find also follows
        /// paths separated by slashes.
        /// </summary>
        public Transform Find(string nom) => enfants.FirstOrDefault(e => e.name == nom);
        public Transform root => parentDirect == null ? this : parentDirect.root;
        public Vector3 forward => rotation * Vector3.forward;

        public bool IsChildOf(Transform autre)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == autre) return true;
            return false;
        }

        public Vector3 position
        {
            // World position composes only the parents' rotations and positions. Unity also
            // applies each parent's scale.
            get => parentDirect == null ? localPosition : parentDirect.position + parentDirect.rotation * localPosition;
            set => localPosition = parentDirect == null ? value : parentDirect.rotation.Inverse() * (value - parentDirect.position);
        }

        public Quaternion rotation
        {
            get => parentDirect == null ? localRotation : parentDirect.rotation * localRotation;
            set => localRotation = parentDirect == null ? value : parentDirect.rotation.Inverse() * value;
        }

        public void SetParent(Transform nouveau, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentDirect?.enfants.Remove(this);
            parentDirect = nouveau;
            nouveau?.enfants.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            Moteur.Reveiller(gameObject);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so turning it off or on calls nothing. In Unity, enabled is
        /// a property that triggers OnEnable and OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool eveille;
        internal bool demarre;

        public Coroutine StartCoroutine(IEnumerator routine) => Moteur.Lancer(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour proprietaire;
        internal IEnumerator pas;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }
}
