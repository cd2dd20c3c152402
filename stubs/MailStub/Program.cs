// Stand-in for the mail service's send endpoint (POST /v3/mail/send), which can't be reached here.
// It takes a request with a bearer key, keeps the message as a JSON file in its outbox folder
// (setting Outbox, by default ./outbox) and answers 202, as the real endpoint does. See README.
using System;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MailStub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var outbox = Path.GetFullPath(builder.Configuration["Outbox"] ?? "outbox");

            app.MapPost("/v3/mail/send", async (HttpRequest request) =>
            {
                var auth = request.Headers.Authorization.ToString();
                if (!auth.StartsWith("Bearer ") || auth.Length == "Bearer ".Length)
                    return Results.Unauthorized();

                string body = await new StreamReader(request.Body).ReadToEndAsync();
                try
                {
                    JsonDocument.Parse(body).Dispose();
                }
                catch (JsonException)
                {
                    return Results.BadRequest();
                }

                Directory.CreateDirectory(outbox);
                var name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".json";
                await File.WriteAllTextAsync(Path.Combine(outbox, name), body);
                return Results.StatusCode(202);
            });
            return app;
        }
    }
}
