// Doublure du chargeur BepInEx : les attributs d'un plug-in, sa base (réglages, journal,
// emplacement), et le chargeur qui le pose sur un nouvel objet du jeu.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here; BepInEx's BepInPlugin keeps it in a Version
        /// property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The guid is ignored here, whereas BepInEx keeps it and checks and orders plug-in loading
        /// by it.
        /// </summary>
        public BepInDependency(string guid) { }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin fiche = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Config = new ConfigFile(Path.Combine(Chargeur.DossierDesReglages, fiche.GUID + ".cfg"));
            Logger = new ManualLogSource(fiche.Name);
        }

        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
        public PluginInfo Info { get; }
    }

    public static class Chargeur
    {
        internal static string DossierDesReglages = "config";

        // Les réglages vont dans config/ sous le dossier de l'hôte.
        public static T Charger<T>(string dossierDeLHote) where T : BaseUnityPlugin
        {
            DossierDesReglages = Path.Combine(dossierDeLHote, "config");
            return new GameObject(typeof(T).FullName).AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object texte) => Sortie.Ecrire("[Info   :" + source + "] " + texte);
        public void LogWarning(object texte) => Sortie.Ecrire("[Warning:" + source + "] " + texte);
        public void LogError(object texte) => Sortie.Ecrire("[Error  :" + source + "] " + texte);
    }
}
