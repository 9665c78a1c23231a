// The block catalogue and the car templates the game reads, built as the editor's prefabs and
// inspector lists would be. A block is cells of 0.25 m from its origin along +x, +y and +z: a
// "BuildingColliders" child with one box a cell (layer Block), and a "Model" child. Models and
// thumbnails are blank placeholders.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Holds each block prefab once, in four static lists filled on first need, and hands scenes
    /// new objects that point at those prefabs. Colour sets, campaigns and template lists are built
    /// anew on every call; only the block prefabs are kept.
    /// </summary>
    public static class Catalogue
    {
        /// <summary>
        /// Edge of one cell in metres; a block's x, y and z count cells, so the 4 by 1 by 4 Plate
        /// spans 1 m by 0.25 m by 1 m.
        /// </summary>
        const float Cell = 0.25f;
        /// <summary>
        /// Null until Build runs. Each BlockSet later gets its own list objects, but the Block
        /// prefabs inside them are the same ones.
        /// </summary>
        static List<Block> bodies, weapons, tyres, misc;

        static void Build()
        {
            // Only bodies is tested because all four lists are assigned in the same call, so a
            // second call returns before any prefab is built again.
            if (bodies != null) return;
            // Each entry sets an id, name, kind and cell counts; prices left out stay 0 and a
            // capacity left out is 1. Scenes passes these ids to GetOneById, for example 101, 200
            // and 302.
            bodies = new List<Block>
            {
                Make(100, "Block", Block.BlockType.BODY, 1, 1, 1, weight: 10, defense: 5, toughness: 50, capacity: 1),
                Make(101, "Plate", Block.BlockType.BODY, 4, 1, 4, weight: 60, defense: 20, toughness: 300, capacity: 8, money: 500),
                Make(102, "Armor", Block.BlockType.BODY, 2, 2, 2, weight: 80, defense: 60, toughness: 200, capacity: 6, gem: 1),
            };
            weapons = new List<Block>
            {
                Make(200, "Machine Gun", Block.BlockType.WEAPON, 1, 1, 2, weight: 20, toughness: 20, capacity: 10, money: 1000,
                    launcher: new WeaponLauncher { type = WeaponLauncher.WeaponType.MACHINEGUN, FirePower = 8, FireRate = 0.1f, AmmoMax = 30, ReloadTime = 2f, ForceShoot = 50f, Spread = 1f }),
                Make(201, "Rocket Launcher", Block.BlockType.WEAPON, 2, 1, 2, weight: 40, toughness: 30, capacity: 20, gem: 3,
                    launcher: new WeaponLauncher { type = WeaponLauncher.WeaponType.ROCKET_LAUNCHER, FirePower = 60, FireRate = 1f, AmmoMax = 4, ReloadTime = 4f, ForceShoot = 500f, Spread = 2f }),
            };
            tyres = new List<Block>
            {
                Make(300, "Small Tyre", Block.BlockType.TYRE, 1, 2, 2, weight: 15, toughness: 40, thrust: 30, capacity: 2),
                Make(302, "Tyre", Block.BlockType.TYRE, 2, 3, 3, weight: 30, toughness: 80, thrust: 60, capacity: 4, money: 300),
            };
            misc = new List<Block>
            {
                Make(400, "Engine", Block.BlockType.ENGINE, 2, 2, 2, weight: 50, toughness: 100, output: 200, capacity: 5, money: 800),
                Make(401, "Spoiler", Block.BlockType.ACCESSORY, 4, 1, 1, weight: 5, toughness: 10, capacity: 1, money: 100),
            };
        }

        /// <summary>
        /// Builds one block as an asset through Engine.BuildAsset and returns its Block component;
        /// x, y and z are cell counts, and the named values are copied straight onto the Block's
        /// fields.
        /// </summary>
        static Block Make(int id, string name, Block.BlockType type, int x, int y, int z, float weight = 0, float defense = 0,
            float toughness = 0, float thrust = 0, float output = 0, int capacity = 1, int money = 0, int gem = 0, WeaponLauncher launcher = null)
        {
            var go = Engine.BuildAsset(() =>
            {
                var root = new GameObject(name);
                root.layer = LayerMask.NameToLayer("Block");
                var block = root.AddComponent<Block>();
                block.id = id; block.displayName = name; block.type = type;
                block.weight = weight; block.defense = defense; block.toughness = toughness;
                block.thrust = thrust; block.output = output; block.capacity = capacity;
                block.costMoney = money; block.costGem = gem;

                // The model's scale is the block's full size, and its offset centres it over the
                // cells. Cell boxes are centred on i times 0.25, so for the 2-cell Armor they span
                // -0.125 to 0.375 on each axis, and (0.5 - 0.25) / 2 puts the model's centre at
                // 0.125.
                var size = new Vector3(x, y, z) * Cell;
                var model = Ui.Make("Model", root.transform, typeof(MeshFilter), typeof(MeshRenderer));
                model.GetComponent<MeshFilter>().sharedMesh = Mesh.Cube();
                model.transform.localPosition = (size - Vector3.one * Cell) / 2f;
                model.transform.localScale = size;
                block.model = model.transform;
                // The launcher passed in only carries settings: its seven values are copied onto a
                // new WeaponLauncher on the Model child.
                if (launcher != null)
                {
                    var l = model.AddComponent<WeaponLauncher>();
                    l.type = launcher.type; l.FirePower = launcher.FirePower; l.FireRate = launcher.FireRate; l.AmmoMax = launcher.AmmoMax;
                    l.ReloadTime = launcher.ReloadTime; l.ForceShoot = launcher.ForceShoot; l.Spread = launcher.Spread;
                }

                // One box collider per cell, x times y times z of them (16 for the Plate), under
                // the child named by BlockHelper.COLLIDER_PARENT.
                var cells = Ui.Make(BlockHelper.COLLIDER_PARENT, root.transform);
                for (int i = 0; i < x; i++)
                    for (int j = 0; j < y; j++)
                        for (int k = 0; k < z; k++)
                        {
                            var cell = Ui.Make("Cell", cells.transform, typeof(BoxCollider));
                            // A new child starts on the default layer, so each cell is put on the
                            // root's Block layer here.
                            cell.layer = root.layer;
                            cell.transform.localPosition = new Vector3(i, j, k) * Cell;
                            cell.GetComponent<BoxCollider>().size = Vector3.one * Cell;
                        }
                return root;
            });
            return go.GetComponent<Block>();
        }

        /// <summary>The scene's block catalogue.</summary>
        public static BlockSet BlockSet()
        {
            Build();
            var go = new GameObject("BlockSet");
            // The object stays inactive while the component is added and filled, so BlockSet's
            // Awake runs at SetActive(true) and already sees the four lists.
            go.SetActive(false);
            var set = go.AddComponent<BlockSet>();
            // Copies of the lists, so a scene that changes its BlockSet's lists leaves the
            // catalogue's own lists as they are.
            set.bodies = new List<Block>(bodies);
            set.weapons = new List<Block>(weapons);
            set.tyres = new List<Block>(tyres);
            set.misc = new List<Block>(misc);
            go.SetActive(true);
            return set;
        }

        /// <summary>The paints of the palette; the first is the default.</summary>
        public static ColorSet ColorSet()
        {
            var go = new GameObject("ColorSet");
            go.SetActive(false);
            var set = go.AddComponent<ColorSet>();
            // Six paints in this order. A new Material is made for each one on every call, so the
            // palettes of two scenes share no material.
            foreach (var c in new[] { Color.gray, new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.3f, 0.8f), new Color(0.9f, 0.8f, 0.2f), new Color(0.3f, 0.5f, 0.3f), Color.white })
                set.materials.Add(new Material { color = c });
            go.SetActive(true);
            return set;
        }

        /// <summary>
        /// Loads the design text from Resources under CarTemplates/ plus the name; money and gem
        /// costs default to 0, which the campaign's enemy templates keep.
        /// </summary>
        public static CarTemplate Template(string name, long money = 0, long gem = 0)
        {
            return new CarTemplate { displayName = name, resource = Resources.Load<TextAsset>("CarTemplates/" + name), costMoney = money, costGem = gem };
        }

        /// <summary>The campaign: a level each, its field, its enemies and its reward.</summary>
        public static BattleCampaignSettings Campaign()
        {
            var go = new GameObject("BattleCampaignSettings");
            go.SetActive(false);
            var settings = go.AddComponent<BattleCampaignSettings>();
            settings.campaigns = new BattleCampaignSettings.CampaignList();
            // Each tuple is a field, the template names of its enemies and the reward money; the
            // level is the position in this array. A name listed twice, as in the second level,
            // gives two enemy cars.
            foreach (var level in new[] {
                (BattleSceneConfig.Field.Desert, new[] { "Enemy1" }, 1000),
                (BattleSceneConfig.Field.Desert, new[] { "Enemy1", "Enemy1" }, 2000),
                (BattleSceneConfig.Field.RockField, new[] { "Enemy2" }, 5000) })
            {
                var campaign = new BattleCampaignSettings.Campaign { field = level.Item1, rewardMoney = level.Item3, enemies = new BattleCampaignSettings.CarTemplateList() };
                foreach (var enemy in level.Item2) campaign.enemies.Add(Template(enemy));
                settings.campaigns.Add(campaign);
            }
            go.SetActive(true);
            return settings;
        }

        /// <summary>The design files looked up by name (the weapon test scene's cars).</summary>
        public static BuildTemplatesMaster TemplatesMaster()
        {
            var master = Ui.Add<BuildTemplatesMaster>("BuildTemplatesMaster");
            foreach (var name in new[] { "Starter", "Buggy", "Tank", "Enemy1", "Enemy2" })
                master.templates.Add(Resources.Load<TextAsset>("CarTemplates/" + name));
            return master;
        }

        /// <summary>The cars offered under "New" in the Menu.</summary>
        public static CarTemplateSet BuildTemplates()
        {
            // A plain object rather than a component; Starter is free, Buggy costs 3000 money and
            // Tank costs 10 gems.
            var set = new CarTemplateSet();
            set.templates.Add(Template("Starter"));
            set.templates.Add(Template("Buggy", money: 3000));
            set.templates.Add(Template("Tank", gem: 10));
            return set;
        }
    }
}
