// Stand-in for the congress API server and the host of the agenda file: serves the JSON, the logos and the
// agenda PDF from the data folder named by the first argument over HTTPS on 127.0.0.1:443, with the
// certificate from the folder named by the second, and keeps the questions posted to the panels.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var data = Path.GetFullPath(args[0]);
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(args[1], "server.pem"), Path.Combine(args[1], "server.key"));
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
var app = builder.Build();
var questions = new ConcurrentDictionary<int, ConcurrentQueue<string>>();

IResult Data(string name, string type) => Results.File(Path.Combine(data, name), type);

// The panels of every block, as the question form lists them.
JsonArray Panels() => new JsonArray(JsonNode.Parse(File.ReadAllText(Path.Combine(data, "blocks.json"))).AsArray()
    .SelectMany(block => block["Panels"].AsArray()).Select(panel => panel.DeepClone()).ToArray());

app.MapGet("/api/blocks/pl", () => Data("blocks.json", "application/json"));
app.MapGet("/api/speakers/pl", () => Data("speakers.json", "application/json"));
app.MapGet("/api/sponsors/pl", () => Data("sponsors.json", "application/json"));
app.MapGet("/api/sessions/pl/select", () => Results.Json(Panels()));
app.MapGet("/logos/{name}", (string name) => Data(Path.Combine("logos", Path.GetFileName(name)), "image/png"));
app.MapGet("/pliki/agenda.pdf", () => Data("agenda.pdf", "application/pdf"));
app.MapPost("/api/sessions/{id:int}/question", async (int id, HttpRequest request) =>
{
    if (!Panels().Any(panel => (int)panel["Id"] == id))
        return Results.NotFound();
    var question = (await request.ReadFormAsync())["question"].ToString();
    var kept = questions.GetOrAdd(id, _ => new ConcurrentQueue<string>());
    kept.Enqueue(question);
    Console.WriteLine($"question for panel {id}: {question}");
    return Results.Json(new { id, question, count = kept.Count });
});

app.Run();
