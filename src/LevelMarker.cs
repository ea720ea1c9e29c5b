/*
 * Turns scene objects into level data and back. LevelMarker tags a scene object with a MarkerKind
 * and radius and draws it as a coloured gizmo in the Editor. SceneLayout.Read collects every
 * marker, sorts them by name and fills a LevelLayout. CreateMarkers does the reverse, building a
 * marker hierarchy from a LevelLayout. Air routes are kept as a marker whose child transforms are
 * the waypoints, in sibling order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    // Marcador de layout da cena: vira um Gizmo visível no Editor e guarda
    // parâmetros simples.
    public class LevelMarker : MonoBehaviour
    {
        public MarkerKind kind;

        /// <summary>
        /// Only AreaConstrucao and Entrada use this radius, both in the gizmo and in
        /// SceneLayout.Read; the other kinds store it but ignore it.
        /// </summary>
        [Tooltip("Área de Construção: raio. Entrada: raio onde é proibido construir.")]
        public float radius = 16f;

        /// <summary>
        /// RotaAerea has no arm of its own and falls to the default magenta; AreaConstrucao is the
        /// only colour with partial alpha.
        /// </summary>
        static Color Col(MarkerKind k) => k switch
        {
            MarkerKind.Entrada => new Color(1f, 0.2f, 0.15f),
            MarkerKind.Gerador => new Color(0.3f, 0.85f, 1f),
            MarkerKind.Jaula => new Color(1f, 0.8f, 0.3f),
            MarkerKind.Cientistas => new Color(0.4f, 1f, 0.5f),
            MarkerKind.AreaConstrucao => new Color(0.3f, 0.8f, 1f, 0.5f),
            _ => new Color(1f, 0.3f, 0.75f),
        };

        void OnDrawGizmos()
        {
            Gizmos.color = Col(kind);
            var p = transform.position;
            switch (kind)
            {
                case MarkerKind.AreaConstrucao: DrawCircle(p, radius); break;
                case MarkerKind.Entrada:
                    Gizmos.DrawWireSphere(p + Vector3.up, 1.5f);
                    DrawCircle(p, radius);
                    // The second endpoint is a world-space point one unit above the origin, not an
                    // offset from the marker.
                    Gizmos.DrawLine(p + Vector3.up, Vector3.up);
                    break;
                case MarkerKind.Gerador:
                    // Same 4.2 x 2.6 x 3.2 box as the collider and NavMeshObstacle that
                    // Generator.Init adds, so the gizmo shows the real footprint.
                    Gizmos.DrawWireCube(p + Vector3.up * 1.3f, new Vector3(4.2f, 2.6f, 3.2f));
                    break;
                case MarkerKind.Jaula:
                    Gizmos.DrawWireCube(p + Vector3.up * 1.3f, new Vector3(3.4f, 2.6f, 3.4f));
                    break;
                case MarkerKind.Cientistas:
                    Gizmos.DrawWireSphere(p + Vector3.up, 3f);
                    break;
                // The waypoints are the child transforms in hierarchy order, which is also the
                // order SceneLayout.Read uses for flight.
                case MarkerKind.RotaAerea:
                    Transform last = null;
                    foreach (Transform w in transform)
                    {
                        Gizmos.DrawWireSphere(w.position, 1.2f);
                        if (last != null) Gizmos.DrawLine(last.position, w.position);
                        last = w;
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws a 64-segment circle 0.1 above the centre so it isn't hidden by the ground. It
        /// starts at angle 0 and ends at 2π to close the ring. For r = 16, each segment is about
        /// 1.57 units long.
        /// </summary>
        static void DrawCircle(Vector3 c, float r)
        {
            const int n = 64;
            var prev = c + new Vector3(r, 0.1f, 0f);
            for (int i = 1; i <= n; i++)
            {
                float ang = i / (float)n * Mathf.PI * 2f;
                var cur = c + new Vector3(Mathf.Cos(ang) * r, 0.1f, Mathf.Sin(ang) * r);
                Gizmos.DrawLine(prev, cur);
                prev = cur;
            }
        }
    }

    // Lê os marcadores da cena como eles aparecem no Editor e monta o layout da fase.
    public static class SceneLayout
    {
        public const string MapRootName = "[Mapa]";
        public const string MarkersRootName = "[Marcadores]";

        public static LevelLayout Read()
        {
            // FindObjectsSortMode.None gives no guaranteed order, so the name sort below is what
            // makes the result repeatable.
            var markers = Object.FindObjectsByType<LevelMarker>(FindObjectsSortMode.None);
            if (markers.Length == 0) return null;
            // Ordinal comparison: "Gerador 10" sorts before "Gerador 2". The order decides which
            // generator is generators[0], and which marker wins when several Cientistas or
            // AreaConstrucao markers exist, because the last one overwrites.
            System.Array.Sort(markers, (a, b) => string.CompareOrdinal(a.name, b.name));

            var L = new LevelLayout();
            foreach (var m in markers)
            {
                var pos = m.transform.position;
                switch (m.kind)
                {
                    case MarkerKind.Entrada:
                        L.entrances.Add(pos);
                        // All entrances share one no-build radius, the largest one found.
                        L.entranceBlock = L.entrances.Count == 1 ? m.radius : Mathf.Max(L.entranceBlock, m.radius);
                        break;
                    case MarkerKind.Gerador:
                        L.generators.Add(pos);
                        // generatorYaw is a list parallel to generators, with one yaw per
                        // generator at the same index.
                        L.generatorYaw.Add(m.transform.eulerAngles.y);
                        break;
                    case MarkerKind.Jaula: L.cages.Add(pos); break;
                    case MarkerKind.Cientistas: L.scientistSpawn = pos; break;
                    case MarkerKind.AreaConstrucao:
                        L.buildRadius = m.radius; L.buildCenter = pos; break;
                    case MarkerKind.RotaAerea:
                        var route = new List<Vector3>();
                        foreach (Transform w in m.transform) route.Add(w.position);
                        // A route with fewer than two waypoints can't form a path and is dropped.
                        if (route.Count >= 2) L.airRoutes.Add(route);
                        break;
                }
            }

            // Sem rota o bombardeiro nao voa: nasce uma rota padrao passando
            // sobre o primeiro gerador.
            if (L.airRoutes.Count == 0 && L.generators.Count > 0)
                L.airRoutes.Add(new List<Vector3>
                {
                    new Vector3(-85, 18, 0), L.generators[0] + Vector3.up * 15f, new Vector3(85, 18, 0),
                });
            // A scene with no markers returns null rather than an empty layout.
            return L;
        }

        // Cria na cena todos os marcadores a partir dos dados de um layout.
        public static void CreateMarkers(LevelLayout L, Transform parent)
        {
            // SetParent keeps local values, then the world position is assigned, so each marker
            // ends up exactly at p whatever transform the parent has.
            GameObject Make(string n, MarkerKind k, Vector3 p, float radius = 16f)
            {
                var go = new GameObject(n);
                go.transform.SetParent(parent, false);
                go.transform.position = p;
                var m = go.AddComponent<LevelMarker>();
                m.kind = k;
                m.radius = radius;
                return go;
            }
            Make("Area de Construcao", MarkerKind.AreaConstrucao, L.buildCenter, L.buildRadius);
            Make("Cientistas", MarkerKind.Cientistas, L.scientistSpawn, 3f);
            for (int i = 0; i < L.entrances.Count; i++)
                Make($"Entrada {i + 1}", MarkerKind.Entrada, L.entrances[i], L.entranceBlock);
            for (int i = 0; i < L.generators.Count; i++)
            {
                // The radius of 2 is stored but the Gerador gizmo and Read both ignore it; only
                // the rotation carries data here.
                var g = Make($"Gerador {i + 1}", MarkerKind.Gerador, L.generators[i], 2f);
                // The guard covers a yaw list shorter than the generator list, which leaves those
                // generators unrotated.
                if (i < L.generatorYaw.Count) g.transform.rotation = Quaternion.Euler(0, L.generatorYaw[i], 0);
            }
            for (int i = 0; i < L.cages.Count; i++)
                Make($"Jaula {i + 1}", MarkerKind.Jaula, L.cages[i], 2f);
            for (int i = 0; i < L.airRoutes.Count; i++)
            {
                // The route root sits at the origin; only its children's world positions matter,
                // because Read reads the child positions.
                var go = Make($"Rota Aerea {i + 1}", MarkerKind.RotaAerea, Vector3.zero, 1f);
                for (int p = 0; p < L.airRoutes[i].Count; p++)
                {
                    var wp = new GameObject($"Ponto {p + 1}");
                    wp.transform.SetParent(go.transform, false);
                    wp.transform.position = L.airRoutes[i][p];
                }
            }
        }
    }
}
