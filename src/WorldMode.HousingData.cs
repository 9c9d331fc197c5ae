/*
 * Static tables that build mode reads for housing. House types are three parallel arrays that
 * share one index, so a house type's name, price and footprint are entries at the same position.
 * BuildCats names the tabs, and BuildItems lists every placeable item. Each item's cat field
 * indexes BuildCats. No item uses cat 0, so the houses tab gets its contents from the house
 * arrays. Items of one category are spread through the array (the stone floor, cat 2, comes after
 * cat 3 entries), so a tab's items have to be picked out by cat.
 */
using UnityEngine;

namespace SelvaNex
{
    // The catalogue of housing: the three house projects and the items of build mode.
    public partial class WorldMode
    {
        // House projects, by type (BuildHouse): names, prices and footprints (x by z). Every
        // footprint, porch and side towers included, fits a lot's 19.4 m build area.
        static readonly string[] HouseNames = { "Chalé", "Casa de Campo", "Mansão" };
        /// <summary>
        /// Same index as HouseNames: type 0 costs 5000, type 1 costs 15000 and type 2 costs 40000.
        /// </summary>
        static readonly int[] HousePrice = { 5000, 15000, 40000 };
        /// <summary>
        /// Footprints in metres as (x, z), with the same index as HouseNames; for example, type 1
        /// covers 11 by 9. The 19.4 m lot limit in the comment above has to hold for any size added
        /// or changed here.
        /// </summary>
        static readonly Vector2[] HouseSize = { new Vector2(8f, 7f), new Vector2(11f, 9f), new Vector2(14f, 11f) };

        // Build mode's tabs: 0 houses, then the item categories (4 goes inside the house).
        static readonly string[] BuildCats = { "Casas", "Árvores", "Jardim", "Decoração", "Interior" };

        // Items of build mode, indexed by the kind BuildItemBoxes draws.
        static readonly BuildItemDef[] BuildItems =
        {
            new BuildItemDef { name = "Carvalho", cat = 1, radius = 1.6f, price = 300 },
            new BuildItemDef { name = "Árvore frondosa", cat = 1, radius = 1.6f, price = 300 },
            new BuildItemDef { name = "Pinheiro", cat = 1, radius = 1.4f, price = 250 },
            new BuildItemDef { name = "Bétula", cat = 1, radius = 1.1f, price = 250 },
            new BuildItemDef { name = "Coqueiro", cat = 1, radius = 1.4f, price = 350 },
            new BuildItemDef { name = "Arbusto", cat = 2, radius = 0.7f, price = 60 },
            new BuildItemDef { name = "Canteiro de flores", cat = 2, radius = 0.8f, price = 90 },
            new BuildItemDef { name = "Pedra", cat = 2, radius = 0.5f, price = 40 },
            new BuildItemDef { name = "Banco", cat = 3, radius = 0.9f, price = 120 },
            new BuildItemDef { name = "Poste de luz", cat = 3, radius = 0.4f, price = 150 },
            new BuildItemDef { name = "Cerca", cat = 3, radius = 1.0f, price = 50 },
            new BuildItemDef { name = "Chafariz", cat = 3, radius = 1.4f, price = 800 },
            new BuildItemDef { name = "Piso de pedra", cat = 2, radius = 0.9f, price = 30 },
            new BuildItemDef { name = "Mesa com cadeiras", cat = 3, radius = 1.3f, price = 250 },
            new BuildItemDef { name = "Estátua", cat = 3, radius = 0.6f, price = 600 },
            new BuildItemDef { name = "Caixa de correio", cat = 3, radius = 0.3f, price = 80 },
            new BuildItemDef { name = "Capim alto", cat = 2, radius = 0.4f, price = 20 },
            new BuildItemDef { name = "Árvore frutífera", cat = 1, radius = 1.4f, price = 400 },
            new BuildItemDef { name = "Cama", cat = 4, radius = 1.2f, price = 400 },
            new BuildItemDef { name = "Mesa de jantar", cat = 4, radius = 1.1f, price = 300 },
            new BuildItemDef { name = "Sofá", cat = 4, radius = 1.1f, price = 350 },
            new BuildItemDef { name = "Estante", cat = 4, radius = 0.8f, price = 250 },
            new BuildItemDef { name = "Lareira", cat = 4, radius = 1.1f, price = 700 },
            new BuildItemDef { name = "Tapete", cat = 4, radius = 1.2f, price = 150 },
            new BuildItemDef { name = "Baú", cat = 4, radius = 0.5f, price = 120 },
            new BuildItemDef { name = "Abajur", cat = 4, radius = 0.3f, price = 90 },
            new BuildItemDef { name = "Vaso de planta", cat = 4, radius = 0.4f, price = 70 },
            new BuildItemDef { name = "Guarda-roupa", cat = 4, radius = 0.8f, price = 300 },
            new BuildItemDef { name = "Quadro", cat = 4, radius = 0.6f, price = 200 },
            new BuildItemDef { name = "Piano", cat = 4, radius = 0.9f, price = 1500 },
        };
    }
}
