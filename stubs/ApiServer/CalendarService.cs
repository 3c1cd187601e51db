// Stand-in for the calendar web service: applies the filter JSON (include with scope, where with equality
// and "and", order, limit) to the data in data.json. Loading spreads each calendar's few sample days over
// every date of its year.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public static class CalendarService
    {
        public static WebApplication Create(string[] args, string dataDirectory)
        {
            var data = new CalendarData(JsonNode.Parse(File.ReadAllText(Path.Combine(dataDirectory, "data.json"))).AsObject());
            var app = WebApplication.CreateBuilder(args).Build();
            app.MapGet("/api/Calendars", (string filter) => Json(data.Find("Calendar", filter)));
            app.MapGet("/api/Calendars/findOne", (string filter) =>
                data.Find("Calendar", filter).FirstOrDefault() is JsonNode found ? Json(found) : Results.NotFound());
            app.MapGet("/api/CalendarDays", (string filter) => Json(data.Find("CalendarDay", filter)));
            app.MapGet("/calendarDayImages/{name}", (string name) =>
            {
                var path = Path.Combine(dataDirectory, "files", Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
            });
            return app;
        }

        static IResult Json(object value) =>
            Results.Content(value is JsonNode node ? node.ToJsonString() : new JsonArray(((IEnumerable<JsonNode>)value).ToArray()).ToJsonString(), "application/json");
    }

    public class CalendarData
    {
        readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();

        public CalendarData(JsonObject data)
        {
            foreach (var table in new[] { "Product", "MyFile", "Calendar", "CalendarImageSet" })
                tables[table] = data[table].AsArray().Select(n => n.AsObject()).ToList();
            tables["CalendarDay"] = tables["Calendar"].SelectMany(c => SpreadDays(c, data["SampleDays"][(string)c["days"]].AsArray())).ToList();
            tables["Calendar"].ForEach(c => c.Remove("days"));
        }

        static IEnumerable<JsonObject> SpreadDays(JsonObject calendar, JsonArray samples)
        {
            var id = (int)calendar["id"];
            var year = (int)calendar["year"];
            for (var date = new DateTime(year, 1, 1); date.Year == year; date = date.AddDays(1))
            {
                var day = samples[(date.DayOfYear - 1) % samples.Count].DeepClone().AsObject();
                day["id"] = id * 1000 + date.DayOfYear;
                day["calendar_id"] = id;
                day["date"] = date.ToString("yyyy-MM-dd");
                yield return day;
            }
        }

        public IEnumerable<JsonNode> Find(string table, string filterJson)
        {
            var filter = string.IsNullOrEmpty(filterJson) ? new JsonObject() : JsonNode.Parse(filterJson).AsObject();
            IEnumerable<JsonObject> rows = tables[table].Where(r => Matches(r, filter["where"]));
            if (filter["order"] != null)
            {
                var order = ((string)filter["order"]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Func<JsonObject, string> key = r => Key(r[order[0]]);
                rows = order.Length > 1 && order[1].ToUpperInvariant() == "DESC" ? rows.OrderByDescending(key) : rows.OrderBy(key);
            }
            if (filter["limit"] != null)
                rows = rows.Take((int)filter["limit"]);
            return rows.Select(r => Include(table, r.DeepClone().AsObject(), filter["include"])).ToList();
        }

        /// <summary>Numbers are padded, so that ordering their text orders them by value.</summary>
        static string Key(JsonNode value) =>
            value is JsonValue v && v.TryGetValue<double>(out var number) ? number.ToString("000000000000.####") : (string)value ?? "";

        static string Text(JsonNode value) =>
            value is JsonValue v && v.TryGetValue<bool>(out var flag) ? (flag ? "1" : "0") : value?.ToJsonString().Trim('"') ?? "null";

        static bool Matches(JsonObject row, JsonNode where)
        {
            if (where == null)
                return true;
            return where.AsObject().All(condition => condition.Key == "and"
                ? condition.Value.AsArray().All(part => Matches(row, part))
                : Text(row[condition.Key]) == Text(condition.Value));
        }

        /// <summary>Adds the relations that include names, each with its scope's where and nested include.</summary>
        JsonObject Include(string table, JsonObject row, JsonNode include)
        {
            var items = include == null ? new JsonNode[0] : include is JsonArray array ? array.ToArray() : new[] { include };
            foreach (var item in items)
            {
                var relation = item is JsonObject o ? (string)o["relation"] : (string)item;
                var scope = (item as JsonObject)?["scope"];
                var related = Related(table, row, relation, out var relatedTable, out var toMany)
                    .Where(r => Matches(r, scope?["where"]))
                    .Select(r => Include(relatedTable, r.DeepClone().AsObject(), scope?["include"]))
                    .ToArray();
                row[relation] = toMany ? new JsonArray(related) : related.FirstOrDefault();
            }
            return row;
        }

        IEnumerable<JsonObject> Related(string table, JsonObject row, string relation, out string relatedTable, out bool toMany)
        {
            var id = Text(row["id"]);
            toMany = true;
            switch (table + "." + relation)
            {
                case "Calendar.product":
                    relatedTable = "Product";
                    toMany = false;
                    return tables["Product"].Where(p => Text(p["id"]) == Text(row["product_id"]));
                case "Product.coverFile":
                    relatedTable = "MyFile";
                    toMany = false;
                    return tables["MyFile"].Where(f => Text(f["id"]) == Text(row["coverFile_id"]));
                case "Calendar.imageSet":
                    relatedTable = "MyFile";
                    var fileIds = tables["CalendarImageSet"].Where(s => Text(s["calendarId"]) == id).Select(s => Text(s["myFileId"])).ToList();
                    return tables["MyFile"].Where(f => fileIds.Contains(Text(f["id"])));
                case "Calendar.calendarDays":
                    relatedTable = "CalendarDay";
                    return tables["CalendarDay"].Where(d => Text(d["calendar_id"]) == id);
                default:
                    throw new BadHttpRequestException("unknown relation " + relation);
            }
        }
    }
}
