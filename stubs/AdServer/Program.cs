/*
 * STAND-IN for the game's ad server, which is not part of this project. It listens on this
 * machine (http://localhost:5611/ unless --port is given), where the ad client looks by default,
 * and speaks the client's protocol: GET /serve/app/{spot} is answered with no advert for any
 * place, POST /serve/app/imp is taken and dropped, and everything else is 404. It books no
 * adverts and takes no payment, so the signs keep the game's own made-up ads.
 */
using System.Net;
using System.Text;

int at = Array.IndexOf(args, "--port");
int port = at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1]) : 5611;
using var server = new HttpListener();
server.Prefixes.Add($"http://localhost:{port}/");
server.Start();
Console.WriteLine($"Ad server stand-in on http://localhost:{port}/ (answers: no advert)");
while (server.IsListening)
{
    HttpListenerContext c = server.GetContext();
    // The listener itself may already have turned a request away (a POST without a length).
    try { Answer(c); } catch (ObjectDisposedException) { }
}

static void Answer(HttpListenerContext c)
{
    string path = c.Request.Url!.AbsolutePath;
    byte[] body = [];
    if (c.Request.HttpMethod == "POST" && path == "/serve/app/imp") c.Response.StatusCode = 204;
    else if (c.Request.HttpMethod == "GET" && path.StartsWith("/serve/app/"))
    {
        c.Response.ContentType = "application/json";
        body = Encoding.UTF8.GetBytes("""{"label":"Ad","ad":null}""");
    }
    else c.Response.StatusCode = 404;
    Console.WriteLine($"{c.Request.HttpMethod} {c.Request.Url.PathAndQuery} -> {c.Response.StatusCode}");
    c.Response.OutputStream.Write(body);
    c.Response.Close();
}
