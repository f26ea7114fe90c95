// Stand-in for the game's leaderboard server: HTTP/1.1 on 127.0.0.1 (port 30002, or --port N), any Host header,
// answering GET /leaderboard?!&;<base64 of k=v&...> as LeaderboardManager sends it: request=update stores a score
// ("ok"), request=getrangerank answers "rank~^score~^count~^id!&name!&score@$...". Scores live in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

int port = 30002;
int at = Array.IndexOf(args, "--port");
if (at >= 0 && at + 1 < args.Length)
    port = int.Parse(args[at + 1]);

// per game: user id -> (name, score, order of first submit)
var games = new Dictionary<string, Dictionary<string, (string Name, long Score, long Order)>>();
long submits = 0;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using var timeout = new CancellationTokenSource(5000);
        try
        {
            await Serve(client, timeout.Token);
        }
        catch (Exception e) when (e is OperationCanceledException || e is System.IO.IOException)
        {
            // the client went away or sent nothing in time
        }
        client.Dispose();
    });
}

async Task Serve(TcpClient client, CancellationToken token)
{
    NetworkStream stream = client.GetStream();
    string head = string.Empty;
    var buffer = new byte[4096];
    int n;
    while (!head.Contains("\r\n\r\n") && head.Length < 65536 && (n = await stream.ReadAsync(buffer, token)) > 0)
        head += Encoding.ASCII.GetString(buffer, 0, n);
    string[] line = head.Split("\r\n")[0].Split(' ');
    (int status, string body) = line.Length != 3 ? (400, "bad request") : line[0] != "GET" ? (405, "only GET") : Answer(line[1]);
    byte[] payload = Encoding.UTF8.GetBytes(body);
    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error")
        + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + payload.Length + "\r\nConnection: close\r\n\r\n"), token);
    await stream.WriteAsync(payload, token);
}

(int, string) Answer(string target)
{
    string[] parts = target.Split('?', 2);
    if (parts[0] != "/leaderboard")
        return (404, "not found");
    string query = Uri.UnescapeDataString(parts.Length > 1 ? parts[1] : string.Empty);
    string plain;
    try
    {
        plain = Encoding.UTF8.GetString(Convert.FromBase64String(query.StartsWith("!&;") ? query.Substring(3) : "?"));
    }
    catch (FormatException)
    {
        return (400, "error: the query must be !&; and base64");
    }
    var param = plain.Split('&').Where(p => p.Contains('=')).Select(p => p.Split('=', 2))
        .GroupBy(kv => kv[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
    string game = param.GetValueOrDefault("package_game_name"), id = param.GetValueOrDefault("user_id");
    if (game == null || id == null)
        return (400, "error: package_game_name and user_id are needed");
    lock (games)
    {
        if (!games.TryGetValue(game, out var board))
            games[game] = board = new Dictionary<string, (string Name, long Score, long Order)>();
        switch (param.GetValueOrDefault("request"))
        {
            case "update":
                if (!long.TryParse(param.GetValueOrDefault("user_score"), out long score))
                    return (400, "error: user_score is not a number");
                bool known = board.TryGetValue(id, out var old);
                if (known && param.GetValueOrDefault("score_overwrite") != "1")
                    score = Math.Max(score, old.Score);
                board[id] = (param.GetValueOrDefault("user_name") ?? "null", score, known ? old.Order : submits++);
                return (200, "ok");
            case "getrangerank":
                var sorted = board.OrderByDescending(e => e.Value.Score).ThenBy(e => e.Value.Order).ToList();
                int rank = sorted.FindIndex(e => e.Key == id) + 1;
                var top = sorted.Take(20).Select(e => e.Key + "!&" + e.Value.Name + "!&" + e.Value.Score).ToList();
                return (200, rank + "~^" + (rank > 0 ? sorted[rank - 1].Value.Score : 0) + "~^" + top.Count + "~^" + string.Join("@$", top));
            default:
                return (400, "error: unknown request");
        }
    }
}
