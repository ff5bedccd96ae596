// InteraktStandIn: a local stand-in for Interakt's WhatsApp template message endpoint, used by
// the tests and for trying the App's WhatsApp screen without an Interakt account. Start it with
//   dotnet run --project stubs/InteraktStandIn [port]
// and point the App at the address it prints through GYM_INTERAKT_ENDPOINT.
using InteraktStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 0;
using var server = StandInServer.Start(port);
server.MessageAccepted += m =>
    Console.WriteLine($"{m.Id}: {m.TemplateName} ({m.LanguageCode}) to {m.CountryCode} {m.PhoneNumber} [{string.Join(", ", m.BodyValues)}]");

Console.WriteLine($"Interakt stand-in listening: GYM_INTERAKT_ENDPOINT={server.Endpoint}");
Console.WriteLine("Press Ctrl+C to stop.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.TrySetResult();
};
await stop.Task;
