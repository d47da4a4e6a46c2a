// Stand-in for the i-PRO network camera that 011 talks to: a small HTTP server on the address and
// port given on its command line. GET /cgi-bin/set_basic?time_display=off answers 200, and
// GET /cgi-bin/camera answers with the bytes of the JPEG file given on the command line (read at
// each request, so replacing the file changes the picture). Any other request gets 404.
// Usage: IProCamera <address> <port> <picture.jpg>
using System;
using System.IO;
using System.Net;

namespace IProCamera
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: IProCamera <address> <port> <picture.jpg>");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{args[0]}:{args[1]}/");
            listener.Start();
            Console.WriteLine($"i-PRO camera stand-in listening on {args[0]}:{args[1]}, serving {args[2]}");

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                using var response = context.Response;
                try
                {
                    if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/cgi-bin/set_basic" && request.Url.Query == "?time_display=off")
                    {
                        response.StatusCode = 200;
                    }
                    else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/cgi-bin/camera" && request.Url.Query == "")
                    {
                        var picture = File.ReadAllBytes(args[2]);
                        response.ContentType = "image/jpeg";
                        response.ContentLength64 = picture.Length;
                        response.OutputStream.Write(picture, 0, picture.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine(e.Message);
                    response.StatusCode = 500;
                }
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
            }
        }
    }
}
