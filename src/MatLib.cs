/*
 * Builds and caches materials and procedural textures. Each factory makes a string key from its
 * arguments and returns the cached material if there is one. Otherwise it clones a template from
 * Resources, or creates a material on the named shader, sets its properties and stores it. Keep
 * runs new objects through PersistHook only outside play mode, so an editor hook can substitute
 * saved assets. Textures are generated on first access and shared by every material that uses
 * them. Reset runs at subsystem registration, so each play session starts with empty caches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RALMELIO
{
    /// <summary>
    /// Materiais programáticos cacheados por cor/acento. Se houver um modelo salvo em Resources/R645Mat/,
    /// ele é usado como base; senão o material é gerado em tempo real. Fora do modo de jogo, o
    /// PersistHook pode salvar materiais e texturas gerados.
    /// </summary>
    public static class MatLib
    {
        /// <summary>
        /// Cached materials are shared, so editing one changes every user of that key.
        /// EmissiveInstance exists for callers that need a private copy.
        /// </summary>
        static readonly Dictionary<string, Material> cache = new Dictionary<string, Material>();
        static Texture2D softDot, noiseTex, gridTex;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reset() { cache.Clear(); softDot = null; noiseTex = null; gridTex = null; }

        static Material Template(string name, string shader)
        {
            // The saved asset is cloned, so property changes never write back into it.
            var saved = Resources.Load<Material>("R645Mat/" + name);
            if (saved != null) return new Material(saved);
            // Shader.Find returns null for a missing shader, so the chain falls through to URP Lit
            // and then Standard.
            var s = Shader.Find(shader) ?? Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            return new Material(s);
        }

        public static System.Func<Object, string, Object> PersistHook; // do editor: salva como PNG/material

        /// <summary>
        /// The hook's result replaces the object only when it has the same type. Otherwise the
        /// generated object is kept.
        /// </summary>
        static T Keep<T>(T o, string key) where T : Object
        {
            if (!Application.isPlaying && PersistHook != null && PersistHook(o, key) is T saved) return saved;
            return o;
        }

        /// <summary>
        /// Rounds each channel to a step of 1/40, so near-identical colours share one cache entry.
        /// For example, 0.51 becomes round(20.4)/40 = 0.5. Only Lit quantizes.
        /// </summary>
        static Color Q(Color c) => new Color(Mathf.Round(c.r * 40f) / 40f, Mathf.Round(c.g * 40f) / 40f,
            Mathf.Round(c.b * 40f) / 40f, Mathf.Round(c.a * 40f) / 40f);

        /// <summary>Key text for a colour with every channel in round-trip form, so colours that
        /// differ in any digit get their own entries.</summary>
        static string Exact(Color c) => $"{c.r:R}|{c.g:R}|{c.b:R}|{c.a:R}";

        public static Material Lit(Color c, float smooth = 0.25f, float metal = 0f)
        {
            c = Q(c);
            string k = $"lit{c}{smooth}{metal}";
            if (cache.TryGetValue(k, out var m)) return m;
            m = Template("Lit", "Universal Render Pipeline/Lit");
            // Sets both the URP property and the material's main colour.
            m.SetColor("_BaseColor", c); m.color = c;
            m.SetFloat("_Smoothness", smooth); m.SetFloat("_Metallic", metal);
            cache[k] = m = Keep(m, k);
            return m;
        }

        public static Material Emissive(Color baseC, Color emis, float intensity)
        {
            // Not quantized, so each distinct colour and intensity makes a new entry. Intensity
            // multiplies the emission colour: (1, 0.5, 0) at 3 becomes (3, 1.5, 0).
            string k = $"em{Exact(baseC)}|{Exact(emis)}|{intensity}";
            if (cache.TryGetValue(k, out var m)) return m;
            m = Template("LitEmissive", "Universal Render Pipeline/Lit");
            m.SetColor("_BaseColor", baseC);
            m.EnableKeyword("_EMISSION");
            // Marks the emission as realtime for global illumination.
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            m.SetColor("_EmissionColor", emis * intensity);
            cache[k] = m = Keep(m, k);
            return m;
        }

        /// <summary>Mesma cor/emissão, mas instância NOVA — para alterar o material sem mexer no
        /// material cacheado.</summary>
        public static Material EmissiveInstance(Color baseC, Color emis, float intensity)
            => new Material(Emissive(baseC, emis, intensity));

        /// <summary>
        /// The colour, including alpha, is used exactly as given and is not quantized.
        /// </summary>
        public static Material Transparent(Color c)
        {
            string k = $"tr{Exact(c)}";
            if (cache.TryGetValue(k, out var m)) return m;
            m = Template("LitTransparent", "Universal Render Pipeline/Lit");
            ConfigureTransparent(m, false);
            m.SetColor("_BaseColor", c);
            cache[k] = m = Keep(m, k);
            return m;
        }

        /// <summary>
        /// Particle materials have fixed keys, so there is one additive and one alpha-blended
        /// instance, both using SoftDot.
        /// </summary>
        public static Material ParticleAdd()
        {
            if (cache.TryGetValue("padd", out var m)) return m;
            m = Template("ParticleAdd", "Universal Render Pipeline/Particles/Unlit");
            ConfigureTransparent(m, true);
            m.SetTexture("_BaseMap", SoftDot);
            m.mainTexture = SoftDot;
            cache["padd"] = m = Keep(m, "padd");
            return m;
        }

        public static Material ParticleAlpha()
        {
            if (cache.TryGetValue("palpha", out var m)) return m;
            m = Template("ParticleAlpha", "Universal Render Pipeline/Particles/Unlit");
            ConfigureTransparent(m, false);
            m.SetTexture("_BaseMap", SoftDot);
            m.mainTexture = SoftDot;
            cache["palpha"] = m = Keep(m, "palpha");
            return m;
        }

        /// <summary>
        /// The tiling is part of the key, so the same colour at a different tiling gets its own
        /// material over the shared noise texture.
        /// </summary>
        public static Material Ground(Color c, float tiling = 1f)
        {
            string k = $"gr{c}{tiling}";
            if (cache.TryGetValue(k, out var m)) return m;
            m = Template("Lit", "Universal Render Pipeline/Lit");
            m.SetColor("_BaseColor", c);
            m.SetTexture("_BaseMap", Noise);
            m.mainTexture = Noise;
            m.SetTextureScale("_BaseMap", new Vector2(tiling, tiling));
            m.SetFloat("_Smoothness", 0.12f);
            cache[k] = m = Keep(m, k);
            return m;
        }

        public static Material Grid()
        {
            if (cache.TryGetValue("grid", out var m)) return m;
            // Reuses the additive particle template with the grid texture at 35% alpha.
            m = Template("ParticleAdd", "Universal Render Pipeline/Particles/Unlit");
            ConfigureTransparent(m, true);
            m.SetTexture("_BaseMap", GridTex);
            m.mainTexture = GridTex;
            m.SetColor("_BaseColor", new Color(0.3f, 0.8f, 1f, 0.35f));
            cache["grid"] = m = Keep(m, "grid");
            return m;
        }

        /// <summary>
        /// Sets URP's transparent surface properties. _Blend 2 is additive and 0 is alpha. Additive
        /// blending adds source times alpha onto the destination, while alpha blending mixes by
        /// 1−alpha. Depth writes are off and the queue moves to Transparent.
        /// </summary>
        public static void ConfigureTransparent(Material m, bool additive)
        {
            m.SetFloat("_Surface", 1);
            m.SetFloat("_Blend", additive ? 2f : 0f);
            m.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            m.SetFloat("_DstBlend", additive ? (float)BlendMode.One : (float)BlendMode.OneMinusSrcAlpha);
            m.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            m.SetFloat("_DstBlendAlpha", additive ? (float)BlendMode.One : (float)BlendMode.OneMinusSrcAlpha);
            m.SetFloat("_ZWrite", 0);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            m.SetOverrideTag("RenderType", "Transparent");
            m.renderQueue = (int)RenderQueue.Transparent;
        }

        // ---------- texturas (compartilhadas) ----------
        public static Texture2D SoftDot
        {
            get
            {
                if (softDot != null) return softDot;
                softDot = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "SoftDot" };
                var px = new Color32[64 * 64];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // u and v run from −1 to 1 across pixel centres, and alpha is the squared
                        // falloff from the centre. At distance 0.5, alpha is 0.25·255 ≈ 63, and
                        // beyond radius 1 it is zero.
                        float u = (x + 0.5f) / 64f * 2 - 1, v = (y + 0.5f) / 64f * 2 - 1;
                        float r = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
                        r *= r;
                        px[y * 64 + x] = new Color32(255, 255, 255, (byte)(r * 255));
                    }
                softDot.SetPixels32(px); softDot.Apply();
                softDot = Keep(softDot, "tex_softdot");
                return softDot;
            }
        }

        /// <summary>Textura de ruído em TILE, mistura de três escalas de ruído.</summary>
        public static Texture2D Noise
        {
            get
            {
                if (noiseTex != null) return noiseTex;
                noiseTex = new Texture2D(256, 256, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Repeat, name = "Noise" };
                var px = new Color32[256 * 256];
                for (int y = 0; y < 256; y++)
                    for (int x = 0; x < 256; x++)
                    {
                        float u = x / 256f, v = y / 256f;
                        // The weights 0.5, 0.3 and 0.2 add up to 1, so n stays in Perlin's range.
                        // Lerping to 0.55–1 keeps the texture from going dark: bytes span about
                        // 140–255.
                        float n = 0.5f * Tile(u, v, 4) + 0.3f * Tile(u, v, 12) + 0.2f * Tile(u, v, 32);
                        byte b = (byte)(Mathf.Lerp(0.55f, 1f, n) * 255);
                        px[y * 256 + x] = new Color32(b, b, b, 255);
                    }
                noiseTex.SetPixels32(px);
                // Mipmaps are generated here because the texture was created with them and is
                // tiled on ground.
                noiseTex.Apply(true);
                noiseTex = Keep(noiseTex, "tex_noise");
                return noiseTex;
            }
        }

        // Ruído de Perlin "emendável": as bordas casam com os vizinhos e o mapa repete sem costura.
        static float Tile(float u, float v, int f)
        {
            // Blends four samples shifted by one whole period along each axis. At u=1 the blend
            // uses n10, which equals n00 at u=0, so opposite edges match and the texture repeats
            // without seams. This only holds for integer f.
            float n00 = Mathf.PerlinNoise(u * f, v * f), n10 = Mathf.PerlinNoise((u - 1) * f, v * f);
            float n01 = Mathf.PerlinNoise(u * f, (v - 1) * f), n11 = Mathf.PerlinNoise((u - 1) * f, (v - 1) * f);
            return Mathf.Lerp(Mathf.Lerp(n00, n10, u), Mathf.Lerp(n01, n11, u), v);
        }

        public static Texture2D GridTex
        {
            get
            {
                if (gridTex != null) return gridTex;
                gridTex = new Texture2D(64, 64, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Repeat, name = "Grid" };
                var px = new Color32[64 * 64];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // Two-pixel opaque lines run along the left and bottom edges and
                        // everything else is transparent, so the repeated texture draws a grid.
                        bool line = x < 2 || y < 2;
                        px[y * 64 + x] = new Color32(255, 255, 255, (byte)(line ? 255 : 0));
                    }
                gridTex.SetPixels32(px); gridTex.Apply(true);
                gridTex = Keep(gridTex, "tex_grid");
                return gridTex;
            }
        }
    }
}
