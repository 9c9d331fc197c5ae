/*
 * Builds voxel models from boxes placed under a parent transform: BuildHouse lays out a house type
 * by type, and BuildItemModel wraps BuildItemBoxes. Both share the buildRec dictionary with the
 * rest of the class: a call that finds it null opens its own recording, keyed by the parent, and
 * ends it with FlushRec, while a call made during an outer recording adds to that one. BuildHouse
 * also registers a separate list for the roof pivot it creates, so roof boxes are kept apart from
 * those of the house body.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Monta sob p uma casa de voxels do tipo dado (0, 1 ou 2): pátio, paredes finas,
        /// fachada com vão central, janelas iluminadas, luz interior e telhado em subpivô próprio.
        /// Devolve o pivô do telhado.</summary>
        private Transform BuildHouse(Transform p, int type)
        {
            // A recording is opened here only when none is active and p is not buildGhost; nested
            // calls reuse the caller's dictionary, and only the call that opened it flushes it at
            // the end.
            bool localRec = buildRec == null && p != buildGhost;
            if (localRec) buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() };
            Vector2 hs = HouseSize[type];
            float hx = hs.x / 2f, hz = hs.y / 2f;
            // Wall height is 4.6 for type 0, 6.2 for type 1 and 7.4 for type 2; every height below
            // is derived from it.
            float hh = type == 1 ? 6.2f : (type == 0 ? 4.6f : 7.4f); // altura das paredes
            Color wall = type == 1 ? C("f2ece0") : (type == 0 ? C("c8a078") : C("86b474"));
            Color trim = Color.Lerp(wall, Color.black, .15f);       // friso
            Color roof = type == 1 ? C("8fb7cf") : (type == 0 ? C("b85a3a") : C("d9b75a")), deck = C("a07a4a");
            float t = .35f; // espessura das paredes
            // The patio is 0.3 thick and centred at 0.15, so its top is at y=0.3, which is where
            // the walls, centred at hh/2+.3, begin.
            HC(p, new Vector3(0, .15f, 0), new Vector3(hs.x + .6f, .3f, hs.y + .6f), C("9a9284"), false, true); // PÁTIO
            HC(p, new Vector3(0, .32f, 0), new Vector3(hs.x - .2f, .04f, hs.y - .2f), deck, false, false);
            float arch = type == 2 ? 2.6f : 1.8f; // vão central; no tipo 2, mais largo
            HC(p, new Vector3(0, hh / 2 + .3f, hz - t / 2), new Vector3(hs.x, hh, t), wall, false, true); // fundos
            HC(p, new Vector3(-hx + t / 2, hh / 2 + .3f, 0), new Vector3(t, hh, hs.y), wall, false, true); // esq
            HC(p, new Vector3(hx - t / 2, hh / 2 + .3f, 0), new Vector3(t, hh, hs.y), wall, false, true);  // dir
            // jf is the width of each facade piece beside the opening. For example, with hs.x=8
            // and type 0 (arch 1.8), jf=3.1 and the pieces are centred at ±2.45, spanning 0.9 to
            // 4.0, which meets the side walls at hx.
            float jf = (hs.x - arch) / 2f; // fachada com VÃO central
            HC(p, new Vector3(-(arch / 2 + jf / 2), hh / 2 + .3f, -hz + t / 2), new Vector3(jf, hh, t), wall, false, true);
            HC(p, new Vector3(arch / 2 + jf / 2, hh / 2 + .3f, -hz + t / 2), new Vector3(jf, hh, t), wall, false, true);
            // The lintel's bottom is at y=3.1 and its top at hh+0.6, so the opening stays clear up
            // to 3.1 and the lintel rises 0.3 above the other wall tops.
            HC(p, new Vector3(0, 2.8f + (hh - 2.5f) / 2 + .3f, -hz + t / 2), new Vector3(arch, hh - 2.5f, t), wall, false, true);
            // FRISO (faixa de rodapé) na parte de fora das paredes
            HC(p, new Vector3(0, .6f, hz + .04f), new Vector3(hs.x + .16f, .5f, .08f), trim, false, false);
            HC(p, new Vector3(-hx - .04f, .6f, 0), new Vector3(.08f, .5f, hs.y + .16f), trim, false, false);
            HC(p, new Vector3(hx + .04f, .6f, 0), new Vector3(.08f, .5f, hs.y + .16f), trim, false, false);
            HC(p, new Vector3(-(arch / 2 + jf / 2), .6f, -hz - .04f), new Vector3(jf, .5f, .08f), trim, false, false);
            HC(p, new Vector3(arch / 2 + jf / 2, .6f, -hz - .04f), new Vector3(jf, .5f, .08f), trim, false, false);
            // COLUNAS de esquina nos 4 cantos
            Color pil = type == 2 ? C("d9b75a") : C("");
            // c and g each take only -1 and 1, which gives one column per corner, inset 0.15 from
            // the outer edge.
            for (int c = -1; c <= 1; c += 2)
                for (int g = -1; g <= 1; g += 2)
                    HC(p, new Vector3(c * (hx - .15f), hh / 2 + .3f, g * (hz - .15f)), new Vector3(.42f, hh + .1f, .42f), pil, false, false);
            // TETO plano (laje)
            HC(p, new Vector3(0, hh + .25f, 0), new Vector3(hs.x + .2f, .18f, hs.y + .2f), pil, false, false);
            // PORTA ao lado
            HC(p, new Vector3(-arch / 2 + .1f, 1.55f, -hz - .45f), new Vector3(.1f, 2.4f, .9f), C("8a6040"), false, false);
            // DEGRAUS de chegada na frente
            HC(p, new Vector3(0, .1f, -hz - .5f), new Vector3(arch + .6f, .2f, .8f), C("9a9284"), false, true);
            // JANELAS ILUMINADAS (x=±(jf/2+arch/2), andar por andar)
            int winF = type == 0 ? 1 : 2; // tipo 0 só no térreo
            // Window rows sit at y=1.9 and, when winF is 2, also at 4.5. Type 0, whose walls are
            // 4.6 high, gets only the first row.
            for (int f = 0; f < winF; f++)
            {
                float wy = 1.9f + f * 2.6f;
                for (int s = -1; s <= 1; s += 2)
                {
                    // wx puts each window at the centre of a facade piece, so the glass never
                    // falls over the opening.
                    float wx = s * (arch / 2f + jf / 2f);
                    // The pane sits 0.02 in front of the facade and the two mullions below sit
                    // 0.06 in front, so the cross is drawn over the glass.
                    HC(p, new Vector3(wx, wy, -hz - .02f), new Vector3(1.2f, 1.1f, .08f), C("ffe8a0"), true, false, false); // luz interior
                    HC(p, new Vector3(wx, wy, -hz - .06f), new Vector3(.08f, 1.1f, .06f), pil, false, false);
                    HC(p, new Vector3(wx, wy, -hz - .06f), new Vector3(1.2f, .08f, .06f), pil, false, false);
                    if (f == 0) // ANDAR TÉRREO: floreira embaixo + flores
                    {
                        HC(p, new Vector3(wx, wy - 0.7f, -hz - .22f), new Vector3(1.3f, .25f, .3f), C("d9b75a"), false, false);
                        for (int fl = 0; fl < 4; fl++)
                            HC(p, new Vector3(wx - .45f + fl * .3f, wy - .5f, -hz - .22f), new Vector3(.18f, .18f, .18f),
                                C(fl % 2 == 0 ? "ff7ab0" : "ffd34d"), false, false);
                    }
                    // Side windows sit on the outer faces of the side walls at x=±(hx+.02), one
                    // per row per side.
                    HC(p, new Vector3(s * (hx + .02f), wy, 0), new Vector3(.08f, 1.1f, 1.4f), C("ffe8a0"), true, false, false); // iluminada nos lados
                }
                // On the second row only, a central window is placed above the opening, at y=4.5,
                // above the lintel's bottom edge at 3.1.
                if (f == 1) HC(p, new Vector3(0, wy, -hz - .02f), new Vector3(1.4f, 1.1f, .08f), C("ffe8a0"), true, false, false);
            }
            if (type == 1) // VARANDA na frente, com guarda-corpo
            {
                HC(p, new Vector3(0, 3f, -hz - .9f), new Vector3(hs.x * .6f, .2f, 1.8f), C("8a6040"), false, true);
                // Seven balusters, spaced 0.1·hs.x apart from -0.3·hs.x, end at +0.3·hs.x,
                // matching the 0.6·hs.x balcony width.
                for (int bl = 0; bl < 7; bl++) // balaústres
                    HC(p, new Vector3(-hs.x * .3f + bl * hs.x * .1f, 3.45f, -hz - 1.75f), new Vector3(.1f, 0.7f, .1f), C(""), false, false);
                HC(p, new Vector3(0, 3.8f, -hz - 1.75f), new Vector3(hs.x * .6f, .1f, .12f), C(""), false, false); // corrimão
            }
            if (type == 2) // PÓRTICO com colunas e frontão
            {
                // Skipping col 0 leaves four columns at x=±1.6 and ±3.2, keeping the centre free
                // in line with the entrance.
                for (int col = -2; col <= 2; col++)
                {
                    if (col == 0) continue;
                    HC(p, new Vector3(col * 1.6f, 2.7f, -hz - 1.6f), new Vector3(.6f, 5f, .6f), C(""), false, true);
                    HC(p, new Vector3(col * 1.6f, 5.25f, -hz - 1.6f), new Vector3(.8f, .2f, .8f), C("d9b75a"), false, false); // capitel
                }
                HC(p, new Vector3(0, 5.5f, -hz - 1.4f), new Vector3(7.6f, .4f, 2.8f), C(""), false, false);
                HC(p, new Vector3(0, 5.95f, -hz - 1.4f), new Vector3(3f, .5f, 2.6f), C("d9b75a"), false, false);
                HC(p, new Vector3(0, .15f, -hz - 1.6f), new Vector3(8.4f, .3f, 3.2f), C(""), false, true); // piso do pórtico
            }
            HC(p, new Vector3(0, hh - .2f, 0), new Vector3(.08f, .4f, .08f), pil, false, false); // LUSTRE central (pendente do teto)
            HC(p, new Vector3(0, hh - .5f, 0), new Vector3(1.4f, .12f, 1.4f), pil, false, false);
            // The sign and mask factors give (0.6,0), (-0.6,0), (0,0.6) and (0,-0.6), so the four
            // points form a cross around the chandelier.
            for (int l = 0; l < 4; l++) // 4 luminárias internas (pontos quentes)
                HC(p, new Vector3((l % 2 == 0 ? .6f : -.6f) * (l < 2 ? 1 : 0), hh - .3f,
                    (l % 2 == 0 ? .6f : -.6f) * (l >= 2 ? 1 : 0)), new Vector3(.18f, .25f, .18f), C("ffe8a0"), true, false);
            // LUZ INTERIOR
            GameObject lightGo = new GameObject("Luz"); lightGo.transform.SetParent(p, false);
            lightGo.transform.localPosition = new Vector3(0, hh - .6f, 0);
            Light light = lightGo.AddComponent<Light>(); light.type = LightType.Point;
            // The range equals the longer side of the footprint, so it scales with the house size.
            light.color = C("ffe0a8"); light.range = Mathf.Max(hs.x, hs.y);
            light.intensity = 1.2f; light.shadows = LightShadows.None; // sem sombras (barato)
            // TELHADO: subpivô próprio — camadas afunilando, cumeeira e chaminé
            Transform rf = VoxelFactory.Pivot(p, Vector3.zero, "Telhado");
            // The roof pivot gets its own list whenever any recording is active, whether this call
            // opened it or an outer call did.
            if (buildRec != null) buildRec[rf] = new List<WorldGen.Box>();
            int rn = type == 1 ? 5 : (type == 0 ? 4 : 6); // camadas do telhado
            for (int c = 0; c < rn; c++) // camadas estreitando em x
            {
                // rt=c/rn never reaches 1, so the top layer stays wider than 1.2. With rn=4 and
                // hs.x=8, the widths are 9.2, 7.2, 5.2 and 3.2.
                float rt = (float)c / rn;
                float rxs = Mathf.Lerp(hs.x + 1.2f, 1.2f, rt);
                HC(rf, new Vector3(0, hh + .55f + c * .55f, 0), new Vector3(rxs, .55f, hs.y + 1.2f),
                    c % 2 == 0 ? roof : Color.Lerp(roof, Color.black, .12f), false, false);
            }
            // The ridge sits one 0.55 step above the last layer.
            HC(rf, new Vector3(0, hh + .55f + rn * .55f, 0), new Vector3(.6f, .25f, hs.y + 1.4f), pil, false, false); // cumeeira
            // CHAMINÉ: haste + capa no topo
            HC(rf, new Vector3(hx * .5f, (hh + 2.2f), hz * .3f), new Vector3(.8f, 3f, .8f), C("8a7468"), false, false);
            HC(rf, new Vector3(hx * .5f, hh + 3.75f, hz * .3f), new Vector3(1f, .2f, 1f), C(""), false, false);
            if (type == 2) // tipo 2: duas torres laterais
            {
                for (int s = -1; s <= 1; s += 2)
                {
                    // The tower bodies hang from p, but their stepped roofs hang from rf, so they
                    // are recorded and returned with the main roof.
                    HC(p, new Vector3(s * (hx + .6f), (hh + 2f) / 2 + .3f, -hz + 1.2f), new Vector3(2.4f, hh + 2f, 2.4f), wall, false, true);
                    for (int b = 0; b < 4; b++) // telhado piramidal em 4 lances
                        HC(rf, new Vector3(s * (hx + .6f), hh + 2.3f + b * .6f, -hz + 1.2f),
                            new Vector3(2.8f - b * .65f, .6f, 2.8f - b * .65f), roof, false, false);
                    HC(p, new Vector3(s * (hx + .6f), hh * .6f, -hz - .05f), new Vector3(.8f, 1.2f, .08f), C("ffe8a0"), true, false);
                }
            }
            // Only the call that opened the recording flushes it.
            if (localRec) FlushRec();
            return rf;
        }

        /// <summary>Monta o modelo de um item sob p; com solid, grava as caixas de colisão.</summary>
        private void BuildItemModel(Transform p, int kind, bool solid)
        {
            // A recording is opened only for solid models and only when none is active; otherwise
            // the boxes go into any recording already open, or none is kept.
            bool localRec = solid && buildRec == null;
            if (localRec) buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [p] = new List<WorldGen.Box>() };
            BuildItemBoxes(p, kind, solid);
            if (localRec) FlushRec();
        }
    }
}
