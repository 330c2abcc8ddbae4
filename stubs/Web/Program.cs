// Stand-in for the outside web: run as `Web FOLDER [PORT]` (port 8080 by default).
using Microsoft.Extensions.Hosting;

WebServer.Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080).WaitForShutdown();
