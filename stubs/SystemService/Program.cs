// Stand-in for the marketing web service at http://system.example/api: serves nag messages, more-apps and coming-soon items from data.json.
// A nag message is the first one published after the app's last check, so each shows once in turn.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration["Logging:LogLevel:Default"] = "Warning";
// The app deserialises with Json.NET, so keep property names as declared (Title, Message, ...).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
var data = ServiceData.Load(dataPath);

var app = builder.Build();

app.MapGet("/api/nagmessage/{appId}", (string appId, DateTime? lastDisplayedDate) =>
{
    var after = lastDisplayedDate ?? DateTime.MinValue;
    var nag = data.For(appId).NagMessages
        .Where(n => n.Published > after)
        .OrderBy(n => n.Published)
        .FirstOrDefault();
    return nag == null ? Results.NoContent() : Results.Ok(new { nag.Title, nag.Message, nag.Url });
});

app.MapGet("/api/moreapps/{appId}", (string appId) => Results.Ok(data.For(appId).MoreApps));

app.MapGet("/api/soon/{appId}", (string appId, DateTime? lastDisplayedDate, bool? noImage, DateTime? expiresAfterDate) =>
{
    var after = lastDisplayedDate ?? DateTime.MinValue;
    var soon = data.For(appId).ComingSoon
        .Where(s => s.Published > after && (expiresAfterDate == null || s.ExpiryDate > expiresAfterDate))
        .OrderByDescending(s => s.Published)
        .FirstOrDefault();
    if (soon == null)
    {
        return Results.NoContent();
    }
    return Results.Ok(new { soon.Title, soon.Message, soon.ExpiryDate, Image = noImage == true ? null : soon.Image });
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"SystemService listening on {string.Join(", ", app.Urls)} (data: {dataPath})"));

app.Run();

public record NagMessage(string Title, string Message, string? Url, DateTime Published);

public record AppInfo(string Name, string Description, string? Url, byte[]? Icon);

public record ComingSoon(string Title, string Message, DateTime Published, DateTime ExpiryDate, byte[]? Image);

public class AppData
{
    public List<NagMessage> NagMessages { get; set; } = new();

    public List<AppInfo> MoreApps { get; set; } = new();

    public List<ComingSoon> ComingSoon { get; set; } = new();
}

public class ServiceData
{
    private static readonly AppData Empty = new();

    private readonly Dictionary<string, AppData> _apps;

    private ServiceData(Dictionary<string, AppData> apps)
    {
        _apps = new Dictionary<string, AppData>(apps, StringComparer.OrdinalIgnoreCase);
    }

    public static ServiceData Load(string path)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
        var apps = JsonSerializer.Deserialize<Dictionary<string, AppData>>(File.ReadAllText(path), options);
        return new ServiceData(apps ?? new Dictionary<string, AppData>());
    }

    public AppData For(string appId) => _apps.TryGetValue(appId, out var app) ? app : Empty;
}
