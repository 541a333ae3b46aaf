// Stand-in for the IM app that the server asks about people: a small WebSocket server with a user
// table, speaking the IM app's message protocol (see README). It answers "myself" and presence
// requests from the table, prints each start-conversation it receives, and pushes a
// presence_update to every connection for each "<email> <show> [status words]" line on its input.
// Command line: [port, default 49152] [users file, default users.json beside the program].
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

// The request handler and the console reader share the users table under a lock, and both write
// through Send, whose per-connection semaphore keeps a reply and a presence push from going out on
// one socket at the same time.
int port = args.Length > 0 ? int.Parse(args[0]) : 49152;
string usersPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "users.json");
JsonNode table = JsonNode.Parse(File.ReadAllText(usersPath))!;
string myself = (string)table["myself"]!;
var users = table["users"]!.AsArray().ToDictionary(user => (string)user!["email"]!, user => user!.AsObject());
// Each open connection with the gate that keeps its sends one at a time.
var connections = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();
app.Map("/im-provider", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    connections[socket] = new SemaphoreSlim(1);
    var buffer = new byte[8192];
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                break;
            }
            string? reply = Answer(Encoding.UTF8.GetString(buffer, 0, received.Count));
            if (reply != null)
            {
                await Send(socket, reply);
            }
        }
    }
    catch (WebSocketException ex)
    {
        Console.WriteLine("connection lost: " + ex.Message);
    }
    finally
    {
        connections.TryRemove(socket, out _);
    }
});

app.Urls.Add($"http://localhost:{port}");
await app.StartAsync();
Console.WriteLine($"ImProvider listening on ws://localhost:{port}/im-provider with {users.Count} users from {usersPath}");
_ = Task.Run(ReadPushes);
await app.WaitForShutdownAsync();

string? Answer(string message)
{
    JsonNode request = JsonNode.Parse(message)!;
    JsonNode? body = request["body"];
    switch ((string?)body?["action"])
    {
        case "myself":
            return new JsonObject { ["requestId"] = 0, ["email"] = myself }.ToJsonString();
        case "start-conversation":
            var participants = body!["participantUris"]!.AsArray().Select(uri => (string?)uri);
            Console.WriteLine($"start-conversation modes {body["conversationModes"]} with {string.Join(", ", participants)}");
            return null;
    }
    if (request["request"]?["value"] is JsonNode value)
    {
        int requestId = (int)request["requestId"]!;
        lock (users)
        {
            if (users.TryGetValue((string)value!, out JsonObject? user))
            {
                return new JsonObject
                {
                    ["requestId"] = requestId,
                    ["error"] = 0,
                    ["name"] = (string?)user["name"],
                    ["show"] = (string?)user["show"],
                    ["status"] = (string?)user["status"],
                    ["avatarPath"] = (string?)user["avatarPath"],
                }.ToJsonString();
            }
        }
        return new JsonObject { ["requestId"] = requestId, ["error"] = 404 }.ToJsonString();
    }
    Console.WriteLine("unanswered message: " + message);
    return null;
}

async Task Send(WebSocket socket, string message)
{
    if (!connections.TryGetValue(socket, out SemaphoreSlim? gate))
    {
        return;
    }
    await gate.WaitAsync();
    try
    {
        await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
    }
    finally
    {
        gate.Release();
    }
}

async Task ReadPushes()
{
    string? line;
    while ((line = Console.ReadLine()) != null)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2)
        {
            Console.WriteLine("type: <email> <show> [status words]");
            continue;
        }
        string push;
        lock (users)
        {
            if (!users.TryGetValue(words[0], out JsonObject? user))
            {
                Console.WriteLine("unknown user " + words[0]);
                continue;
            }
            user["show"] = words[1];
            user["status"] = words.Length > 2 ? words[2] : "";
            push = new JsonObject
            {
                ["notification_type"] = "presence_update",
                ["username"] = words[0].Split('@')[0],
                ["show"] = words[1],
                ["name"] = (string?)user["name"],
                ["status"] = (string?)user["status"],
            }.ToJsonString();
        }
        foreach (WebSocket socket in connections.Keys)
        {
            await Send(socket, push);
        }
        Console.WriteLine($"pushed {push} to {connections.Count} connection(s)");
    }
}
