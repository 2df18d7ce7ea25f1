// Stand-in for the Synovan server that CodeLanrariaClient calls: only the three calls the client
// makes, with the bearer tokens it hands out and the counter's number kept in memory.
// Start: dotnet run --project stubs/SynovanServer -- --urls http://localhost:5000 --token <client token>
using System.Collections.Concurrent;
using System.Security.Cryptography;

var app = WebApplication.CreateBuilder(args).Build();
var clientToken = app.Configuration["token"];
var bearerTokens = new ConcurrentDictionary<string, bool>();
var numberLock = new object();
var currentNumber = 0;

app.MapPost("/api/user/authenticate-by-token", (UserToken user) =>
{
    if (string.IsNullOrEmpty(clientToken) || user.token != clientToken)
        return new ReturnObject("Token non valido", null);
    var bearer = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    bearerTokens[bearer] = true;
    return new ReturnObject("", new { token = bearer });
});

app.MapGet("/api/business/get-elimina-coda", (HttpRequest request) =>
    IsAuthorized(request) ? Results.Ok(EliminaCoda()) : Results.Unauthorized());

app.MapGet("/api/business/next-elimina-coda/{next:int}", (int next, HttpRequest request) =>
{
    if (!IsAuthorized(request))
        return Results.Unauthorized();
    lock (numberLock)
    {
        if (next == 1)
            currentNumber++;
        else if (next == 0 && currentNumber > 0)
            currentNumber--;
        return Results.Ok(EliminaCoda());
    }
});

app.Run();

bool IsAuthorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && bearerTokens.ContainsKey(header["Bearer ".Length..]);
}

ReturnObject EliminaCoda()
{
    lock (numberLock)
        return new ReturnObject("", new { currentNumber });
}

record UserToken(string? token);

record ReturnObject(string message, object? data);
