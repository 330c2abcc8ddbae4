// Stand-in for the outside web: a plain HTTP server that serves a folder to requests that come through HTTP_PROXY.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.IO;

public static class WebServer
{
	/// <summary>
	/// Serves http://HOST/PATH?QUERY from FOLDER/HOST/PATH?QUERY, or FOLDER/HOST/PATH when no file has that query.
	/// </summary>
	public static WebApplication Start(string folder, int port)
	{
		folder = Path.GetFullPath(folder);
		var builder = WebApplication.CreateSlimBuilder();
		builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
		builder.Logging.ClearProviders();
		var app = builder.Build();
		var types = new FileExtensionContentTypeProvider();
		app.Run(context =>
		{
			var request = context.Request;
			var file = Path.Combine(folder, request.Host.Value) + request.Path.Value;
			if (file.EndsWith("/")) file += "index.html";
			if (File.Exists(file + request.QueryString.Value)) file += request.QueryString.Value;
			if (!File.Exists(file)) return Results.NotFound().ExecuteAsync(context);
			// Pages are saved with no extension, e.g. watch?v=ID.
			if (!types.TryGetContentType(request.Path.Value, out var type)) type = "text/html";
			return Results.File(file, type, enableRangeProcessing: true).ExecuteAsync(context);
		});
		app.Start();
		return app;
	}
}
