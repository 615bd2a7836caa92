/*
 * Loads tab-separated data files from Resources and hands their rows to parsers. Each ConfigParser
 * is a singleton whose file name is its class name. ConfigLoader.Load reads "Configs/<name>" for
 * each registered parser, in the order they were added, and passes the rows to Parse, which
 * subclasses override to build objects. Read and Parse are static, so other loaders and the prefs
 * code use them directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace DeadShell
{
    public interface IConfigParser
    {
        string ConfigName { get; }
        void Parse(List<Dictionary<string, string>> records);
    }

    /// <summary>
    /// A config named after its class; it keeps the records it is handed.
    /// </summary>
    public abstract class ConfigParser<T> : Singleton<T>, IConfigParser where T : class, new()
    {
        public List<Dictionary<string, string>> Records { get; private set; }

        public string ConfigName
        {
            // For example, Cards reads Configs/Cards.
            get { return typeof(T).Name; }
        }

        public virtual void Parse(List<Dictionary<string, string>> records)
        {
            // The base only keeps the rows; overrides build their own lists instead.
            Records = records;
        }
    }

    public class Cards : ConfigParser<Cards> { }

    public class AmmoTerminalData : ConfigParser<AmmoTerminalData> { }

    public class GlobalParamsManager : ConfigParser<GlobalParamsManager> { }

    public class Store : ConfigParser<Store> { }

    public class Offers : ConfigParser<Offers> { }

    public class ConfigLoader : Singleton<ConfigLoader>
    {
        private readonly List<IConfigParser> parsers = new List<IConfigParser>();

        public void Clear()
        {
            parsers.Clear();
        }

        public void AddParser(IConfigParser parser)
        {
            // Parsers stay registered until Clear, so adding the same one again makes Load parse
            // it twice.
            parsers.Add(parser);
        }

        public void Load()
        {
            foreach (IConfigParser parser in parsers)
                parser.Parse(Read("Configs/" + parser.ConfigName));
        }

        /// <summary>
        /// A data file is tab-separated: its first line names the columns, each other line is one
        /// record. A missing file gives no records.
        /// </summary>
        public static List<Dictionary<string, string>> Read(string path)
        {
            TextAsset asset = Resources.Load<TextAsset>(path);
            // Resources.Load gives null for a missing asset.
            if (asset == null)
                return new List<Dictionary<string, string>>();
            // Splitting on both CR and LF and dropping empty parts handles CRLF files and skips
            // blank lines.
            string[] lines = asset.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] columns = lines[0].Split('\t');
            // Short rows are padded with empty strings, and cells past the last column are
            // dropped: columns "id\tname" and row "7" give id→"7", name→"". A repeated column name
            // makes ToDictionary throw.
            return lines.Skip(1).Select(line => line.Split('\t'))
                .Select(cells => Enumerable.Range(0, columns.Length).ToDictionary(i => columns[i], i => i < cells.Length ? cells[i] : string.Empty))
                .ToList();
        }

        /// <summary>
        /// A value of a data file or pref: enums by name, numbers in the invariant culture.
        /// </summary>
        public static T Parse<T>(string value)
        {
            // Enum names must match exactly. Numbers use the invariant culture, so "1.5" reads as
            // one and a half on any device.
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigLoaderNew : Singleton<ConfigLoaderNew>
    {
        public List<Dictionary<string, string>> Mercs { get; private set; }

        public void loadMercs()
        {
            // Reads its file directly rather than through ConfigLoader.Load.
            Mercs = ConfigLoader.Read("Configs/Mercenaries");
        }
    }

    public class LocalizationManager : Singleton<LocalizationManager>
    {
        private Dictionary<string, string> texts;

        public string Get(string key)
        {
            // The file is read on the first Get and needs key and text columns; a repeated key
            // makes ToDictionary throw.
            if (texts == null)
                texts = ConfigLoader.Read("Localization").ToDictionary(r => r["key"], r => r["text"]);
            string text;
            // A key that has no text is returned unchanged.
            return texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
