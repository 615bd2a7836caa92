/*
 * Game content from data files, plus the player's unlocks and inventory kept in prefs. Content
 * types fill their lists from records, Init opens each PrefsMap of unlocks, and unlocks are saved
 * either at once or through a save flag. Mercenaries builds from ConfigLoaderNew.Mercs, so
 * loadMercs must run before Init and ParseAll must follow it. GlobalInventory ties weapon
 * ownership, ammo counts and each mercenary's equipped weapon to the weapon and mercenary lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace DeadShell
{
    public class Location
    {
        public int Id { get; set; }
    }

    public class Locations : ConfigParser<Locations>
    {
        /// <summary>
        /// Empty until Parse runs.
        /// </summary>
        private List<Location> all = new List<Location>();
        /// <summary>
        /// Null until Init, so Unlock and UnlockAll need Init first.
        /// </summary>
        private PrefsMap<int, int> unlocked;

        public void Init()
        {
            unlocked = new PrefsMap<int, int>(CloudSaver.locations);
        }

        public override void Parse(List<Dictionary<string, string>> records)
        {
            // Each row needs an "id" column holding an integer.
            all = records.Select(r => new Location { Id = int.Parse(r["id"]) }).ToList();
        }

        public List<Location> GetAll()
        {
            return all;
        }

        public void Unlock(int id)
        {
            // The value 1 marks an unlock, and it is written to the pref at once.
            unlocked[id] = 1;
            unlocked.Save();
        }

        public void UnlockAll()
        {
            // Covers only the locations already parsed, so Parse must come first.
            all.ForEach(l => unlocked[l.Id] = 1);
            unlocked.Save();
        }
    }

    public class Monster
    {
        public enum MnType
        {
            Crawler,
            Spitter,
            Brute,
            Stalker
        }

        public MnType Type { get; set; }
        public float Weight { get; set; }
        /// <summary>
        /// True only when the "unlocked" cell is exactly "1"; an empty or any other value gives
        /// false.
        /// </summary>
        public bool UnlockedFromStart { get; set; }
    }

    public class Monsters : ConfigParser<Monsters>
    {
        private List<Monster> all = new List<Monster>();
        private PrefsMap<Monster.MnType, int> unlocked;

        public void Init()
        {
            unlocked = new PrefsMap<Monster.MnType, int>(CloudSaver.monsters1);
        }

        public override void Parse(List<Dictionary<string, string>> records)
        {
            // Weights use the invariant culture, so a decimal point always parses.
            all = records.Select(r => new Monster
            {
                Type = ConfigLoader.Parse<Monster.MnType>(r["type"]),
                Weight = float.Parse(r["weight"], CultureInfo.InvariantCulture),
                UnlockedFromStart = r["unlocked"] == "1"
            }).ToList();
        }

        public List<Monster> GetAll()
        {
            return all;
        }

        public void Unlock(Monster.MnType type)
        {
            unlocked[type] = 1;
            unlocked.Save();
        }

        public void UnlockAll()
        {
            all.ForEach(m => unlocked[m.Type] = 1);
            unlocked.Save();
        }

        /// <summary>
        /// A random unlocked monster, each as likely as its weight in the config.
        /// </summary>
        public Monster.MnType GetRandomUnlockedMonsterTypeConsideringWeight()
        {
            // The pool holds monsters unlocked from the start plus those in the saved unlocks, so
            // Init must have run.
            List<Monster> pool = all.Where(m => m.UnlockedFromStart || unlocked.ContainsKey(m.Type)).ToList();
            // For floats, Unity's Random.Range can return the upper bound itself. With weights 3
            // and 1 the total is 4: a roll of 2.5 picks the first monster, and a roll of 3.2
            // leaves 0.2, which picks the second.
            float roll = UnityEngine.Random.Range(0f, pool.Sum(m => m.Weight));
            foreach (Monster monster in pool)
            {
                if (roll < monster.Weight)
                    return monster.Type;
                roll -= monster.Weight;
            }
            // Reached only when the roll equals the total, here exactly 4, so the last monster
            // takes that case. An empty pool reaches this too and Last throws, so at least one
            // monster must be unlocked.
            return pool.Last().Type;
        }
    }

    public class Mercenarie
    {
        public enum MercType
        {
            Trooper,
            Sniper,
            Medic,
            Heavy
        }

        public MercType Type { get; set; }
        public int RespawnTime { get; set; }
        public Weapon.WpType StartWeapon { get; set; }
        public bool UnlockedFromStart { get; set; }
    }

    public class Mercenaries : Singleton<Mercenaries>
    {
        /// <summary>
        /// Read by the 1.1.30 migration before anything is loaded.
        /// </summary>
        public static int fullPerkLevelsCount = 0;

        private List<Mercenarie> all = new List<Mercenarie>();
        private PrefsMap<Mercenarie.MercType, int> unlocked;

        /// <summary>
        /// Builds the mercenaries that the loaded config names; loadSaved also loads their unlocks.
        /// </summary>
        public void Init(bool loadSaved)
        {
            // Only Type is set here; respawn time, start weapon and start unlock stay at their
            // defaults until ParseAll. Mercs is null until loadMercs runs.
            all = ConfigLoaderNew.Instance.Mercs.Select(r => new Mercenarie { Type = ConfigLoader.Parse<Mercenarie.MercType>(r["type"]) }).ToList();
            if (loadSaved)
                Load();
        }

        public void ParseAll()
        {
            foreach (Dictionary<string, string> record in ConfigLoaderNew.Instance.Mercs)
            {
                // Matches the row by enum name, so the type cell must hold the exact name rather
                // than a number.
                Mercenarie merc = all.First(m => m.Type.ToString() == record["type"]);
                merc.RespawnTime = int.Parse(record["respawn"]);
                merc.StartWeapon = ConfigLoader.Parse<Weapon.WpType>(record["startWeapon"]);
                merc.UnlockedFromStart = record["unlocked"] == "1";
            }
        }

        public void Load()
        {
            unlocked = new PrefsMap<Mercenarie.MercType, int>(CloudSaver.mercUnlocks);
            // Start-unlocked mercenaries are added in memory only; ParseAll must run first,
            // otherwise none count, and the pref changes only on Save.
            foreach (Mercenarie merc in all.Where(m => m.UnlockedFromStart))
                unlocked[merc.Type] = 1;
        }

        public void Save()
        {
            unlocked.Save();
        }

        public List<Mercenarie> GetAll()
        {
            return all;
        }

        public List<Mercenarie> GetAllUnlocked()
        {
            // Keeps the config order; Load must have run, since the unlocks are null before it.
            return all.Where(m => unlocked.ContainsKey(m.Type)).ToList();
        }

        public void Unlock(Mercenarie.MercType type, bool save)
        {
            // With save false, the unlock exists only in memory until Save.
            unlocked[type] = 1;
            if (save)
                Save();
        }

        public void UnlockAll()
        {
            all.ForEach(m => unlocked[m.Type] = 1);
            Save();
        }

        /// <summary>
        /// Gives the mercenary its start weapon from the config, if missing, and equips it.
        /// </summary>
        public void EquipStartWeapon(Mercenarie.MercType type, bool save)
        {
            // First throws for a type the config does not list.
            Weapon.WpType weapon = all.First(m => m.Type == type).StartWeapon;
            if (!GlobalInventory.Instance.haveWeapon(weapon))
                GlobalInventory.Instance.AddWeapon(weapon, save, 1);
            GlobalInventory.Instance.EquipWeapon(type, weapon, save);
        }
    }

    public enum AmmoType
    {
        None,
        Light,
        Shells,
        Heavy,
        Rockets
    }

    public class Weapon
    {
        public enum WpType
        {
            Pistol,
            Shotgun,
            Rifle,
            Launcher
        }

        public WpType Type { get; set; }
        public bool EndlessAmmo { get; set; }
        public AmmoType AmmoType { get; set; }
        public int AmmoCapacity { get; set; }
    }

    public class WeaponsNew : Singleton<WeaponsNew>
    {
        private List<Weapon> all = new List<Weapon>();

        public void Init()
        {
            // Reads Configs/Weapons itself; each row needs type, ammo, capacity and endless
            // columns.
            all = ConfigLoader.Read("Configs/Weapons").Select(r => new Weapon
            {
                Type = ConfigLoader.Parse<Weapon.WpType>(r["type"]),
                AmmoType = ConfigLoader.Parse<AmmoType>(r["ammo"]),
                AmmoCapacity = int.Parse(r["capacity"]),
                EndlessAmmo = r["endless"] == "1"
            }).ToList();
        }

        public List<Weapon> GetAll()
        {
            return all;
        }
    }

    public class IngameItem
    {
        public enum ItType
        {
            Medkit,
            AmmoBox
        }

        public enum ItKind
        {
            Consumable,
            Ammo
        }

        public ItType Type { get; set; }
        public ItKind Kind { get; set; }
        public AmmoType Ammo { get; set; }
        public int Value { get; set; }

        public static ItKind GetItemKind(ItType type)
        {
            // Looks up the Items singleton, so Items must be parsed first; an unlisted type makes
            // First throw.
            return Items.Instance.GetAll().First(i => i.Type == type).Kind;
        }

        public AmmoType GetAmmoType()
        {
            return Ammo;
        }
    }

    public class Items : ConfigParser<Items>
    {
        private List<IngameItem> all = new List<IngameItem>();

        public override void Parse(List<Dictionary<string, string>> records)
        {
            all = records.Select(r => new IngameItem
            {
                Type = ConfigLoader.Parse<IngameItem.ItType>(r["type"]),
                Kind = ConfigLoader.Parse<IngameItem.ItKind>(r["kind"]),
                Ammo = ConfigLoader.Parse<AmmoType>(r["ammo"]),
                Value = int.Parse(r["value"])
            }).ToList();
        }

        public List<IngameItem> GetAll()
        {
            return all;
        }

        public int GetAmmoValue(IngameItem.ItType type)
        {
            // Returns Value for any item type, not only ammo items.
            return all.First(i => i.Type == type).Value;
        }
    }

    /// <summary>
    /// Owned weapons with their level, ammo and gold boxes, and each mercenary's equipped weapon
    /// in its own key "GlobalInventory.&lt;type in lower case&gt;".
    /// </summary>
    public class GlobalInventory : Singleton<GlobalInventory>
    {
        /// <summary>
        /// Each owned weapon type mapped to its level.
        /// </summary>
        private PrefsMap<Weapon.WpType, int> weapons;
        private PrefsMap<AmmoType, int> ammo;
        /// <summary>
        /// Kept in memory; it reaches prefs only through SaveMercsData.
        /// </summary>
        private readonly Dictionary<Mercenarie.MercType, Weapon.WpType> equipped = new Dictionary<Mercenarie.MercType, Weapon.WpType>();
        private int goldBoxes;

        public void Init()
        {
            weapons = new PrefsMap<Weapon.WpType, int>(CloudSaver.weapons);
            ammo = new PrefsMap<AmmoType, int>(CloudSaver.inventory1);
            goldBoxes = PlayerPrefs.GetInt(CloudSaver.premuimGoldBoxes, 0);
        }

        public int GoldBoxes
        {
            get { return goldBoxes; }
            set
            {
                goldBoxes = value;
                // Every change is written to the pref at once.
                PlayerPrefs.SetInt(CloudSaver.premuimGoldBoxes, value);
            }
        }

        public void LoadPrevouslyEquippedWeapons()
        {
            equipped.Clear();
            // Needs Mercenaries built first. GetString gives an empty string for a missing key, so
            // those mercenaries stay unequipped.
            foreach (Mercenarie merc in Mercenaries.Instance.GetAll())
            {
                string weapon = PlayerPrefs.GetString(MercKey(merc.Type));
                if (weapon != string.Empty)
                    equipped[merc.Type] = ConfigLoader.Parse<Weapon.WpType>(weapon);
            }
        }

        public bool haveWeapon(Weapon.WpType type)
        {
            return weapons.ContainsKey(type);
        }

        public void AddWeapon(Weapon.WpType type, bool save, int level)
        {
            // Sets the level even for a weapon already owned.
            weapons[type] = level;
            if (save)
                SaveWeapon();
        }

        public void EquipWeapon(Mercenarie.MercType merc, Weapon.WpType weapon, bool save)
        {
            equipped[merc] = weapon;
            if (save)
                SaveMercsData();
        }

        public void AddAmmo(AmmoType type, int count)
        {
            int current;
            // TryGetValue leaves current at 0 for a new type, so 5 plus 3 gives 8 and a first add
            // of 3 gives 3. Nothing is saved until SaveWeapon.
            ammo.TryGetValue(type, out current);
            ammo[type] = current + count;
        }

        public void UnlockAllWeapons(bool save)
        {
            // Only weapons not yet owned are added, at level 1; owned ones keep their levels.
            foreach (Weapon weapon in WeaponsNew.Instance.GetAll().Where(w => !haveWeapon(w.Type)))
                AddWeapon(weapon.Type, false, 1);
            if (save)
                SaveWeapon();
        }

        public void SaveWeapon()
        {
            // Also saves ammo, so AddAmmo changes are written here too.
            weapons.Save();
            ammo.Save();
        }

        public void SaveMercsData()
        {
            // A Heavy holding a Launcher writes "Launcher" under "GlobalInventory.heavy".
            foreach (KeyValuePair<Mercenarie.MercType, Weapon.WpType> pair in equipped)
                PlayerPrefs.SetString(MercKey(pair.Key), pair.Value.ToString());
        }

        private static string MercKey(Mercenarie.MercType type)
        {
            return "GlobalInventory." + type.ToString().ToLower();
        }
    }

    public enum MapCardType
    {
        any,
        location,
        monster,
        item,
        weapon,
        credits,
        mercenarie
    }

    public class MapCardInfo
    {
        public MapCardType Id { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// The cards each map node gives; lastNod is the last node that has any.
    /// </summary>
    public class MapCards : ConfigParser<MapCards>
    {
        public static int lastNod;
        /// <summary>
        /// Static, so every instance and the static methods share one table of nodes.
        /// </summary>
        private static Dictionary<int, List<MapCardInfo>> nodes = new Dictionary<int, List<MapCardInfo>>();

        public override void Parse(List<Dictionary<string, string>> records)
        {
            // Rows are grouped by their node number, and the rows of one node keep their file
            // order.
            nodes = records.GroupBy(r => int.Parse(r["node"])).ToDictionary(g => g.Key, g => g.Select(r => new MapCardInfo
            {
                Id = ConfigLoader.Parse<MapCardType>(r["card"]),
                Type = r["value"]
            }).ToList());
            // The highest node number that has cards; Max throws when there are no rows.
            lastNod = nodes.Keys.Max();
        }

        public static int GetCardsCnt(int node)
        {
            List<MapCardInfo> cards;
            // A node with no rows has 0 cards.
            return nodes.TryGetValue(node, out cards) ? cards.Count : 0;
        }

        public MapCardInfo GetMapCard(int node, int n)
        {
            // An index past the node's last card gives null.
            return n < GetCardsCnt(node) ? nodes[node][n] : null;
        }
    }
}
