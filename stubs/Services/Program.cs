// Starts the loopback service stand-in: dotnet run --project stubs/Services -- <data.json> [port] [ca.pem]
using Services;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: <data.json> [port] [ca.pem]");
    return 2;
}

using var standIn = new ServiceStandIn(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
var caFile = Path.GetFullPath(args.Length > 2 ? args[2] : "service-stand-in-ca.pem");
File.WriteAllText(caFile, standIn.Authority.ExportCertificatePem());
Console.WriteLine($"HTTPS_PROXY={standIn.ProxyUri}");
Console.WriteLine($"SSL_CERT_FILE={caFile}");
await Task.Delay(Timeout.Infinite);
return 0;
