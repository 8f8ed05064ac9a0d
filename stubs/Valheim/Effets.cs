// Doublure du jeu Valheim : effets d'état, base des objets et recettes, hachage stable des noms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// These game types are kept mostly as data. Behaviour is limited to a few parts: status effects
/// count time up and end past a positive time to live, fall damage grows by a fraction of the base
/// damage, and ObjectDB looks up effects by hashing each name on every call.
/// </summary>
public static class StringExtensionMethods
{
    // FNV-1a sur les caractères : le même nombre pour le même texte, partout et toujours.
    public static int GetStableHashCode(this string texte)
    {
        uint h = 2166136261;
        foreach (char c in texte) h = (h ^ c) * 16777619;
        return unchecked((int)h);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public bool m_flashIcon;
    public bool m_hidden;
    protected Character m_character;
    internal int m_nameHash;

    public virtual void Setup(Character character) => m_character = character;
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public virtual void ResetTime() => m_time = 0f;
    public virtual void ModifyWalkVelocity(ref Vector3 vel) { }
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
    public float GetRemaningTime() => m_ttl - m_time;

    public virtual string GetIconText()
        => m_ttl > 0f ? Mathf.Max(0f, GetRemaningTime()).ToString("F0", CultureInfo.InvariantCulture) + " s" : "";
}

public class SE_Stats : StatusEffect
{
    public float m_fallDamageModifier;

    public override void ModifyFallDamage(float baseDamage, ref float damage) => damage += baseDamage * m_fallDamageModifier;
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    public StatusEffect GetStatusEffect(int hash) => m_StatusEffects.FirstOrDefault(e => e.name.GetStableHashCode() == hash);
}

public class Recipe
{
    public ItemDrop m_item;
    public string m_craftingStation;
    public Piece.Requirement[] m_resources;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public bool m_equipped;

        public enum ItemType { Material = 1, Utility = 18 }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public float m_weight = 1f;
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public StatusEffect m_equipStatusEffect;
        }
    }
}

public class Piece : MonoBehaviour
{
    public enum ComfortGroup { None, Fire, Bed, Banner, Chair, Table, Carpet }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public string m_category = "";
    public string m_craftingStation = "";
    public Requirement[] m_resources = new Requirement[0];
    public bool m_notOnFloor, m_inCeilingOnly, m_notOnWood, m_groundOnly, m_groundPiece, m_waterPiece,
        m_onlyInTeleportArea, m_clipGround, m_clipEverything, m_noClipping, m_notOnTiltingSurface;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public bool m_noRoofWear;
    public bool m_noSupportWear;
    public bool m_supports = true;
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}
