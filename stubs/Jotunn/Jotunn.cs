// Doublure de la bibliothèque Jötunn : son identifiant, la compatibilité réseau, les réglages
// synchronisés, les configurations et les entités (objet, pièce, effet, traductions).
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness versionStrictness) { }
    }
}

namespace Jotunn.Extensions
{
    public class ConfigurationManagerAttributes
    {
        // Vrai : le serveur impose la valeur à tous.
        public bool IsAdminOnly;
    }

    public static class ConfigFileExtensions
    {
        public static ConfigEntry<T> BindConfig<T>(this ConfigFile config, string section, string key, T value, string description, bool synced)
            => config.Bind(section, key, value, description, new ConfigurationManagerAttributes { IsAdminOnly = synced });
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public static class PieceTables
    {
        public const string Hammer = "_HammerPieceTable";
    }

    public static class PieceCategories
    {
        public const string Misc = "Misc";
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; }
        public int Amount { get; }
        public int AmountPerLevel { get; }
        public bool Recover { get; }

        internal static Piece.Requirement[] DuJeu(RequirementConfig[] besoins) => (besoins ?? new RequirementConfig[0])
            .Select(b => new Piece.Requirement
            {
                m_resItem = PrefabManager.Instance.GetPrefab(b.Item)?.GetComponent<ItemDrop>(),
                m_amount = b.Amount,
                m_amountPerLevel = b.AmountPerLevel,
                m_recover = b.Recover,
            }).ToArray();
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public RequirementConfig[] Requirements;
        public Sprite[] Icons;
        public float Weight;
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public Sprite Icon;
        public RequirementConfig[] Requirements;
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;

    public class CustomStatusEffect
    {
        /// <summary>
        /// fixReference is ignored in this stub; in Jötunn, true makes it swap mock references for
        /// the game's real assets.
        /// </summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) => StatusEffect = statusEffect;
        public StatusEffect StatusEffect { get; }
    }

    // Une copie de l'objet de base sous un nouveau nom, et sa recette ; ItemDrop reste nul sans base.
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            if (PrefabManager.Instance.GetPrefab(basePrefabName) == null) return;
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData partage = ItemDrop.m_itemData.m_shared;
            partage.m_name = config.Name;
            partage.m_description = config.Description;
            partage.m_icons = config.Icons;
            partage.m_weight = config.Weight;
            Recipe = new Recipe
            {
                m_item = ItemDrop,
                m_craftingStation = config.CraftingStation,
                m_resources = RequirementConfig.DuJeu(config.Requirements),
            };
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }
    }

    public class CustomPiece
    {
        /// <summary>
        /// fixReference is ignored here too, whereas Jötunn uses it to resolve mock references in
        /// the prefab.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig config)
        {
            PiecePrefab = piecePrefab;
            PieceTable = config.PieceTable;
            Piece piece = piecePrefab.GetComponent<Piece>();
            piece.m_name = config.Name;
            piece.m_description = config.Description;
            piece.m_icon = config.Icon;
            piece.m_category = config.Category;
            piece.m_craftingStation = config.CraftingStation;
            piece.m_resources = RequirementConfig.DuJeu(config.Requirements);
        }

        public GameObject PiecePrefab { get; }
        public string PieceTable { get; }
    }

    public class CustomLocalization
    {
        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            foreach (KeyValuePair<string, string> mot in translations) Localization.instance.AddWord(language, mot.Key, mot.Value);
        }
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;

        // Appelé par l'hôte une fois les prefabs du jeu en place.
        public static void AnnoncerLesPrefabsDuJeu() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name) => ZNetScene.instance.GetPrefab(name);

        // La copie garde son nouveau nom et rejoint les prefabs, sous leur conteneur inactif.
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject modele = GetPrefab(baseName);
            if (modele == null) return null;
            GameObject copie = UnityEngine.Object.Instantiate(modele, Vector3.zero, Quaternion.identity, ZNetScene.instance.conteneur.transform);
            copie.name = name;
            ZNetScene.instance.Ajouter(copie);
            return copie;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public bool AddStatusEffect(CustomStatusEffect effet)
        {
            ObjectDB.instance.m_StatusEffects.Add(effet.StatusEffect);
            return true;
        }

        public bool AddItem(CustomItem objet)
        {
            // Adding the same item twice registers it twice in this stub, whereas Jötunn refuses a
            // duplicate with a warning and returns false.
            if (objet.ItemDrop == null) return false;
            ObjectDB.instance.m_items.Add(objet.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(objet.Recipe);
            return true;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public bool AddPiece(CustomPiece piece)
        {
            PieceTable table = PrefabManager.Instance.GetPrefab(piece.PieceTable)?.GetComponent<PieceTable>();
            if (table == null) return false;
            table.m_pieces.Add(piece.PiecePrefab);
            return true;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        /// <summary>
        /// Each call returns a new, empty object here, whereas Jötunn returns the one localization
        /// it keeps for the calling mod.
        /// </summary>
        public CustomLocalization GetLocalization() => new CustomLocalization();
    }

    public static class GUIManager
    {
        // Cet hôte a toujours un écran.
        public static bool IsHeadless() => false;
    }
}
