// Doublure du jeu Valheim : les personnages, leurs effets et leur inventaire.
// Chaque pas fixe : les effets passent, la vitesse passe par eux, la pesanteur s'ajoute,
// puis le corps bouge ; le sol est cherché par un rayon depuis le centre, l'eau fait flotter,
// une chute de plus de 4 m fait des dégâts à l'atterrissage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Character : MonoBehaviour
{
    public const float Taille = 1.8f;
    public const float ProfondeurDeNage = 1.2f;
    public const float DegatsParMetre = 5f;
    private static readonly int Solides = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");

    public float m_health = 100f;
    public Action<Vector3> m_onLand;
    protected Vector3 m_currentVel;
    private float m_maxAirAltitude;
    private bool m_groundContact;
    private Collider m_lastGroundCollider;
    private SEMan m_seman;

    protected virtual void Awake()
    {
        m_seman = new SEMan(this);
        m_maxAirAltitude = transform.position.y;
        m_onLand = point => Sortie.Ecrire(point.y <= GetLiquidLevel() + 0.01f
            ? "Jeu : éclaboussure à la surface de l'eau." : "Jeu : bruit d'atterrissage.");
    }

    private void FixedUpdate()
    {
        if (IsDead()) return;
        float dt = Time.fixedDeltaTime;
        m_seman.Update(dt);
        Vector3 vel = m_currentVel;
        if (m_groundContact) vel = new Vector3(0f, vel.y, 0f);
        Commander(ref vel);
        m_seman.ModifyWalkVelocity(ref vel);
        vel.y += Physics.gravity.y * dt;
        Vector3 avant = transform.position;
        Vector3 apres = avant + vel * dt;
        bool etaitAuSol = m_groundContact;
        m_groundContact = false;
        if (vel.y <= 0f && Physics.Raycast(avant + Vector3.up * (Taille / 2f), Vector3.down, out RaycastHit sol,
                Taille / 2f + (avant.y - apres.y) + 0.05f, Solides, QueryTriggerInteraction.Ignore) && sol.point.y >= apres.y - 0.05f)
        {
            apres.y = sol.point.y;
            vel.y = 0f;
            m_groundContact = true;
            m_lastGroundCollider = sol.collider;
        }
        if (apres.y < GetLiquidLevel() - ProfondeurDeNage)
        {
            apres.y = GetLiquidLevel() - ProfondeurDeNage;
            vel.y = Mathf.Max(0f, vel.y);
        }
        transform.position = apres;
        m_currentVel = vel;
        if (m_groundContact && !etaitAuSol) Atterrir(m_maxAirAltitude - apres.y);
        m_maxAirAltitude = m_groundContact || InWater() ? apres.y : Mathf.Max(m_maxAirAltitude, apres.y);
    }

    protected virtual void Commander(ref Vector3 vel) { }

    private void Atterrir(float chute)
    {
        if (chute <= 4f) return;
        float base_ = (chute - 4f) * DegatsParMetre;
        float degats = base_;
        m_seman.ModifyFallDamage(base_, ref degats);
        degats = Mathf.Max(0f, degats);
        m_health = Mathf.Max(0f, m_health - degats);
        Sortie.Ecrire("Jeu : " + name + " tombe de " + chute.ToString("F1", CultureInfo.InvariantCulture) + " m, "
            + degats.ToString("F1", CultureInfo.InvariantCulture) + " points de dégâts" + (IsDead() ? ", mort." : "."));
        m_onLand?.Invoke(transform.position);
    }

    public SEMan GetSEMan() => m_seman;
    /// <summary>
    /// Radius, centre and top come from the fixed 0.4 m radius and 1.8 m height in this stub, while
    /// Valheim reads them from the character's capsule collider.
    /// </summary>
    public float GetRadius() => 0.4f;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * (Taille / 2f);
    public Vector3 GetTopPoint() => transform.position + Vector3.up * Taille;
    public Vector3 GetVelocity() => m_currentVel;
    public bool IsOnGround() => m_groundContact;
    public Collider GetLastGroundCollider() => m_lastGroundCollider;
    /// <summary>
    /// Every character here reads the one global water level set on Monde, while Valheim keeps a
    /// liquid level for each character from the water under it.
    /// </summary>
    public float GetLiquidLevel() => Monde.NiveauDeLEau;
    public bool InWater() => transform.position.y < GetLiquidLevel();
    public bool IsSwimming() => transform.position.y < GetLiquidLevel() - 1f;
    public bool IsDead() => m_health <= 0f;
    // Ni siège, ni bateau, ni portail dans ce monde.
    public bool IsAttached() => false;
    public bool IsTeleporting() => false;
}

public class Player : Character
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_stamina = 100f;
    public Inventory m_inventory = new Inventory();
    public List<string> m_knownTexts = new List<string>();

    public static List<Player> GetAllPlayers() => s_players;
    internal static void Oublier() => s_players.Clear();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (ReferenceEquals(m_localPlayer, this)) m_localPlayer = null;
    }

    // La touche de saut, au sol, fait sauter le joueur local.
    protected override void Commander(ref Vector3 vel)
    {
        if (ReferenceEquals(this, m_localPlayer) && IsOnGround() && ZInput.GetButtonDown("Jump")) vel.y = 8f;
    }

    public float GetStamina() => m_stamina;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    public Inventory GetInventory() => m_inventory;
    public bool HaveSeenTutorial(string nom) => m_knownTexts.Contains(nom);

    public void AddKnownLocationName(string nom)
    {
        if (m_knownTexts.Contains(nom)) return;
        m_knownTexts.Add(nom);
        Sortie.Ecrire("Titre : " + Localization.instance.Localize(nom));
    }

    /// <summary>
    /// Any player shows the message on the local HUD in this stub, while Valheim shows it only for
    /// the local player and sends it by RPC for other players.
    /// </summary>
    public void Message(MessageHud.MessageType type, string texte) => MessageHud.instance.ShowMessage(type, texte);
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character personnage) => m_character = personnage;

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public bool HaveStatusEffect(int hash) => GetStatusEffect(hash) != null;
    public StatusEffect GetStatusEffect(int hash) => m_statusEffects.FirstOrDefault(e => e.m_nameHash == hash);

    // Une copie de l'effet enregistré, préparée ; celui déjà là, son temps remis à zéro.
    public StatusEffect AddStatusEffect(int hash, bool resetTime = false)
    {
        StatusEffect present = GetStatusEffect(hash);
        if (present != null)
        {
            if (resetTime) present.ResetTime();
            return present;
        }
        StatusEffect modele = ObjectDB.instance.GetStatusEffect(hash);
        if (modele == null) return null;
        StatusEffect effet = UnityEngine.Object.Instantiate(modele);
        effet.m_nameHash = hash;
        effet.Setup(m_character);
        m_statusEffects.Add(effet);
        return effet;
    }

    public bool RemoveStatusEffect(int hash, bool quiet = false) => m_statusEffects.RemoveAll(e => e.m_nameHash == hash) > 0;

    internal void Update(float dt)
    {
        foreach (StatusEffect effet in m_statusEffects.ToList()) effet.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(e => e.IsDone());
    }

    internal void ModifyWalkVelocity(ref Vector3 vel)
    {
        foreach (StatusEffect effet in m_statusEffects.ToList()) effet.ModifyWalkVelocity(ref vel);
    }

    internal void ModifyFallDamage(float baseDamage, ref float damage)
    {
        foreach (StatusEffect effet in m_statusEffects.ToList()) effet.ModifyFallDamage(baseDamage, ref damage);
    }
}
