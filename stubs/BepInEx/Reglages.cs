// Doublure du chargeur BepInEx : le fichier des réglages. Une valeur lue dans le fichier
// l'emporte sur celle par défaut ; le fichier est réécrit, sections, descriptions en
// commentaires et valeurs, à chaque réglage lié ou changé.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string chemin;
        private readonly Dictionary<(string, string), string> lus = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entrees = new List<ConfigEntryBase>();

        public ConfigFile(string chemin)
        {
            this.chemin = chemin;
            if (!File.Exists(chemin)) return;
            string section = "";
            foreach (string ligne in File.ReadAllLines(chemin).Select(l => l.Trim()))
            {
                if (ligne.StartsWith("[") && ligne.EndsWith("]")) section = ligne.Substring(1, ligne.Length - 2);
                else if (!ligne.StartsWith("#") && ligne.Contains("="))
                    lus[(section, ligne.Substring(0, ligne.IndexOf('=')).Trim())] = ligne.Substring(ligne.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description, params object[] tags)
        {
            ConfigEntry<T> entree = new ConfigEntry<T>(this, section, key, description, tags, defaultValue);
            if (lus.TryGetValue((section, key), out string texte))
            {
                try { entree.Lire(texte); }
                catch (FormatException) { }
            }
            // A second Bind for the same section and key adds another entry in this stub, whereas
            // BepInEx returns the entry already bound.
            entrees.Add(entree);
            Save();
            return entree;
        }

        public ConfigEntryBase this[string section, string key]
            => entrees.FirstOrDefault(e => e.Section == section && e.Key == key) ?? throw new KeyNotFoundException(section + " / " + key);

        public void Save()
        {
            StringBuilder texte = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entrees.GroupBy(e => e.Section))
            {
                texte.Append("[").Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase entree in section)
                {
                    // Only the description comments are written here; BepInEx also writes a file
                    // header and each setting's type and default value.
                    foreach (string ligne in entree.Description.Split('\n')) texte.Append("## ").Append(ligne).Append('\n');
                    texte.Append(entree.Key).Append(" = ").Append(entree.Texte).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(chemin)));
            File.WriteAllText(chemin, texte.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile fichier, string section, string key, string description, object[] tags)
        {
            ConfigFile = fichier;
            Section = section;
            Key = key;
            Description = description;
            Tags = tags;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public object[] Tags { get; }
        internal abstract string Texte { get; }
        internal abstract void Lire(string texte);

        // Comme une valeur écrite dans le fichier ; le fichier est réécrit.
        public void SetSerializedValue(string texte)
        {
            // Text that does not convert throws here, whereas BepInEx catches the failure, logs a
            // warning and keeps the old value.
            Lire(texte);
            ConfigFile.Save();
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T valeur;

        internal ConfigEntry(ConfigFile fichier, string section, string key, string description, object[] tags, T defaut)
            : base(fichier, section, key, description, tags) => valeur = defaut;

        public T Value
        {
            get => valeur;
            set
            {
                valeur = value;
                ConfigFile.Save();
            }
        }

        internal override string Texte => Convert.ToString(valeur, CultureInfo.InvariantCulture);
        internal override void Lire(string texte) => valeur = (T)Convert.ChangeType(texte, typeof(T), CultureInfo.InvariantCulture);
    }
}
