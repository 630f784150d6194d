// Stand-in for the Bluetooth barcode scanner: listens on 127.0.0.1:PORT and sends each line typed on standard
// input to the connected app, ended by a carriage return, as the scanner does for each code it reads.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

var port = int.Parse(args[0]);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"[scanner] listening on 127.0.0.1:{port}");
TcpClient app = null;
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await listener.AcceptTcpClientAsync();
        app?.Dispose();
        app = client;
        Console.WriteLine("[scanner] app connected");
    }
});
string line;
while ((line = Console.ReadLine()) != null)
{
    if (app == null)
        Console.WriteLine("[scanner] no app connected");
    else
        await app.GetStream().WriteAsync(Encoding.UTF8.GetBytes(line + "\r"));
}
