// Stand-in for the two servers GTClientNew talks to, which can't be had here: the program's own
// server (sign-in check, members, messages, archive, updates) under /api/, and the WordPress site
// behind My Listings under /wp/. State is kept in memory, seeded from data.json beside this file;
// every answer is computed from that state. Start it with --urls http://127.0.0.1:5080, and with
// --latest-version X.Y.Z to offer an update to version X.Y.Z, from the repository's root so that
// the installer of stubs/Installer is found.
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var latestVersion = app.Configuration["latest-version"] ?? (string)data["version"]!;
var accounts = data["accounts"]!.AsArray();
var members = data["members"]!.AsArray();
var listings = data["listings"]!.AsObject();
var gate = new object();
const string DateFormat = "yyyy-MM-dd HH:mm:ss";

// Seed messages are dated relative to today so they always fall within the last weeks.
var messages = new List<Message>();
foreach (var m in data["messages"]!.AsArray())
{
    var dt = DateTime.Today.AddDays(-(int)m!["daysAgo"]!).Add(TimeSpan.Parse((string)m["time"]!));
    messages.Add(new Message(messages.Count + 1, (string)m["msgfrom"]!, (string)m["msgto"]!, (string)m["msg"]!, dt));
}

JsonNode? Account(Req r) => accounts.FirstOrDefault(a =>
    string.Equals((string?)a!["code"], r.code, StringComparison.OrdinalIgnoreCase) && (string?)a!["authkey"] == r.authkey);

// Every call but the update check needs the code and key of an active account.
bool Allowed(Req r) => (bool?)Account(r)?["active"] == true;
IResult Refused() => Results.Json(new { ok = false, error = "Invalid or inactive account" }, statusCode: 401);
object ToJson(Message m) => new { m.oid, m.msgfrom, m.msgto, m.msg, dt = m.dt.ToString(DateFormat) };

app.MapPost("/api/validate", (Req r) =>
{
    var account = Account(r);
    if (account == null) return Results.Json(new { ok = false, status = "INVALID", error = "Unknown code or wrong auth key" });
    if ((bool)account["active"]! == false) return Results.Json(new { ok = false, status = "DEACTIVATED", error = "This account is deactivated" });
    return Results.Json(new { ok = true, status = "ACTIVE" });
});

app.MapPost("/api/members", (Req r) =>
{
    if (!Allowed(r)) return Refused();
    var filter = r.filter ?? "";
    var found = members.Where(m => filter.Length == 0 ||
        ((string)m!["code"]!).Contains(filter, StringComparison.OrdinalIgnoreCase) ||
        ((string)m!["name"]!).Contains(filter, StringComparison.OrdinalIgnoreCase));
    return Results.Json(new { members = found });
});

app.MapPost("/api/messages", (Req r) =>
{
    if (!Allowed(r)) return Refused();
    lock (gate)
        return Results.Json(new { messages = messages.Where(m => m.oid > r.after).OrderBy(m => m.oid).Select(ToJson).ToList() });
});

app.MapPost("/api/send", (Req r) =>
{
    if (!Allowed(r)) return Refused();
    if (string.IsNullOrWhiteSpace(r.to) || string.IsNullOrWhiteSpace(r.msg))
        return Results.Json(new { ok = false, error = "A recipient and a message are needed" });
    lock (gate)
    {
        var m = new Message(messages.Max(x => x.oid) + 1, r.code!.ToUpperInvariant(), r.to.Trim(), r.msg, DateTime.Now);
        messages.Add(m);
        return Results.Json(new { ok = true, m.oid, dt = m.dt.ToString(DateFormat) });
    }
});

app.MapPost("/api/edit", (Req r) =>
{
    if (!Allowed(r)) return Refused();
    lock (gate)
    {
        var i = messages.FindIndex(m => m.oid == r.oid);
        if (i < 0) return Results.Json(new { ok = false, error = $"No message {r.oid}" });
        if (!string.Equals(messages[i].msgfrom, r.code, StringComparison.OrdinalIgnoreCase))
            return Results.Json(new { ok = false, error = "Only the sender can change a message" });
        messages[i] = messages[i] with { msg = r.msg ?? "" };
        return Results.Json(new { ok = true, messages[i].oid, dt = messages[i].dt.ToString(DateFormat) });
    }
});

app.MapPost("/api/archive", (Req r) =>
{
    if (!Allowed(r)) return Refused();
    if (!DateTime.TryParse(r.since, out var since)) return Results.BadRequest();
    lock (gate)
    {
        var found = messages.Where(m => m.dt >= since.Date).OrderBy(m => m.dt)
            .Select(m => new { m.msgfrom, m.msgto, m.msg, dt = m.dt.ToString(DateFormat) }).ToList();
        return Results.Json(new { user = r.code!.ToUpperInvariant(), since = r.since, count = found.Count, messages = found });
    }
});

app.MapGet("/api/version", () => Results.Json(new
{
    version = latestVersion,
    releaseNotes = (string?)data["releaseNotes"],
    downloadUrl = "download/GTClientNewSetup-" + latestVersion + ".exe"
}));

// The installer is the stand-in of stubs/Installer, as built beside this server.
app.MapGet("/api/download/{name}", (string name) =>
    Results.File(Path.Combine(app.Environment.ContentRootPath, "stubs/Installer/bin/Debug/net48/GTClientNewSetup.exe"), "application/octet-stream", name));

app.MapGet("/wp/listings", (string? code) =>
{
    lock (gate)
    {
        if (code == null || listings[code.ToUpperInvariant()] is not JsonArray mine)
            return Results.Json(new { success = false, message = $"No listings account for {code}" });
        return Results.Json(new { success = true, message = "", listings = mine });
    }
});

app.MapPost("/wp/listings/update", (Listing r) => ChangeListing(r, (mine, item) =>
{
    foreach (var field in new[] { "title", "year", "make", "model", "trim", "part", "content" })
        item[field] = (string?)typeof(Listing).GetProperty(field)!.GetValue(r) ?? "";
    item["date_modified"] = DateTime.Now.ToString(DateFormat);
    return "Listing updated";
}));

app.MapPost("/wp/listings/delete", (Listing r) => ChangeListing(r, (mine, item) =>
{
    mine.Remove(item);
    return "Listing deleted";
}));

IResult ChangeListing(Listing r, Func<JsonArray, JsonNode, string> change)
{
    lock (gate)
    {
        if (r.code == null || listings[r.code.ToUpperInvariant()] is not JsonArray mine)
            return Results.Json(new { success = false, message = $"No listings account for {r.code}" });
        var item = mine.FirstOrDefault(l => (int)l!["post_id"]! == r.post_id);
        if (item == null)
            return Results.Json(new { success = false, message = $"No listing {r.post_id}" });
        return Results.Json(new { success = true, message = change(mine, item) });
    }
}

app.Run();

record Message(long oid, string msgfrom, string msgto, string msg, DateTime dt);

record Req(string? code, string? authkey, string? filter, long after, string? to, string? msg, long oid, string? since);

record Listing(string? code, int post_id, string? title, string? year, string? make, string? model, string? trim, string? part, string? content);
