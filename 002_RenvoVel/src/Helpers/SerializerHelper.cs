using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoVel.Helpers
{
    internal static class SerializerHelper
    {
        /// <summary>
        /// The same settings as BaseDTO.jsonSerializer: ISO dates read back as DateTimeOffset with
        /// their offset, reference loops skipped.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Copies every public property of src onto the property of dst with the same name.
        /// Skipped: names in ignore, properties dst cannot set, and properties whose types differ,
        /// except that T and T? count as one type (a null is then not written into a T). Lists
        /// are copied into new lists with copied items, so the copy can be edited and compared
        /// with the source; other objects are shared.
        /// </summary>
        internal static void Map(object src, object dst, params string[] ignore)
        {
            if (src == null || dst == null)
                return;

            var names = dst.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(x => x.Name).Distinct();
            foreach (var name in names)
            {
                if (ignore != null && ignore.Contains(name))
                    continue;

                var dstProperty = FindProperty(dst.GetType(), name);
                var srcProperty = FindProperty(src.GetType(), name);
                if (dstProperty == null || srcProperty == null || dstProperty.GetSetMethod() == null || srcProperty.GetGetMethod() == null)
                    continue;

                var dstType = dstProperty.PropertyType;
                var srcType = srcProperty.PropertyType;
                if (!dstType.IsAssignableFrom(srcType) && Nullable.GetUnderlyingType(dstType) != srcType && Nullable.GetUnderlyingType(srcType) != dstType)
                    continue;

                var value = srcProperty.GetValue(src, null);
                if (value == null && dstType.IsValueType && Nullable.GetUnderlyingType(dstType) == null)
                    continue;

                dstProperty.SetValue(dst, CopyList(value), null);
            }
        }

        /// <summary>
        /// The most derived public, non-indexed property of that name, so a property hidden with
        /// new is not taken.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
                if (property != null)
                    return property;
            }
            return null;
        }

        private static object CopyList(object value)
        {
            var list = value as IList;
            if (list == null || value is Array || value is JToken || value.GetType().GetConstructor(Type.EmptyTypes) == null)
                return value;

            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (var item in list)
            {
                if (item == null || item is string || item.GetType().IsValueType || item.GetType().GetConstructor(Type.EmptyTypes) == null)
                {
                    copy.Add(item);
                    continue;
                }
                var itemCopy = Activator.CreateInstance(item.GetType());
                Map(item, itemCopy);
                copy.Add(itemCopy);
            }
            return copy;
        }

        /// <summary>
        /// UTF-8 JSON of content, written as type T.
        /// </summary>
        internal static byte[] Serialize<T>(object content)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content, typeof(T), Settings));
        }

        internal static byte[] Serialize(object content)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content, Settings));
        }

        /// <summary>
        /// Reads the UTF-8 JSON that Serialize wrote.
        /// </summary>
        internal static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), Settings);
        }

        /// <summary>
        /// True when both sequences hold the same items, in any order: they are paired by key and
        /// compared with comparer. A null sequence counts as empty.
        /// </summary>
        internal static bool SequenceEqualUnordered<T, K>(IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer, Func<T, K> key)
        {
            var a = (first ?? Enumerable.Empty<T>()).OrderBy(key).ToList();
            var b = (second ?? Enumerable.Empty<T>()).OrderBy(key).ToList();
            return a.Count == b.Count && a.SequenceEqual(b, comparer);
        }
    }
}
