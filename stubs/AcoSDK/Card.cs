// Stand-in for the accounting program's SDK (its COM objects cannot exist here). Not the real SDK:
// every card class is a view of one in-memory table of the company loaded by AcombaX.OpenCompany.
// A record is a set of named values; an indexed field is stored as "Name[i]" or "Name[i,k]".
// A Key_ or PKey_ field is the record field of the same name without its prefix.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace AcoSDK
{
    /// <summary>
    /// The open company: one table of records by card position (CP) for each kind of card.
    /// </summary>
    internal static class Store
    {
        internal static readonly object Lock = new object();
        internal static Dictionary<string, SortedDictionary<int, Dictionary<string, object>>> Tables;
        internal static string DataPath;

        internal static string CompanyFile(string dataPath)
        {
            return Path.Combine(dataPath ?? "", "company.json");
        }

        internal static void Load(string dataPath)
        {
            var tables = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<int, Dictionary<string, object>>>>(File.ReadAllText(CompanyFile(dataPath)));
            Tables = tables.ToDictionary(t => t.Key, t => new SortedDictionary<int, Dictionary<string, object>>(t.Value));
            DataPath = dataPath;
        }

        internal static SortedDictionary<int, Dictionary<string, object>> Table(string name)
        {
            if (Tables == null)
                throw new InvalidOperationException("No company is open");
            if (!Tables.TryGetValue(name, out var table))
                Tables[name] = table = new SortedDictionary<int, Dictionary<string, object>>();
            return table;
        }
    }

    /// <summary>
    /// An indexed field of a card, such as ILType[i] or InShipPhoneNumber[Ph_Fax].
    /// </summary>
    public class Indexed<I, T>
    {
        private readonly Card card;
        private readonly string name;

        internal Indexed(Card card, string name)
        {
            this.card = card;
            this.name = name;
        }

        public T this[I i]
        {
            get { return card.Get<T>(name + "[" + Convert.ToInt32(i) + "]"); }
            set { card.Set(value, name + "[" + Convert.ToInt32(i) + "]"); }
        }
    }

    /// <summary>
    /// A field indexed twice, such as ILTaxLineRate[line, tax].
    /// </summary>
    public class Indexed2<T>
    {
        private readonly Card card;
        private readonly string name;

        internal Indexed2(Card card, string name)
        {
            this.card = card;
            this.name = name;
        }

        public T this[int i, int k]
        {
            get { return card.Get<T>(name + "[" + i + "," + k + "]"); }
            set { card.Set(value, name + "[" + i + "," + k + "]"); }
        }
    }

    public abstract class Card
    {
        private readonly string table;
        private readonly string prefix;
        private readonly string numberField;
        private readonly string[] keyFields;
        private Dictionary<string, object> record = new Dictionary<string, object>();

        /// <param name="table">The table this card is a view of.</param>
        /// <param name="prefix">Field prefix; the record's unique stamp and time are prefix + "Unique" and + "TimeModified".</param>
        /// <param name="numberField">The field that AddCard and ReserveCardNumber number.</param>
        /// <param name="keyFields">The fields of key 1, in order.</param>
        protected Card(string table, string prefix, string numberField, params string[] keyFields)
        {
            this.table = table;
            this.prefix = prefix;
            this.numberField = numberField;
            this.keyFields = keyFields;
        }

        public int CardPos { get; private set; }

        internal T Get<T>(string name)
        {
            object value;
            if (!record.TryGetValue(FieldName(name), out value) || value == null)
                return default(T);
            if (value is T)
                return (T)value;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        internal void Set(object value, string name)
        {
            if (value is Enum || value is int)
                value = Convert.ToInt64(value);
            if (value == null)
                record.Remove(FieldName(name));
            else
                record[FieldName(name)] = value;
        }

        protected T G<T>([CallerMemberName] string name = null)
        {
            return Get<T>(name);
        }

        protected void S(object value, [CallerMemberName] string name = null)
        {
            Set(value, name);
        }

        protected Indexed<int, T> X<T>([CallerMemberName] string name = null)
        {
            return new Indexed<int, T>(this, name);
        }

        protected Indexed<I, T> X<I, T>([CallerMemberName] string name = null)
        {
            return new Indexed<I, T>(this, name);
        }

        protected Indexed2<T> X2<T>([CallerMemberName] string name = null)
        {
            return new Indexed2<T>(this, name);
        }

        private static string FieldName(string name)
        {
            if (name.StartsWith("PKey_")) return name.Substring(5);
            if (name.StartsWith("Key_")) return name.Substring(4);
            return name;
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a is string || b is string) return string.CompareOrdinal(a.ToString(), b.ToString());
            if (a is DateTime || b is DateTime) return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }

        private static object Value(Dictionary<string, object> record, string field)
        {
            return record.TryGetValue(field, out var value) ? value : null;
        }

        private int CompareKeys(Dictionary<string, object> a, Dictionary<string, object> b)
        {
            foreach (var field in keyFields)
            {
                int c = Compare(Value(a, field), Value(b, field));
                if (c != 0) return c;
            }
            return 0;
        }

        /// <summary>
        /// The table's card positions in key order.
        /// </summary>
        private List<int> KeyOrder()
        {
            return Store.Table(table).OrderBy(r => r.Value, Comparer<Dictionary<string, object>>.Create(CompareKeys)).ThenBy(r => r.Key).Select(r => r.Key).ToList();
        }

        private int Load(int cp)
        {
            if (!Store.Table(table).TryGetValue(cp, out var found))
                return 10;
            record = new Dictionary<string, object>(found);
            CardPos = cp;
            return 0;
        }

        private int Move(Func<List<int>, int> pick)
        {
            lock (Store.Lock)
            {
                var order = KeyOrder();
                int i = pick(order);
                return i >= 0 && i < order.Count ? Load(order[i]) : 10;
            }
        }

        public int GetCard(int cp)
        {
            lock (Store.Lock) return Load(cp);
        }

        /// <summary>
        /// In this stub, ReserveCard only reloads the card and FreeCard does nothing, so no card is
        /// locked against other users as the SDK's reservation does.
        /// </summary>
        public int ReserveCard(int cp)
        {
            return GetCard(cp);
        }

        public int FreeCard()
        {
            return 0;
        }

        public int FreeCardNumber()
        {
            return 0;
        }

        /// <summary>
        /// The key argument is ignored in this stub: every lookup and move uses the order of key
        /// 1's fields, while the SDK orders by the key whose number is passed.
        /// </summary>
        public int FindKey(int key, bool exact)
        {
            return Move(order => order.FindIndex(cp => CompareKeys(Store.Table(table)[cp], record) == 0));
        }

        public int SearchKey(int key, bool exact)
        {
            return Move(order => order.FindIndex(cp => CompareKeys(Store.Table(table)[cp], record) >= 0));
        }

        public int GetFromPrimaryKey()
        {
            return FindKey(1, true);
        }

        public int FirstKey(int key, bool exact)
        {
            return Move(order => 0);
        }

        public int LastKey(int key, bool exact)
        {
            return Move(order => order.Count - 1);
        }

        public int NextKey(int key, bool exact)
        {
            return Move(order => order.Contains(CardPos) ? order.IndexOf(CardPos) + 1 : -1);
        }

        public int PrevKey(int key, bool exact)
        {
            return Move(order => order.IndexOf(CardPos) - 1);
        }

        public void BlankCard()
        {
            record = new Dictionary<string, object>();
            CardPos = 0;
        }

        public void BlankKey()
        {
            foreach (var field in keyFields)
                record.Remove(field);
        }

        /// <summary>
        /// Sets the number field to the next free number among the records that share the other
        /// key fields.
        /// </summary>
        public int ReserveCardNumber()
        {
            lock (Store.Lock)
            {
                long max = 0;
                foreach (var other in Store.Table(table).Values)
                {
                    if (keyFields.Where(f => f != numberField).All(f => Compare(Value(other, f), Value(record, f)) == 0)
                        && long.TryParse(Convert.ToString(Value(other, numberField), CultureInfo.InvariantCulture), out var n))
                        max = Math.Max(max, n);
                }
                record[numberField] = (max + 1).ToString(CultureInfo.InvariantCulture);
                return 0;
            }
        }

        /// <summary>
        /// Adds the card at a new CP; a blank number gets the next free one.
        /// </summary>
        public int AddCard()
        {
            lock (Store.Lock)
            {
                if (numberField != null && string.IsNullOrWhiteSpace(Convert.ToString(Value(record, numberField))))
                    ReserveCardNumber();
                var rows = Store.Table(table);
                int cp = rows.Count == 0 ? 1 : rows.Keys.Max() + 1;
                record[prefix + "Unique"] = rows.Values.Select(r => Convert.ToInt64(Value(r, prefix + "Unique"))).DefaultIfEmpty(0).Max() + 1;
                CardPos = cp;
                return Write(cp);
            }
        }

        public int ModifyCard(bool free)
        {
            lock (Store.Lock)
                return Store.Table(table).ContainsKey(CardPos) ? Write(CardPos) : 10;
        }

        /// <summary>
        /// Stores this card at the given CP.
        /// </summary>
        protected int Write(int cp)
        {
            lock (Store.Lock)
            {
                OnWrite();
                record[prefix + "TimeModified"] = DateTime.Now;
                Store.Table(table)[cp] = new Dictionary<string, object>(record);
                return 0;
            }
        }

        protected virtual void OnWrite()
        {
        }

        public override string ToString()
        {
            return table + " CP " + CardPos + " " + JsonConvert.SerializeObject(record);
        }
    }
}
