// Stand-in for the picking service, in memory: the tables the apps read and write under /tables/{table}, and the
// SignalR 2 hub OrderHub (server-sent events) with its method ConfirmOrder. Every request must carry the
// application key (setting ApplicationKey) in X-ZUMO-APPLICATION.
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var applicationKey = app.Configuration["ApplicationKey"] ?? "YOUR_APPLICATION_KEY";
var tables = new Dictionary<string, List<JsonObject>>();
var pascalCase = new JsonSerializerOptions();

List<JsonObject> Table(string name)
{
    lock (tables)
        return tables.TryGetValue(name, out var table) ? table : tables[name] = new List<JsonObject>();
}

int Compare(JsonNode a, JsonNode b)
    => a is JsonValue x && b is JsonValue y && x.GetValueKind() == JsonValueKind.Number && y.GetValueKind() == JsonValueKind.Number
        ? x.GetValue<double>().CompareTo(y.GetValue<double>())
        : string.CompareOrdinal(a?.ToString(), b?.ToString());

app.Use(async (context, next) =>
{
    if (context.Request.Headers["X-ZUMO-APPLICATION"] != applicationKey)
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    else
        await next();
});

app.MapGet("/tables/{table}", (string table, HttpRequest request) =>
{
    var items = Table(table);
    lock (items)
    {
        IEnumerable<JsonObject> result = items.ToList();
        var orderBy = ((string)request.Query["$orderby"])?.Split(' ');
        if (orderBy != null)
        {
            var field = orderBy[0];
            if (field is not ("Id" or "CreatedAt" or "UpdatedAt") && !items.Any(i => i.ContainsKey(field)))
                return Results.BadRequest($"Unknown field '{field}' in $orderby.");
            var comparer = Comparer<JsonNode>.Create(Compare);
            result = orderBy.Length > 1 && orderBy[1] == "desc" ? result.OrderByDescending(i => i[field], comparer) : result.OrderBy(i => i[field], comparer);
        }
        result = result.Skip(int.TryParse(request.Query["$skip"], out var skip) ? skip : 0);
        // Without $top, every item is returned, while a Mobile Services table returns at most 50
        // by default.
        if (int.TryParse(request.Query["$top"], out var top))
            result = result.Take(top);
        return Results.Json(result, pascalCase);
    }
});

app.MapPost("/tables/{table}", async (string table, HttpRequest request) =>
{
    var item = (await JsonNode.ParseAsync(request.Body)).AsObject();
    var now = DateTimeOffset.UtcNow.ToString("o");
    item["Id"] = item["Id"]?.ToString() ?? Guid.NewGuid().ToString();
    item["CreatedAt"] = now;
    item["UpdatedAt"] = now;
    var items = Table(table);
    lock (items)
    {
        // An insert whose Id is already in the table replaces that item, while a Mobile Services
        // table answers 409 Conflict.
        items.RemoveAll(i => (string)i["Id"] == (string)item["Id"]);
        items.Add(item);
    }
    Console.WriteLine($"[service] {table} {item["Id"]} inserted");
    return Results.Json(item, pascalCase, statusCode: StatusCodes.Status201Created);
});

app.MapMethods("/tables/{table}/{id}", new[] { "PATCH" }, async (string table, string id, HttpRequest request) =>
{
    var changes = (await JsonNode.ParseAsync(request.Body)).AsObject();
    var items = Table(table);
    lock (items)
    {
        var item = items.FirstOrDefault(i => (string)i["Id"] == id);
        if (item == null)
            return Results.NotFound();
        foreach (var (name, value) in changes.Where(c => c.Key is not ("Id" or "CreatedAt" or "UpdatedAt")))
            item[name] = value?.DeepClone();
        item["UpdatedAt"] = DateTimeOffset.UtcNow.ToString("o");
        Console.WriteLine($"[service] {table} {id} updated");
        return Results.Json(item, pascalCase);
    }
});

app.MapDelete("/tables/{table}/{id}", (string table, string id) =>
{
    var items = Table(table);
    lock (items)
    {
        if (items.RemoveAll(i => (string)i["Id"] == id) == 0)
            return Results.NotFound();
    }
    Console.WriteLine($"[service] {table} {id} deleted");
    return Results.NoContent();
});

// A null KeepAliveTimeout tells the client to expect no keep-alive messages, which the connect
// stream never sends, unlike a default SignalR 2 server. TryWebSockets false keeps the client off
// WebSockets, which this service does not serve.
app.MapGet("/signalr/negotiate", (HttpRequest request) => Results.Json(new
{
    Url = "/signalr",
    ConnectionToken = Guid.NewGuid().ToString(),
    ConnectionId = Guid.NewGuid().ToString(),
    KeepAliveTimeout = (double?)null,
    DisconnectTimeout = 30.0,
    ConnectionTimeout = 110.0,
    TryWebSockets = false,
    ProtocolVersion = (string)request.Query["clientProtocol"],
    TransportConnectTimeout = 5.0,
    LongPollDelay = 0.0,
}, pascalCase));

app.MapGet("/signalr/connect", async (HttpContext context) =>
{
    context.Response.ContentType = "text/event-stream";
    await context.Response.WriteAsync("data: initialized\n\n");
    await context.Response.WriteAsync($"data: {{\"C\":\"{Guid.NewGuid()}\",\"S\":1,\"M\":[]}}\n\n");
    await context.Response.Body.FlushAsync();
    Console.WriteLine("[hub] connected");
    try
    {
        await Task.Delay(Timeout.Infinite, context.RequestAborted);
    }
    catch (OperationCanceledException)
    {
        Console.WriteLine("[hub] disconnected");
    }
});

app.MapGet("/signalr/start", () => Results.Content("{\"Response\":\"started\"}", "application/json"));

app.MapPost("/signalr/send", async (HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    var call = JsonNode.Parse(Uri.UnescapeDataString(body.Substring("data=".Length).Replace('+', ' ')));
    var id = JsonValue.Create((string)call["I"]);
    if ((string)call["H"] != "OrderHub" || (string)call["M"] != "ConfirmOrder")
        return Results.Json(new JsonObject { ["I"] = id, ["E"] = $"'{call["M"]}' method could not be resolved." }, pascalCase);
    Console.WriteLine("[hub] OrderHub.ConfirmOrder: order confirmed");
    return Results.Json(new JsonObject { ["I"] = id }, pascalCase);
});

app.MapPost("/signalr/abort", () => Results.Ok());

app.Run();
