// Stand-in for the calmeno.net PHP backend (and the two fixed hosts www.quizhost.example /
// www.boardgame-host.example): answers the paths the game's scripts post to, in memory.
// This file hosts Kestrel on 127.0.0.1 and hands every request to Backend by its path alone.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace CalmenoServer
{
    public class StandInServer
    {
        private readonly WebApplication app;
        private readonly Backend backend = new Backend();

        public string Url { get; private set; }

        private StandInServer(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            // No console lifetime: the host must not take over Ctrl+C of the process that embeds it.
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            app = builder.Build();
            app.Run(Handle);
        }

        public static StandInServer Start(int port = 0)
        {
            StandInServer server = new StandInServer(port);
            server.app.StartAsync().GetAwaiter().GetResult();
            server.Url = server.app.Urls.First().TrimEnd('/');
            return server;
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        private async Task Handle(HttpContext context)
        {
            Fields fields = new Fields();
            if (context.Request.HasFormContentType)
            {
                fields.Form = await context.Request.ReadFormAsync();
                IFormFile file = fields.Form.Files.GetFile("image");
                if (file != null)
                {
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        await file.CopyToAsync(buffer);
                        fields.Image = buffer.ToArray();
                    }
                }
            }

            object answer = backend.Answer(context.Request.Path.Value ?? "", fields);
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (answer is byte[] bytes)
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
                return;
            }
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync((string)answer);
        }

        private class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }

    // The posted form fields of one request; a missing field reads as "".
    internal class Fields
    {
        public IFormCollection Form;
        public byte[] Image;

        public string this[string name]
        {
            get
            {
                if (Form == null)
                {
                    return "";
                }
                return Form[name].ToString();
            }
        }
    }
}
