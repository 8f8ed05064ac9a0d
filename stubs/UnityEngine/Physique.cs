// Doublure du moteur Unity : pesanteur, couches, collisions en boîtes alignées et lancers
// de rayons et de boules contre elles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, collision tests here use only axis-aligned boxes, and layer names come from a
    /// fixed table rather than project settings. The trigger-interaction argument is passed along
    /// but never read.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        private static readonly string[] Noms =
            { "Default", "character", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle", "Water" };

        public static int NameToLayer(string nom) => Array.IndexOf(Noms, nom);
        public static string LayerToName(int couche) => couche >= 0 && couche < Noms.Length ? Noms[couche] : "";

        public static int GetMask(params string[] noms)
        {
            int masque = 0;
            foreach (string nom in noms)
                if (NameToLayer(nom) >= 0) masque |= 1 << NameToLayer(nom);
            return masque;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        // La boîte occupée dans le monde, sans tenir compte des rotations.
        internal abstract void Boite(out Vector3 min, out Vector3 max);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override void Boite(out Vector3 min, out Vector3 max)
        {
            min = transform.position + center - size * 0.5f;
            max = transform.position + center + size * 0.5f;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override void Boite(out Vector3 min, out Vector3 max)
        {
            // A MeshCollider with no mesh still takes part in tests, as a zero-size box at its
            // transform's position.
            min = transform.position + (sharedMesh != null ? sharedMesh.min : Vector3.zero);
            max = transform.position + (sharedMesh != null ? sharedMesh.max : Vector3.zero);
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// The rotation is set at once. Unity applies MoveRotation at the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] coups = SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = coups.OrderBy(c => c.distance).FirstOrDefault();
            return coups.Length > 0;
        }

        // Une boule lancée, c'est un rayon contre les boîtes grossies du rayon de la boule ;
        // une boîte où le départ se trouve déjà n'est pas touchée.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 d = direction.normalized;
            List<RaycastHit> coups = new List<RaycastHit>();
            foreach (Collider collision in Moteur.collisions)
            {
                if (!collision.enabled || collision.detruit || !collision.gameObject.activeInHierarchy
                    || (layerMask & (1 << collision.gameObject.layer)) == 0) continue;
                collision.Boite(out Vector3 min, out Vector3 max);
                Vector3 marge = new Vector3(radius, radius, radius);
                float? t = Entree(origin, d, min - marge, max + marge);
                if (t.HasValue && t.Value <= maxDistance)
                    coups.Add(new RaycastHit { collider = collision, distance = t.Value, point = origin + d * (t.Value + radius) });
            }
            return coups.ToArray();
        }

        private static float? Entree(Vector3 o, Vector3 d, Vector3 min, Vector3 max)
        {
            float entree = float.NegativeInfinity, sortie = float.PositiveInfinity;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, mi = { min.x, min.y, min.z }, ma = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-8f)
                {
                    if (oo[i] < mi[i] || oo[i] > ma[i]) return null;
                    continue;
                }
                float t1 = (mi[i] - oo[i]) / dd[i], t2 = (ma[i] - oo[i]) / dd[i];
                entree = Math.Max(entree, Math.Min(t1, t2));
                sortie = Math.Min(sortie, Math.Max(t1, t2));
            }
            return entree <= sortie && entree >= 0f ? entree : (float?)null;
        }
    }
}
