// Stand-in for the kiosk's back-end server: the OData v4 subset KioskServer's queries use
// ($filter, $orderby, $skip, $top, $count, $select, $expand) and the generic entity-set routes
// Set, Set(key), Set(key)/Nav and (for writes) Set(key)/Nav(key) over the rows each venue stores.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        /// <summary>The sets the generic routes serve under v/&lt;venueId&gt;/.</summary>
        internal readonly HashSet<string> EntitySets = new HashSet<string>(StringComparer.Ordinal)
        {
            "VenueTables", "Layouts", "TableAreas", "EventWorkplans", "Patrons", "VenueEvents",
            "EventParties", "VenueEmployees", "VenueAttributes", "ToDoLists"
        };

        sealed class Navigation
        {
            public string ChildSet;
            public string ForeignKey;
            public Func<VenueData, JObject, JToken> Resolve;
        }

        readonly Dictionary<string, Navigation> navigations = new Dictionary<string, Navigation>(StringComparer.Ordinal);

        /// <summary>A stored child collection: rows of childSet whose foreignKey is the parent's Id.</summary>
        internal void ChildSet(string set, string name, string childSet, string foreignKey) =>
            navigations[set + "/" + name] = new Navigation { ChildSet = childSet, ForeignKey = foreignKey };

        /// <summary>A computed navigation (array or object) of a row, for $expand and Set(key)/name.</summary>
        internal void Nav(string set, string name, Func<VenueData, JObject, JToken> resolve) =>
            navigations[set + "/" + name] = new Navigation { Resolve = resolve };

        [Area]
        void PatronNotesArea() => ChildSet("Patrons", "PatronNotes", "PatronNotes", "PatronId");

        void MapEntitySets()
        {
            const string set = @"(?<set>\w+)", key = @"\((?<key>[^)]*)\)", nav = @"/(?<nav>\w+)", key2 = @"\((?<key2>[^)]*)\)";

            Map("GET", set, Scope.Venue, c => Collection(c, c.Venue, Known(c), c.Venue.Rows(Known(c))));
            Map("POST", set, Scope.Venue, c => Created(Read(c.Venue, Known(c), Insert(c.Venue, Known(c), c.Json, c))));
            Map("GET", set + key, Scope.Venue, c => Shape(c, c.Venue, Known(c), Read(c.Venue, Known(c), Stored(c, Known(c), c["key"]))));
            Map("PUT", set + key, Scope.Venue, c => Read(c.Venue, Known(c), Update(c.Venue, Known(c), Stored(c, Known(c), c["key"]), c.Json, c)));
            Map("DELETE", set + key, Scope.Venue, c =>
            {
                Remove(c.Venue, Known(c), Stored(c, Known(c), c["key"]), c);
                return NoContent();
            });

            Map("GET", set + key + nav, Scope.Venue, c =>
            {
                var parent = Stored(c, Known(c), c["key"]);
                var n = NavOf(c);
                if (n.ChildSet != null)
                {
                    return Collection(c, c.Venue, n.ChildSet, c.Venue.Rows(n.ChildSet).Where(r => SameKey(r[n.ForeignKey], Id(parent))));
                }
                var value = n.Resolve(c.Venue, Read(c.Venue, Known(c), parent));
                return value is JArray list ? Collection(c, c.Venue, c["nav"], list.OfType<JObject>()) : value;
            });
            Map("POST", set + key + nav, Scope.Venue, c =>
            {
                var parent = Stored(c, Known(c), c["key"]);
                var n = ChildNavOf(c);
                var body = c.Json;
                body[n.ForeignKey] = Id(parent);
                var child = Insert(c.Venue, n.ChildSet, body, c);
                Update(c.Venue, Known(c), parent, new JObject(), c);
                return Created(Read(c.Venue, n.ChildSet, child));
            });
            Map("PUT", set + key + nav + key2, Scope.Venue, c =>
            {
                var n = ChildNavOf(c);
                var child = Update(c.Venue, n.ChildSet, StoredChild(c, n), c.Json, c);
                Update(c.Venue, Known(c), Stored(c, Known(c), c["key"]), new JObject(), c);
                return Read(c.Venue, n.ChildSet, child);
            });
            Map("DELETE", set + key + nav + key2, Scope.Venue, c =>
            {
                var n = ChildNavOf(c);
                Remove(c.Venue, n.ChildSet, StoredChild(c, n), c);
                Update(c.Venue, Known(c), Stored(c, Known(c), c["key"]), new JObject(), c);
                return NoContent();
            });
        }

        string Known(Call c)
        {
            string set = c["set"];
            if (!EntitySets.Contains(set))
            {
                throw Error(404, "Resource '" + set + "' not found.");
            }
            return set;
        }

        JObject Stored(Call c, string set, string key)
        {
            if (key.Length == 0)
            {
                throw Error(400, "The key of " + set + " is missing.");
            }
            return Find(c.Venue, set, key) ?? throw Error(404, set + "(" + key + ") not found.");
        }

        Navigation NavOf(Call c) =>
            navigations.TryGetValue(c["set"] + "/" + c["nav"], out var n) ? n : throw Error(404, "Navigation '" + c["nav"] + "' of " + c["set"] + " not found.");

        Navigation ChildNavOf(Call c)
        {
            var n = NavOf(c);
            return n.ChildSet != null ? n : throw Error(405, c["nav"] + " of " + c["set"] + " cannot be written.");
        }

        JObject StoredChild(Call c, Navigation n)
        {
            var parent = Stored(c, Known(c), c["key"]);
            var child = Find(c.Venue, n.ChildSet, c["key2"]);
            return child != null && SameKey(child[n.ForeignKey], Id(parent)) ? child : throw Error(404, c["nav"] + "(" + c["key2"] + ") not found.");
        }

        #region Query options

        /// <summary>Applies $filter, $count, $orderby, $skip, $top, $select and $expand to the rows of a set.</summary>
        internal JObject Collection(Call c, VenueData venue, string set, IEnumerable<JObject> rows)
        {
            IEnumerable<JObject> list = rows.Select(r => Read(venue, set, r)).ToList();
            string filter = c.Q("$filter");
            if (!string.IsNullOrWhiteSpace(filter))
            {
                var predicate = new FilterParser(filter).Parse();
                list = list.Where(predicate).ToList();
            }
            var result = new JObject();
            if (string.Equals(c.Q("$count"), "true", StringComparison.OrdinalIgnoreCase))
            {
                result["@odata.count"] = list.Count();
            }
            string orderBy = c.Q("$orderby");
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                IOrderedEnumerable<JObject> ordered = null;
                foreach (var item in orderBy.Split(','))
                {
                    var parts = item.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string path = parts[0];
                    bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                    Func<JObject, object> keyOf = r => Value(r, path);
                    ordered = ordered == null
                        ? (desc ? list.OrderByDescending(keyOf, ValueComparer.Instance) : list.OrderBy(keyOf, ValueComparer.Instance))
                        : (desc ? ordered.ThenByDescending(keyOf, ValueComparer.Instance) : ordered.ThenBy(keyOf, ValueComparer.Instance));
                }
                list = ordered;
            }
            list = list.Skip(int.TryParse(c.Q("$skip"), out int skip) ? skip : 0);
            list = int.TryParse(c.Q("$top"), out int top) ? list.Take(top) : list;
            result["value"] = new JArray(list.Select(r => Shape(c, venue, set, r)));
            return result;
        }

        /// <summary>$select keeps the named fields, and the $expand-ed ones survive it.</summary>
        internal JObject Shape(Call c, VenueData venue, string set, JObject row)
        {
            var expand = Names(c.Q("$expand"));
            var select = Names(c.Q("$select"));
            var result = select.Count == 0 ? row : new JObject(row.Properties().Where(p => select.Contains(p.Name) || expand.Contains(p.Name)).Select(p => new JProperty(p)));
            foreach (var name in expand)
            {
                if (venue != null && navigations.TryGetValue(set + "/" + name, out var n))
                {
                    result[name] = n.ChildSet != null
                        ? new JArray(venue.Rows(n.ChildSet).Where(r => SameKey(r[n.ForeignKey], Id(row))).Select(r => Read(venue, n.ChildSet, r)))
                        : n.Resolve(venue, row);
                }
            }
            return result;
        }

        /// <summary>A comma list of names, each without its "(...)" options or "/..." path tail.</summary>
        static HashSet<string> Names(string option) => new HashSet<string>(
            (option ?? "").Split(',').Select(n => Regex.Match(n, @"^\s*(\w+)").Groups[1].Value).Where(n => n.Length > 0), StringComparer.OrdinalIgnoreCase);

        static readonly Regex DateLiteral = new Regex(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}(:\d{2}(\.\d+)?)?(Z|[+-]\d{2}:\d{2})?$");
        static readonly Regex GuidLiteral = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");

        /// <summary>The value at an a/b path as a comparable CLR value: null, decimal, bool, DateTimeOffset or string.</summary>
        static object Value(JObject row, string path)
        {
            JToken token = row;
            foreach (var segment in path.Split('/'))
            {
                token = (token as JObject)?[segment];
            }
            switch (token?.Type ?? JTokenType.Null)
            {
                case JTokenType.Null: return null;
                case JTokenType.Integer:
                case JTokenType.Float: return token.Value<decimal>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Date: return ((JValue)token).Value is DateTimeOffset dto ? dto : new DateTimeOffset((DateTime)((JValue)token).Value);
                case JTokenType.String: return Literal((string)token);
                default: return token.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>Strings that are ISO dates compare as instants; everything else keeps its text.</summary>
        static object Literal(string text) =>
            DateLiteral.IsMatch(text) && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : (object)text;

        sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            /// <summary>Nulls sort first; numbers, flags and dates by value; text without case (like the SQL collation behind the real service).</summary>
            public int Compare(object a, object b)
            {
                if (a == null || b == null)
                {
                    return a == null ? (b == null ? 0 : -1) : 1;
                }
                a = a is string sa && !(b is string) ? Convert(sa, b) : a;
                b = b is string sb && !(a is string) ? Convert(sb, a) : b;
                if (a.GetType() == b.GetType() && a is IComparable ca)
                {
                    return a is string ? string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase) : ca.CompareTo(b);
                }
                return string.Compare(System.Convert.ToString(a, CultureInfo.InvariantCulture), System.Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }

            static object Convert(string text, object like)
            {
                if (like is decimal && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
                if (like is bool && bool.TryParse(text, out var f)) return f;
                if (like is DateTimeOffset && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t)) return t;
                return text;
            }
        }

        /// <summary>$filter: an and-chain of comparisons (eq ne gt ge lt le) and contains(path, 'text').</summary>
        sealed class FilterParser
        {
            readonly List<string> tokens = new List<string>();
            int pos;

            public FilterParser(string text)
            {
                foreach (Match m in Regex.Matches(text, @"\s*(?:(?<t>'(?:[^']|'')*')|(?<t>[(),])|(?<t>[^\s(),']+))"))
                {
                    tokens.Add(m.Groups["t"].Value);
                }
            }

            public Func<JObject, bool> Parse()
            {
                var clauses = new List<Func<JObject, bool>> { Clause() };
                while (pos < tokens.Count)
                {
                    string word = Next();
                    if (!word.Equals("and", StringComparison.OrdinalIgnoreCase)) throw Error(400, "'and' expected in $filter, not '" + word + "'.");
                    clauses.Add(Clause());
                }
                return x => clauses.All(clause => clause(x));
            }

            string Next() => pos < tokens.Count ? tokens[pos++] : throw Error(400, "The $filter ends too early.");

            void Expect(string token)
            {
                if (Next() != token) throw Error(400, "'" + token + "' expected in $filter.");
            }

            Func<JObject, bool> Clause()
            {
                if (pos + 1 < tokens.Count && tokens[pos + 1] == "(")
                {
                    string function = Next();
                    if (!function.Equals("contains", StringComparison.OrdinalIgnoreCase)) throw Error(400, "Unknown function '" + function + "' in $filter.");
                    pos++;
                    var a = Operand();
                    Expect(",");
                    var b = Operand();
                    Expect(")");
                    return x =>
                    {
                        object s = a(x), t = b(x);
                        return s != null && t != null && Text(s).IndexOf(Text(t), StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }
                var left = Operand();
                string op = Next().ToLowerInvariant();
                var right = Operand();
                switch (op)
                {
                    case "eq": return x => Equal(left(x), right(x));
                    case "ne": return x => !Equal(left(x), right(x));
                    case "gt": return x => Order(left(x), right(x), c => c > 0);
                    case "ge": return x => Order(left(x), right(x), c => c >= 0);
                    case "lt": return x => Order(left(x), right(x), c => c < 0);
                    case "le": return x => Order(left(x), right(x), c => c <= 0);
                    default: throw Error(400, "Unknown operator '" + op + "' in $filter.");
                }
            }

            static string Text(object v) => v is DateTimeOffset d ? d.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

            static bool Equal(object a, object b) => a == null || b == null ? a == null && b == null : ValueComparer.Instance.Compare(a, b) == 0;

            static bool Order(object a, object b, Func<int, bool> test) => a != null && b != null && test(ValueComparer.Instance.Compare(a, b));

            Func<JObject, object> Operand()
            {
                string token = Next();
                if (token.StartsWith("'"))
                {
                    if (token.Length < 2 || !token.EndsWith("'")) throw Error(400, "Unclosed string in $filter.");
                    string text = token.Substring(1, token.Length - 2).Replace("''", "'");
                    return x => text;
                }
                switch (token.ToLowerInvariant())
                {
                    case "null": return x => null;
                    case "true": return x => true;
                    case "false": return x => false;
                }
                if (GuidLiteral.IsMatch(token))
                {
                    string guid = token.ToLowerInvariant();
                    return x => guid;
                }
                if (DateLiteral.IsMatch(token))
                {
                    object date = Literal(token);
                    return x => date;
                }
                if (decimal.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    return x => number;
                }
                if (Regex.IsMatch(token, @"^[A-Za-z_][\w]*(/[A-Za-z_][\w]*)*$"))
                {
                    return x => Value(x, token);
                }
                throw Error(400, "Cannot read '" + token + "' in $filter.");
            }
        }

        #endregion
    }
}
