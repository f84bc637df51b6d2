// Stand-in for the Siaqodb object database (Sqo): SiaqodbConfigurator, the per-type storage rules
// (ignored members, string max lengths, unique constraints, the field a property uses).
// Names are a field's name or an auto-property's name (whose backing field is stored under it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sqo
{
    public static class SiaqodbConfigurator
    {
        private static readonly object _sync = new object();
        private static readonly List<KeyValuePair<Type, string>> _ignored = new List<KeyValuePair<Type, string>>();
        private static readonly List<KeyValuePair<Type, string>> _unique = new List<KeyValuePair<Type, string>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, int> _maxLengths = new Dictionary<KeyValuePair<Type, string>, int>();
        private static readonly Dictionary<KeyValuePair<Type, string>, string> _fields = new Dictionary<KeyValuePair<Type, string>, string>();
        private static string _license;

        public static void SetLicense(string licenseKey)
        {
            _license = licenseKey;
        }

        public static void AddMaxLength(string field, int maxLength, Type type)
        {
            lock (_sync)
            {
                _maxLengths[Key(type, field)] = maxLength;
            }
        }

        public static void AddIgnore(string field, Type type)
        {
            lock (_sync)
            {
                _ignored.Add(Key(type, field));
            }
        }

        public static void AddUniqueConstraint(string field, Type type)
        {
            lock (_sync)
            {
                _unique.Add(Key(type, field));
            }
        }

        public static void PropertyUseField(string propertyName, string fieldName, Type type)
        {
            lock (_sync)
            {
                _fields[Key(type, propertyName)] = fieldName;
            }
        }

        // The name a field is stored under: its own, or its property's for an auto-property backing field.
        internal static string StoredName(FieldInfo field)
        {
            var name = field.Name;
            if (name.StartsWith("<") && name.EndsWith(">k__BackingField"))
                return name.Substring(1, name.IndexOf('>') - 1);
            return name;
        }

        // Maps a configured or queried member name to its stored name.
        internal static string Resolve(Type type, string name)
        {
            lock (_sync)
            {
                string field;
                return _fields.TryGetValue(Key(type, name), out field) ? field : name;
            }
        }

        internal static HashSet<string> IgnoredOf(Type type)
        {
            lock (_sync)
            {
                return new HashSet<string>(_ignored.Where(k => k.Key == type).Select(k => Resolve(type, k.Value)));
            }
        }

        internal static List<string> UniqueOf(Type type)
        {
            lock (_sync)
            {
                return _unique.Where(k => k.Key == type).Select(k => Resolve(type, k.Value)).Distinct().ToList();
            }
        }

        internal static List<KeyValuePair<string, int>> MaxLengthsOf(Type type)
        {
            lock (_sync)
            {
                return _maxLengths.Where(k => k.Key.Key == type)
                    .Select(k => new KeyValuePair<string, int>(Resolve(type, k.Key.Value), k.Value)).ToList();
            }
        }

        private static KeyValuePair<Type, string> Key(Type type, string name)
        {
            return new KeyValuePair<Type, string>(type, name);
        }
    }
}
