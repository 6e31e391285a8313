// Stand-in for the MongoDB server's query engine: matching a query document ({path: value},
// $ne, $gt, $gte, $lt, $lte, $regex, $or, $nor), the updates $set, $push and $unset with the
// positional "$", whole-document replacement, and inclusion projections.
namespace MongoDB.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MongoDB.Bson;

    internal static class Matcher
    {
        public static bool Matches(BsonDocument doc, BsonDocument query)
        {
            foreach (var clause in query)
            {
                if (clause.Name == "$or")
                {
                    if (!clause.Value.AsBsonArray.Any(q => Matches(doc, q.AsBsonDocument))) return false;
                }
                else if (clause.Name == "$nor")
                {
                    if (clause.Value.AsBsonArray.Any(q => Matches(doc, q.AsBsonDocument))) return false;
                }
                else if (clause.Name.StartsWith("$"))
                    throw new MongoSafeModeException("unknown top level operator: " + clause.Name);
                else if (!MatchesField(Values(doc, clause.Name.Split('.'), 0).ToList(), clause.Value))
                    return false;
            }
            return true;
        }

        /// <summary>The values at a dotted path; arrays on the way are searched element by element,
        /// and an array at the end yields itself and its elements.</summary>
        private static IEnumerable<BsonValue> Values(BsonValue value, string[] path, int i)
        {
            if (i == path.Length)
            {
                yield return value;
                if (value is BsonArray end) foreach (var element in end) yield return element;
            }
            else if (value is BsonDocument doc)
            {
                if (doc.TryGetValue(path[i], out var child))
                    foreach (var v in Values(child, path, i + 1)) yield return v;
            }
            else if (value is BsonArray array)
            {
                if (int.TryParse(path[i], out var index) && index >= 0 && index < array.Count)
                    foreach (var v in Values(array[index], path, i + 1)) yield return v;
                foreach (var element in array.OfType<BsonDocument>())
                    foreach (var v in Values(element, path, i)) yield return v;
            }
        }

        private static bool MatchesField(List<BsonValue> values, BsonValue condition)
        {
            var operators = condition as BsonDocument;
            if (operators == null || operators.ElementCount == 0 || !operators.GetElement(0).Name.StartsWith("$"))
                return values.Any(v => Compare(v, condition) == 0);
            foreach (var op in operators)
            {
                bool ok;
                switch (op.Name)
                {
                    case "$ne": ok = !values.Any(v => Compare(v, op.Value) == 0); break;
                    case "$gt": ok = values.Any(v => Compare(v, op.Value) > 0); break;
                    case "$gte": ok = values.Any(v => Compare(v, op.Value) >= 0); break;
                    case "$lt": ok = values.Any(v => Compare(v, op.Value) < 0); break;
                    case "$lte": ok = values.Any(v => Compare(v, op.Value) <= 0); break;
                    case "$regex": ok = values.Any(v => v.IsString && Regex.IsMatch(v.AsString, op.Value.AsString)); break;
                    // This stub throws on operators such as $in, $nin, $exists, $elemMatch and
                    // $options, unlike the server. So a $regex with $options beside it fails.
                    default: throw new MongoSafeModeException("unknown operator: " + op.Name);
                }
                if (!ok) return false;
            }
            return true;
        }

        /// <summary>Compares within one type bracket (numbers of any kind, or one BSON type);
        /// null when the two cannot be compared.</summary>
        private static int? Compare(BsonValue a, BsonValue b)
        {
            if (a.IsNumeric && b.IsNumeric) return a.ToDouble().CompareTo(b.ToDouble());
            if (a.BsonType != b.BsonType) return null;
            return a.CompareTo(b);
        }

        public static BsonDocument Update(BsonDocument doc, BsonDocument query, BsonDocument update)
        {
            if (!update.Names.Any(n => n.StartsWith("$")))
            {
                var replacement = (BsonDocument)update.DeepClone();
                replacement.Remove("_id");
                replacement.InsertAt(0, new BsonElement("_id", doc["_id"]));
                return replacement;
            }
            var result = (BsonDocument)doc.DeepClone();
            foreach (var op in update)
                foreach (var field in op.Value.AsBsonDocument)
                {
                    var path = Positional(doc, query, field.Name.Split('.'));
                    var parent = Walk(result, path, op.Name != "$unset");
                    var last = path[path.Length - 1];
                    if (parent == null) continue;
                    switch (op.Name)
                    {
                        case "$set": Set(parent, last, field.Value.DeepClone()); break;
                        // A path that ends in an array element is left unchanged here. The
                        // server's $unset sets that element to null.
                        case "$unset": if (parent is BsonDocument d) d.Remove(last); break;
                        case "$push":
                            var existing = Get(parent, last);
                            if (existing == null) Set(parent, last, new BsonArray { field.Value.DeepClone() });
                            else existing.AsBsonArray.Add(field.Value.DeepClone());
                            break;
                        // This stub throws on other update operators, such as $inc, $addToSet and
                        // $pull. The server applies them.
                        default: throw new MongoSafeModeException("unknown update operator: " + op.Name);
                    }
                }
            return result;
        }

        /// <summary>Replaces "$" by the index of the first element of the array before it that
        /// the query matches with that array cut down to this element.</summary>
        private static string[] Positional(BsonDocument doc, BsonDocument query, string[] path)
        {
            int at = Array.IndexOf(path, "$");
            if (at < 0) return path;
            var array = Values(doc, path.Take(at).ToArray(), 0).FirstOrDefault() as BsonArray;
            for (int i = 0; array != null && i < array.Count; i++)
            {
                var trial = (BsonDocument)doc.DeepClone();
                Set(Walk(trial, path.Take(at).ToArray(), false), path[at - 1], new BsonArray { array[i] });
                if (Matches(trial, query)) return path.Take(at).Concat(new[] { i.ToString() }).Concat(path.Skip(at + 1)).ToArray();
            }
            throw new MongoSafeModeException("The positional operator did not find the match needed from the query.");
        }

        /// <summary>The document or array holding the path's last segment, creating documents on
        /// the way when asked.</summary>
        private static BsonValue Walk(BsonValue value, string[] path, bool create)
        {
            for (int i = 0; i < path.Length - 1 && value != null; i++)
            {
                var next = Get(value, path[i]);
                if (next == null && create && value is BsonDocument) Set(value, path[i], next = new BsonDocument());
                value = next;
            }
            return value;
        }

        private static BsonValue Get(BsonValue container, string name)
        {
            if (container is BsonDocument doc) return doc.TryGetValue(name, out var v) ? v : null;
            var array = (BsonArray)container;
            return int.TryParse(name, out var i) && i < array.Count ? array[i] : null;
        }

        private static void Set(BsonValue container, string name, BsonValue value)
        {
            if (container is BsonDocument doc) doc.Set(name, value);
            else ((BsonArray)container)[int.Parse(name)] = value;
        }

        /// <summary>Keeps _id and the included paths; inside arrays each document element keeps
        /// the rest of the path.</summary>
        public static BsonDocument Project(BsonDocument doc, IEnumerable<string> included)
        {
            var result = new BsonDocument("_id", doc["_id"]);
            foreach (var path in included) Copy(doc, result, path.Split('.'), 0);
            return result;
        }

        private static void Copy(BsonDocument source, BsonDocument target, string[] path, int i)
        {
            if (!source.TryGetValue(path[i], out var value)) return;
            if (i == path.Length - 1) target.Set(path[i], value.DeepClone());
            else if (value is BsonDocument sub)
            {
                var copy = target.Contains(path[i]) ? target[path[i]].AsBsonDocument : new BsonDocument();
                Copy(sub, copy, path, i + 1);
                target.Set(path[i], copy);
            }
            else if (value is BsonArray array)
            {
                var copy = new BsonArray();
                foreach (var element in array.OfType<BsonDocument>())
                {
                    var part = new BsonDocument();
                    Copy(element, part, path, i + 1);
                    copy.Add(part);
                }
                target.Set(path[i], copy);
            }
        }
    }
}
