/*
 * Shared helpers for the rest of the code: singletons made on first use, a pair type, a
 * string-to-UTF-8 helper, and PrefsMap. PrefsMap is a dictionary that fills itself from one
 * PlayerPrefs string when constructed and writes back to that string only when Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace DeadShell
{
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            // Made on first read and kept from then on.
            get { return instance ?? (instance = new T()); }
        }
    }

    /// <summary>
    /// The behaviour that is already in the scene, or one made on a new object.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // Unity's == also treats a destroyed object as null, so a destroyed instance is
                // looked up or made again.
                if (instance == null)
                    instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }

        void OnDestroy()
        {
            // Only the cached instance clears the cache, so destroying a second copy does not drop
            // the live one.
            if (instance == this)
                instance = null;
        }
    }

    public enum GameStartType
    {
        NormalStart,
        FirstRaid
    }

    public class Pair<T1, T2>
    {
        public T1 First { get; private set; }
        public T2 Second { get; private set; }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }

    public static class BuildConfiguration
    {
        public const string CurrentVersion = "1.2.20";
        public const bool Release = true;
    }

    public static class StringExtensions
    {
        public static byte[] ToBytes(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }
    }

    /// <summary>
    /// A map kept in one string pref as "key=value,key=value"; enums are stored by name.
    /// </summary>
    public class PrefsMap<TKey, TValue> : Dictionary<TKey, TValue>
    {
        private readonly string prefKey;

        public PrefsMap(string prefKey)
        {
            this.prefKey = prefKey;
            // A missing or empty pref gives no entries. "Pistol=1,Rifle=2" gives Pistol→1 and
            // Rifle→2; a repeated key keeps its last value.
            foreach (string entry in PlayerPrefs.GetString(prefKey).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('=');
                // Each entry needs an '='; any text after a second '=' is ignored.
                this[ConfigLoader.Parse<TKey>(parts[0])] = ConfigLoader.Parse<TValue>(parts[1]);
            }
        }

        public void Save()
        {
            // Keys and values are written with ToString, so enums go out by name, which
            // ConfigLoader.Parse reads back.
            PlayerPrefs.SetString(prefKey, string.Join(",", this.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
