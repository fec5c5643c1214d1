// Stand-in for the speech-recognition server that src/CalleVex/API.cs talks to, for running and
// testing the program on this machine. Users come from users.json; keys, recordings and pauses
// are kept in memory, uploaded chunks on disk under the data folder (--data, default ./voicelog-data).
// Start: dotnet run --project stubs/VoicelogServer -- --urls http://127.0.0.1:PORT [--data FOLDER]
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

// A minimal ASP.NET app in which a login swaps a matching email and password for a random
// 64-hex-digit key, and every later call finds its user by that key after "Bearer " in the
// Authorization header. A start call hands out ids counting up from 1. Each audio upload is stored
// as the next numbered file in that recording's folder, and an upload whose hasNext is "false"
// closes the recording, so later uploads get 409. A pause or resume that repeats the current state
// also gets 409.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
string data = Path.GetFullPath(app.Configuration["data"] ?? "voicelog-data");
var users = JsonSerializer.Deserialize<User[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")), JsonSerializerOptions.Web)!;
var keys = new ConcurrentDictionary<string, User>();
var recordings = new ConcurrentDictionary<int, Recording>();
int lastRecordingId = 0;

// One line per request, with its result (and hasNext for an upload).
app.Use(async (context, next) =>
{
    await next();
    string hasNext = context.Request.HasFormContentType ? " hasNext=" + (await context.Request.ReadFormAsync())["hasNext"] : "";
    Console.WriteLine($"{context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}{hasNext}");
});
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Listening on " + string.Join(" ", app.Urls)));

string Key(HttpContext context)
{
    string header = context.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") ? header.Substring(7) : "";
}

User? SignedIn(HttpContext context) => keys.TryGetValue(Key(context), out var user) ? user : null;

// Finds the signed-in user's recording, or the result that refuses the call.
IResult? FindRecording(HttpContext context, int recordingId, out Recording recording)
{
    User? user = SignedIn(context);
    if (!recordings.TryGetValue(recordingId, out recording!) || user == null || recording.User != user)
    {
        return user == null ? Results.Unauthorized() : Results.NotFound();
    }
    return null;
}

app.MapPost("/api/login", (LoginBody body) =>
{
    User? user = users.FirstOrDefault(u => u.Email == body.Email && u.Password == body.Password);
    if (user == null) return Results.Unauthorized();
    string key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    keys[key] = user;
    return Results.Json(new { apiKey = key, name = user.Name, userId = user.UserId, alertMinutes = user.AlertMinutes });
});

app.MapGet("/api/_check", (HttpContext context) =>
    SignedIn(context) == null ? Results.Unauthorized() : Results.Json(new { status = true }));

app.MapGet("/api/logout", (HttpContext context) =>
    keys.TryRemove(Key(context), out _) ? Results.Json(new { status = true }) : Results.Unauthorized());

app.MapPost("/api/recognize/start", (HttpContext context, StartBody body) =>
{
    User? user = SignedIn(context);
    if (user == null) return Results.Unauthorized();
    int recordingId = Interlocked.Increment(ref lastRecordingId);
    recordings[recordingId] = new Recording(user);
    return Results.Json(new { recordingId });
});

app.MapPost("/api/recognize/async/{recordingId:int}", async (HttpContext context, int recordingId) =>
{
    IResult? refused = FindRecording(context, recordingId, out Recording recording);
    if (refused != null) return refused;
    IFormCollection? form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
    IFormFile? audio = form?.Files["audio"];
    if (audio == null || audio.Length == 0) return Results.BadRequest();
    int chunk;
    lock (recording)
    {
        if (recording.Closed) return Results.Conflict();
        chunk = ++recording.Chunks;
        recording.Closed = form!["hasNext"] == "false";
    }
    string folder = Directory.CreateDirectory(Path.Combine(data, recordingId.ToString())).FullName;
    using (FileStream file = File.Create(Path.Combine(folder, chunk.ToString())))
    {
        await audio.CopyToAsync(file);
    }
    return Results.Json(new { status = true });
});

// Pauses or resumes the signed-in user's recording; a pause needs a known pausedType.
IResult SetPaused(HttpContext context, PauseBody body, bool paused)
{
    IResult? refused = FindRecording(context, body.RecordingId, out Recording recording);
    if (refused != null) return refused;
    if (paused && (body.PausedType < 1 || body.PausedType > 3)) return Results.BadRequest();
    lock (recording)
    {
        if (recording.Paused == paused) return Results.Conflict();
        recording.Paused = paused;
    }
    return Results.Json(new { status = true });
}

app.MapPost("/api/recognize/pause", (HttpContext context, PauseBody body) => SetPaused(context, body, true));
app.MapPost("/api/recognize/resume", (HttpContext context, PauseBody body) => SetPaused(context, body, false));

app.Run();

record User(string Email, string Password, string Name, int UserId, int AlertMinutes);
record LoginBody(string Email, string Password);
record StartBody(long Dt);
record PauseBody(int RecordingId, int PausedType, long Dt);

class Recording(User user)
{
    public User User { get; } = user;
    public int Chunks { get; set; }
    public bool Closed { get; set; }
    public bool Paused { get; set; }
}
