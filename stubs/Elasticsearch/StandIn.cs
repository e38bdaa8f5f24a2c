// Stand-in for Elasticsearch, which can't be had here: a small server holding its indices in
// memory that answers the part of Elasticsearch's HTTP API that NEST 7.17 sends for this module
// (product check, index, bulk index, get, delete, search). Start: dotnet run --project
// stubs/Elasticsearch [url], the URL defaulting to ELASTICSEARCH_URL, then http://127.0.0.1:9200.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ElasticsearchStandIn;

public sealed class StandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, Dictionary<string, JsonNode>> _indices = new();

    public StandIn(string url)
    {
        _listener.Prefixes.Add(url.TrimEnd('/') + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        var url = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("ELASTICSEARCH_URL") ?? "http://127.0.0.1:9200";
        using var standIn = new StandIn(url);
        Console.WriteLine($"Elasticsearch stand-in listening on {url}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            (int Status, JsonNode Body) answer;
            try
            {
                lock (_indices) answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(), body);
            }
            catch (Exception e)
            {
                answer = (500, Error(e.Message));
            }
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = "application/json";
            context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer.Body.ToJsonString()));
            context.Response.Close();
        }
    }

    private (int, JsonNode) Answer(string method, string[] path, string body)
    {
        if (path is [""])
        {
            // The product check gets a fixed cluster body, whereas a real cluster reports its own
            // name and version.
            return (200, JsonNode.Parse("""{"name":"stand-in","cluster_name":"stand-in","version":{"number":"7.17.5","build_flavor":"default"},"tagline":"You Know, for Search"}"""));
        }
        if (path[^1] == "_bulk")
        {
            return (200, Bulk(path.Length > 1 ? path[0] : null, body.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
        }
        var index = path[0];
        _indices.TryGetValue(index, out var docs);
        if (path is [_, "_search"])
        {
            return docs == null ? (404, Error("index_not_found_exception")) : (200, Search(index, docs, JsonNode.Parse(body.Length > 0 ? body : "{}")));
        }
        if (path is [_, "_doc", var id])
        {
            switch (method)
            {
                case "PUT" or "POST":
                    var result = Store(index, id, JsonNode.Parse(body));
                    return (result == "created" ? 201 : 200, Written(index, id, result));
                case "GET":
                    var found = docs != null && docs.ContainsKey(id);
                    // A GET on an index that does not exist answers found false here, while
                    // Elasticsearch answers with an index_not_found_exception error.
                    return (found ? 200 : 404, new JsonObject { ["_index"] = index, ["_id"] = id, ["found"] = found, ["_source"] = found ? docs[id].DeepClone() : null });
                case "DELETE":
                    var deleted = docs != null && docs.Remove(id);
                    return (deleted ? 200 : 404, Written(index, id, deleted ? "deleted" : "not_found"));
            }
        }
        return (400, Error("illegal_argument_exception"));
    }

    private JsonNode Bulk(string index, string[] lines)
    {
        var items = new JsonArray();
        for (var i = 0; i + 1 < lines.Length; i += 2)
        {
            // Only "index" actions are read, and every item is reported with status 201 and errors
            // false, even when it overwrote a document; Elasticsearch also accepts create, update
            // and delete actions and answers 200 for an overwrite.
            var action = JsonNode.Parse(lines[i])["index"];
            var (target, id) = ((string)action["_index"] ?? index, (string)action["_id"]);
            var item = Written(target, id, Store(target, id, JsonNode.Parse(lines[i + 1])));
            item["status"] = 201;
            items.Add(new JsonObject { ["index"] = item });
        }
        return new JsonObject { ["took"] = 0, ["errors"] = false, ["items"] = items };
    }

    private string Store(string index, string id, JsonNode source)
    {
        if (!_indices.TryGetValue(index, out var docs))
        {
            _indices[index] = docs = new Dictionary<string, JsonNode>();
        }
        var result = docs.ContainsKey(id) ? "updated" : "created";
        // The document can be found by search at once, while Elasticsearch shows new documents to
        // search only after the index refreshes.
        docs[id] = source;
        return result;
    }

    /// <summary>
    /// Write answers carry only the index, the id and the result, without the _version, _seq_no and
    /// _shards fields that Elasticsearch adds.
    /// </summary>
    private static JsonObject Written(string index, string id, string result) =>
        new() { ["_index"] = index, ["_id"] = id, ["result"] = result };

    private static JsonObject Error(string type) =>
        new() { ["error"] = new JsonObject { ["type"] = type, ["reason"] = type } };

    private static JsonNode Search(string index, Dictionary<string, JsonNode> docs, JsonNode request)
    {
        IEnumerable<KeyValuePair<string, JsonNode>> hits = docs.Where(d => request["query"] is not { } query || Matches(d.Value, query)).ToList();
        foreach (var sort in ((request["sort"] as JsonArray) ?? []).Reverse())
        {
            var (field, spec) = sort.AsObject().First();
            var descending = spec["order"]?.ToString() == "desc";
            // Stable sorts applied from the last key to the first; a document without the field goes last.
            hits = hits.OrderBy(h => Values(h.Value, field).FirstOrDefault(), Comparer<JsonNode>.Create((a, b) =>
                a == null || b == null ? (a == null ? 1 : 0) - (b == null ? 1 : 0) : (descending ? -1 : 1) * Compare(a, b))).ToList();
        }
        var total = hits.Count();
        // Every hit scores 1.0, so results without a sort follow insertion order, unlike
        // Elasticsearch, which orders them by relevance.
        var page = hits.Skip((int?)request["from"] ?? 0).Take((int?)request["size"] ?? 10)
            .Select(h => (JsonNode)new JsonObject { ["_index"] = index, ["_id"] = h.Key, ["_score"] = 1.0, ["_source"] = h.Value.DeepClone() });
        return new JsonObject
        {
            ["took"] = 0,
            ["timed_out"] = false,
            ["hits"] = new JsonObject { ["total"] = new JsonObject { ["value"] = total, ["relation"] = "eq" }, ["hits"] = new JsonArray(page.ToArray()) }
        };
    }

    private static bool Matches(JsonNode doc, JsonNode query)
    {
        var (kind, body) = query.AsObject().First();
        if (kind == "match_all") return true;
        if (kind == "bool")
        {
            var should = Clauses(body["should"]);
            var minimum = body["minimum_should_match"] is { } m ? int.Parse(m.ToString()) : body["must"] == null && body["filter"] == null && should.Count > 0 ? 1 : 0;
            return Clauses(body["must"]).Concat(Clauses(body["filter"])).All(c => Matches(doc, c))
                && !Clauses(body["must_not"]).Any(c => Matches(doc, c))
                && should.Count(c => Matches(doc, c)) >= minimum;
        }
        if (kind == "multi_match")
        {
            var words = Words(body["query"]).Distinct().ToList();
            var percent = body["minimum_should_match"] is { } p ? double.Parse(p.ToString().TrimEnd('%'), CultureInfo.InvariantCulture) : 0;
            var required = Math.Max(1, (int)(words.Count * percent / 100));
            // As best_fields: one field must hold enough of the words.
            return body["fields"].AsArray().Any(f => words.Count(Values(doc, f.ToString()).SelectMany(Words).ToHashSet().Contains) >= required);
        }
        var (field, spec) = body.AsObject().First();
        var values = Values(doc, field).ToList();
        var keyword = field.EndsWith(".keyword");
        return kind switch
        {
            "term" => values.Any(v => Term(v, spec is JsonObject ? spec["value"] : spec, keyword)),
            "terms" => values.Any(v => spec.AsArray().Any(t => Term(v, t, keyword))),
            "match" => values.SelectMany(Words).Intersect(Words(spec is JsonObject ? spec["query"] : spec)).Any(),
            "range" => values.Any(v => spec.AsObject().All(b => Compare(v, b.Value) is var c && b.Key switch
            {
                "gte" => c >= 0, "gt" => c > 0, "lte" => c <= 0, "lt" => c < 0, _ => true
            })),
            _ => throw new NotSupportedException(kind)
        };
    }

    // A .keyword field is matched on its exact value; a text field on its analysed words.
    private static bool Term(JsonNode value, JsonNode term, bool keyword) =>
        keyword || value.GetValueKind() != System.Text.Json.JsonValueKind.String ? Text(value) == Text(term) : Words(value).Contains(Text(term));

    private static List<JsonNode> Clauses(JsonNode node) => node is JsonArray a ? a.ToList() : node == null ? [] : [node];

    private static IEnumerable<JsonNode> Values(JsonNode doc, string field)
    {
        IEnumerable<JsonNode> nodes = [doc];
        foreach (var name in Regex.Replace(field, @"\.keyword$", "").Split('.'))
        {
            nodes = nodes.Select(n => (n as JsonObject)?[name]).SelectMany(n => n is JsonArray a ? a.AsEnumerable() : [n]).Where(n => n != null);
        }
        return nodes;
    }

    private static string Text(JsonNode node) =>
        node is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.String ? v.GetValue<string>() : node?.ToJsonString() ?? "";

    private static IEnumerable<string> Words(JsonNode node) =>
        Regex.Split(Text(node).ToLowerInvariant(), @"\W+").Where(w => w.Length > 0);

    // Numbers compare as numbers, dates as dates, the rest as text.
    private static int Compare(JsonNode a, JsonNode b)
    {
        string x = Text(a), y = Text(b);
        const DateTimeStyles utc = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
        if (double.TryParse(x, CultureInfo.InvariantCulture, out var m) && double.TryParse(y, CultureInfo.InvariantCulture, out var n)) return m.CompareTo(n);
        if (DateTime.TryParse(x, CultureInfo.InvariantCulture, utc, out var d) && DateTime.TryParse(y, CultureInfo.InvariantCulture, utc, out var e)) return d.CompareTo(e);
        return string.CompareOrdinal(x, y);
    }
}
