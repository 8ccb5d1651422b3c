// Stand-in for the shop's back-end REST API, which is not part of this code:
// the collections that the admin site uses, held in memory and loaded at start from a JSON file.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var file = builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var data = JsonNode.Parse(File.ReadAllText(file), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!
                .AsObject()
                .ToDictionary(p => p.Key, p => p.Value!.AsArray().Select(i => i!.AsObject()).ToList(), StringComparer.OrdinalIgnoreCase);

            var app = builder.Build();

            int IndexOf(List<JsonObject> items, string? id) =>
                items.FindIndex(i => string.Equals(i["id"]?.ToString(), id, StringComparison.OrdinalIgnoreCase));

            app.MapGet("/api/{name}", (string name) =>
            {
                lock (data)
                    return data.TryGetValue(name, out var items) ? Results.Ok(items.ToList()) : Results.NotFound();
            });

            app.MapGet("/api/{name}/{id}", (string name, string id) =>
            {
                lock (data)
                {
                    if (!data.TryGetValue(name, out var items)) return Results.NotFound();
                    var index = IndexOf(items, id);
                    return index < 0 ? Results.NotFound() : Results.Ok(items[index]);
                }
            });

            app.MapPut("/api/{name}", (string name, JsonObject item) =>
            {
                lock (data)
                {
                    if (!data.TryGetValue(name, out var items)) return Results.NotFound();
                    var index = IndexOf(items, item["id"]?.ToString());
                    if (index < 0) return Results.NotFound();
                    items[index] = item;
                    return Results.Ok(item);
                }
            });

            app.MapPost("/api/{name}", (string name, JsonObject item) =>
            {
                lock (data)
                {
                    if (!data.TryGetValue(name, out var items)) return Results.NotFound();
                    items.Add(item);
                    return Results.Created($"/api/{name}/{item["id"]}", item);
                }
            });

            app.Run("http://localhost:5080");
        }
    }
}
