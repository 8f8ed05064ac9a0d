/*
 * Builds meshes, textures and sprites in code, and wraps them into scene objects and materials.
 * Each mesh builder fills its own new Chantier with vertices, normals and UVs, adds triangles by
 * index, then calls Maillage once to turn those lists into a Mesh. Faces that need different
 * normals get their own copies of the vertices instead of sharing indices. Textures are filled
 * into a Color array, written with SetPixels and uploaded with Apply. The two icons are then
 * wrapped as centred 64-pixel sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EnvolCyriVan
{
    internal static class Formes
    {
        /// <summary>
        /// Returns the point at the given radius and angle, in radians, on a horizontal circle at
        /// height y. Angle 0 lies on +X and angle π/2 lies on +Z.
        /// </summary>
        private static Vector3 SurCercle(float rayon, float angle, float y) => new Vector3(Mathf.Cos(angle) * rayon, y, Mathf.Sin(angle) * rayon);

        /// <summary>
        /// Builds a flat annulus that sits on y = 0 and rises to hauteur, made of segments wedges.
        /// Each wedge adds a top quad, a bottom quad and an outer wall quad, plus an inner wall
        /// when the hole is not negligible, and each quad has its own four vertices. A segments
        /// value of zero or less runs no wedge and returns an empty mesh.
        /// </summary>
        public static Mesh Anneau(string nom, float rayonInterieur, float rayonExterieur, float hauteur, int segments)
        {
            Chantier c = new Chantier();
            float pas = Mathf.PI * 2f / segments;
            for (int i = 0; i < segments; i++)
            {
                float a = i * pas;
                float b = (i + 1) * pas;
                // The wall texture's u runs once around the ring. With 8 segments, wedge 2 spans u
                // from 0.25 to 0.375.
                float u1 = (float)i / segments;
                float u2 = (float)(i + 1) / segments;
                Vector3 e1 = SurCercle(rayonExterieur, a, hauteur);
                Vector3 e2 = SurCercle(rayonExterieur, b, hauteur);
                Vector3 i1 = SurCercle(rayonInterieur, a, hauteur);
                Vector3 i2 = SurCercle(rayonInterieur, b, hauteur);

                // Top face with an upward normal. Its UVs are a planar projection scaled by the
                // outer radius, so the whole ring maps into the unit square.
                c.Quad(c.Point(i1, Vector3.up, APlat(i1, rayonExterieur)), c.Point(i2, Vector3.up, APlat(i2, rayonExterieur)), c.Point(e2, Vector3.up, APlat(e2, rayonExterieur)), c.Point(e1, Vector3.up, APlat(e1, rayonExterieur)));

                Vector3 e1b = SurCercle(rayonExterieur, a, 0f);
                Vector3 e2b = SurCercle(rayonExterieur, b, 0f);
                Vector3 i1b = SurCercle(rayonInterieur, a, 0f);
                Vector3 i2b = SurCercle(rayonInterieur, b, 0f);

                // Bottom face at y = 0. Its corners are listed in the reverse order of the top
                // face, so it faces downward.
                c.Quad(c.Point(e1b, Vector3.down, APlat(e1b, rayonExterieur)), c.Point(e2b, Vector3.down, APlat(e2b, rayonExterieur)), c.Point(i2b, Vector3.down, APlat(i2b, rayonExterieur)), c.Point(i1b, Vector3.down, APlat(i1b, rayonExterieur)));

                // The unit radial directions at the two edges of the wedge serve as the wall
                // normals, so the outer wall shades as a smooth cylinder rather than as flat
                // facets.
                Vector3 sortieA = SurCercle(1f, a, 0f);
                Vector3 sortieB = SurCercle(1f, b, 0f);
                c.Quad(c.Point(e1b, sortieA, new Vector2(u1, 0f)), c.Point(e1, sortieA, new Vector2(u1, 1f)), c.Point(e2, sortieB, new Vector2(u2, 1f)), c.Point(e2b, sortieB, new Vector2(u2, 0f)));

                // When the inner radius is at or below this threshold, the hole closes to a point
                // and no inner wall is built. The inner wall's normals point toward the axis.
                if (rayonInterieur > 0.0001f)
                {
                    c.Quad(c.Point(i2b, -sortieB, new Vector2(u2, 0f)), c.Point(i2, -sortieB, new Vector2(u2, 1f)), c.Point(i1, -sortieA, new Vector2(u1, 1f)), c.Point(i1b, -sortieA, new Vector2(u1, 0f)));
                }
            }

            return c.Maillage(nom);
        }

        /// <summary>
        /// Maps x and z from the range -rayon..rayon onto 0..1. With rayon 2, x = 2 gives 1, x = -2
        /// gives 0 and the centre gives 0.5.
        /// </summary>
        private static Vector2 APlat(Vector3 point, float rayon) => new Vector2(point.x / (2f * rayon) + 0.5f, point.z / (2f * rayon) + 0.5f);

        /// <summary>
        ///   <para>Une étoile : pointes et creux alternés autour d'un centre</para>
        /// </summary>
        public static Mesh Etoile(string nom, float rayonDesPointes, float rayonDesCreux, int branches)
        {
            Chantier c = new Chantier();
            int centre = c.Point(Vector3.zero, Vector3.up, new Vector2(0.5f, 0.5f));
            // Even indices are tips and odd indices are notches. With 5 branches there are 10 rim
            // points 36° apart, which makes 11 vertices and 10 triangles.
            int sommets = branches * 2;
            int[] n = new int[sommets];
            for (int i = 0; i < sommets; i++)
            {
                Vector3 p = SurCercle(i % 2 == 0 ? rayonDesPointes : rayonDesCreux, i * Mathf.PI * 2f / sommets, 0f);
                n[i] = c.Point(p, Vector3.up, APlat(p, rayonDesPointes));
            }

            for (int i = 0; i < sommets; i++)
            {
                // Fans out from the centre. The star is single-sided with upward normals only, and
                // zero branches leave only the centre vertex and no triangle.
                c.Triangle(centre, n[(i + 1) % sommets], n[i]);
            }

            return c.Maillage(nom);
        }

        /// <summary>
        ///   <para>Des panneaux : trois sommets pour chacun, sa propre orientation pour chacun</para>
        /// </summary>
        public static Mesh Pans(string nom, params Vector3[] sommets)
        {
            Chantier c = new Chantier();
            // Vertices are consumed three at a time; one or two left over at the end are ignored.
            for (int i = 0; i + 2 < sommets.Length; i += 3)
            {
                Face(c, sommets[i], sommets[i + 1], sommets[i + 2], new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 1f));
            }

            return c.Maillage(nom);
        }

        /// <summary>
        /// Adds one triangle as two single-sided triangles back to back, each with its own three
        /// vertices. The front winding a, b, d uses the cross-product normal, and the back winding
        /// a, d, b uses its negation. Collinear points give a zero normal, because Unity's
        /// normalized returns a zero vector for a near-zero input.
        /// </summary>
        private static void Face(Chantier c, Vector3 a, Vector3 b, Vector3 d, Vector2 ua, Vector2 ub, Vector2 ud)
        {
            Vector3 n = Vector3.Cross(b - a, d - a).normalized;
            c.Triangle(c.Point(a, n, ua), c.Point(b, n, ub), c.Point(d, n, ud));
            c.Triangle(c.Point(a, -n, ua), c.Point(d, -n, ud), c.Point(b, -n, ub));
        }

        /// <summary>
        /// Builds a square-section beam of side epaisseur from depart to arrivee. It has four side
        /// faces and two end caps, each added in both windings so it shows from inside and out, for
        /// 24 vertices in total.
        /// </summary>
        public static Mesh Barre(string nom, Vector3 depart, Vector3 arrivee, float epaisseur)
        {
            Chantier c = new Chantier();
            Vector3 axe = (arrivee - depart).normalized;
            // The helper axis switches to X when the beam is nearly vertical, because a cross
            // product with a nearly parallel Up would shrink toward zero. biais and hauteur end up
            // perpendicular to the axis and to each other, and each is half the thickness long.
            Vector3 biais = Vector3.Cross(axe, Mathf.Abs(axe.y) > 0.9f ? Vector3.right : Vector3.up).normalized * (epaisseur * 0.5f);
            Vector3 hauteur = Vector3.Cross(axe, biais).normalized * (epaisseur * 0.5f);
            // These are the corners of the cross-section square, in order around it, so each pair
            // of consecutive entries bounds one side face.
            Vector3[] coin = { biais + hauteur, -biais + hauteur, -biais - hauteur, biais - hauteur };

            for (int i = 0; i < 4; i++)
            {
                Vector3 gauche = coin[i];
                Vector3 droite = coin[(i + 1) % 4];
                // The sum of two adjacent corners points from the axis to the middle of their
                // side, which gives that face's outward normal.
                Vector3 sortie = (gauche + droite).normalized;
                int bg = c.Point(depart + gauche, sortie, new Vector2(0f, 0f));
                int bd = c.Point(depart + droite, sortie, new Vector2(1f, 0f));
                int hd = c.Point(arrivee + droite, sortie, new Vector2(1f, 1f));
                int hg = c.Point(arrivee + gauche, sortie, new Vector2(0f, 1f));
                c.Quad(bg, bd, hd, hg);
                // The reverse winding reuses the same vertices, so the inner side also carries the
                // outward normal.
                c.Quad(hg, hd, bd, bg);
            }

            int[] base4 = new int[4];
            int[] bout = new int[4];
            for (int i = 0; i < 4; i++)
            {
                // Integer arithmetic gives the cap UVs (0,0), (1,0), (1,1) and (0,1) for corners 0
                // to 3, matching their order around the square.
                base4[i] = c.Point(depart + coin[i], -axe, new Vector2((i + 1) / 2 % 2, i / 2));
                bout[i] = c.Point(arrivee + coin[i], axe, new Vector2((i + 1) / 2 % 2, i / 2));
            }

            c.Quad(base4[0], base4[1], base4[2], base4[3]);
            c.Quad(base4[3], base4[2], base4[1], base4[0]);
            c.Quad(bout[0], bout[1], bout[2], bout[3]);
            c.Quad(bout[3], bout[2], bout[1], bout[0]);

            return c.Maillage(nom);
        }

        /// <summary>
        ///   <para>Une toile tissée : carrés de la couleur et d'une nuance plus sombre</para>
        /// </summary>
        public static Texture2D Toile(Color couleur, int taille = 32)
        {
            // Repeat wrapping lets the pattern tile across a surface. Mipmaps are requested here
            // and rebuilt by Apply(true) below.
            Texture2D t = new Texture2D(taille, taille, TextureFormat.RGBA32, true) { name = "cyrivan_toile", wrapMode = TextureWrapMode.Repeat };
            Color[] pixels = new Color[taille * taille];
            for (int y = 0; y < taille; y++)
            {
                for (int x = 0; x < taille; x++)
                {
                    // Cells are 2 by 2 pixels. For example, x = 3 and y = 0 give 1 + 0, which is
                    // odd, so that pixel gets the darker shade.
                    Color c = ((x / 2 + y / 2) % 2 == 0) ? couleur : couleur * 0.9f;
                    // Multiplying a Color also scales its alpha, so alpha is forced back to fully
                    // opaque.
                    c.a = 1f;
                    pixels[y * taille + x] = c;
                }
            }

            t.SetPixels(pixels);
            t.Apply(true);
            return t;
        }

        /// <summary>
        ///   <para>L'icône d'un tremplin : rond, toile et nœud</para>
        /// </summary>
        public static Sprite IconeDeTremplin(Color toile, Color cadre)
        {
            Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "cyrivan_icone_tremplin" };
            // 31.5 is the midpoint of pixel indices 0 to 63, so dx and dy are symmetric and reach
            // ±1 at the edge columns and rows.
            float o = 31.5f;
            Color[] pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dx = (x - o) / o;
                    float dy = (y - o) / o;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Each later test overwrites the colour set by the earlier one, so the order
                    // builds nested layers. Pixels are transparent outside 0.95, form a frame ring
                    // down to 0.78, and form the cloth disc inside that.
                    Color c = new Color(0f, 0f, 0f, 0f);
                    if (d < 0.95f) c = cadre;
                    if (d < 0.78f) c = toile;
                    // The centre knot's radius swings between 0.20 and 0.38 with |cos 4θ|, which
                    // gives eight lobes. The knot is filled with the cloth colour mixed 75% toward
                    // white.
                    if (d < 0.20f + 0.18f * Mathf.Abs(Mathf.Cos(Mathf.Atan2(dy, dx) * 4f))) c = Color.Lerp(toile, Color.white, 0.75f);
                    pixels[y * 64 + x] = c;
                }
            }

            t.SetPixels(pixels);
            t.Apply(false);
            return Sprite.Create(t, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        ///   <para>L'icône du planeur : des bandes alternées de deux couleurs</para>
        /// </summary>
        public static Sprite IconeDeVoile(Color voile, Color bande)
        {
            Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "cyrivan_icone_voile" };
            Color[] pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // Rows 10 to 58 map t01 from 0 to 1. SetPixels fills row 0 at the bottom, so
                    // the 28-pixel half-width at row 10 narrows to a point at row 58, forming an
                    // upward triangle.
                    float t01 = (y - 10f) / 48f;
                    float rayon = 28f * (1f - t01);
                    float d = Mathf.Abs(x - 31.5f);
                    // Below t01 = 0.25 a central notch is cut away. At t01 = 0, pixels within 10
                    // of the centre column are excluded, and the notch closes to nothing at 0.25.
                    bool dedans = t01 >= 0f && t01 <= 1f && d <= rayon && (t01 >= 0.25f || d >= 10f * (0.25f - t01) * 4f);

                    Color c = new Color(0f, 0f, 0f, 0f);
                    if (dedans)
                    {
                        // Bands alternate with both height and distance from the centre. For
                        // example, x = 45 and y = 22 give t01 = 0.25 and d = 13.5, so cran =
                        // (int)(1.5 + 0.96) = 2, which picks the sail colour.
                        int cran = (int)(t01 * 6f + d / 14f);
                        c = ((cran % 2 == 0) ? voile : bande);
                    }

                    // Columns 31 and 32 are the only ones with d below 1.5, and they draw a darker
                    // central rib wherever they fall inside the shape.
                    if (dedans && d < 1.5f) c = Color.Lerp(bande, Color.black, 0.5f);
                    pixels[y * 64 + x] = c;
                }
            }

            t.SetPixels(pixels);
            t.Apply(false);
            return Sprite.Create(t, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Creates a child object on the given layer, placed at the parent's local origin, that
        /// renders the mesh and material by reference. Because the assignments are shared, many
        /// objects can use one mesh and one material.
        /// </summary>
        public static GameObject Poser(Transform parent, string nom, Mesh maillage, Material matiere, int couche)
        {
            GameObject o = new GameObject(nom) { layer = couche };
            o.transform.SetParent(parent, false);
            o.AddComponent<MeshFilter>().sharedMesh = maillage;
            o.AddComponent<MeshRenderer>().sharedMaterial = matiere;
            return o;
        }

        /// <summary>
        /// Copies the model material under a new name. A given texture replaces the main texture
        /// and clears any normal map slot. The tint is applied only when the shader has a _Color
        /// property, so shaders without one are left untinted.
        /// </summary>
        public static Material Matiere(Material modele, string nom, Color teinte, Texture2D texture = null)
        {
            Material m = new Material(modele) { name = nom };
            if (texture != null)
            {
                m.mainTexture = texture;
                if (m.HasProperty("_BumpMap")) m.SetTexture("_BumpMap", null);
            }

            if (m.HasProperty("_Color")) m.color = teinte;
            return m;
        }

        /// <summary>
        ///   <para>Le carnet de dessin d'un objet : des sommets, leurs normales, leurs coordonnées, et des triangles qui renvoient aux premiers</para>
        /// </summary>
        private sealed class Chantier
        {
            /// <summary>
            /// These are parallel lists: entry k of Points, Normales and Uv together describe
            /// vertex k, and Point keeps all three the same length.
            /// </summary>
            public readonly List<Vector3> Points = new List<Vector3>();
            public readonly List<Vector3> Normales = new List<Vector3>();
            public readonly List<Vector2> Uv = new List<Vector2>();
            public readonly List<int> Triangles = new List<int>();

            public int Point(Vector3 point, Vector3 normale, Vector2 uv)
            {
                this.Points.Add(point);
                this.Normales.Add(normale);
                this.Uv.Add(uv);
                return this.Points.Count - 1;
            }

            /// <summary>
            /// The indices refer to vertices already returned by Point, and their order decides
            /// which side is the front.
            /// </summary>
            public void Triangle(int a, int b, int c)
            {
                this.Triangles.Add(a);
                this.Triangles.Add(b);
                this.Triangles.Add(c);
            }

            /// <summary>
            /// Splits the quad along the a–c diagonal, so the four indices must run in order around
            /// the quad's edge.
            /// </summary>
            public void Quad(int a, int b, int c, int d)
            {
                this.Triangle(a, b, c);
                this.Triangle(a, c, d);
            }

            /// <summary>
            /// Vertices are set before triangles because SetTriangles checks every index against
            /// the current vertex count. Tangents are computed last because they need the normals
            /// and UVs.
            /// </summary>
            public Mesh Maillage(string nom)
            {
                Mesh m = new Mesh { name = nom };
                m.SetVertices(this.Points);
                m.SetNormals(this.Normales);
                m.SetUVs(0, this.Uv);
                m.SetTriangles(this.Triangles, 0);
                m.RecalculateBounds();
                m.RecalculateTangents();
                return m;
            }
        }
    }
}
