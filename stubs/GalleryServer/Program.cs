// Stand-in for the collage gallery site, reached through http_proxy. Settings: --Flags (the text of
// /myoindex.php), --User and --Password (the one account), --Uploads (the folder uploads go to).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

Gallery.Create(args).Run();

public static class Gallery
{
    public static WebApplication Create(string[] args)
    {
        WebApplication site = WebApplication.CreateBuilder(args).Build();
        IConfiguration settings = site.Configuration;
        bool IsAccount(HttpRequest request) =>
            request.Query["username"] == (settings["User"] ?? "demo") && request.Query["password"] == (settings["Password"] ?? "demo");

        site.MapGet("/myoindex.php", () => settings["Flags"] ?? "ALROLOR ALROLOR1");
        site.MapGet("/social-galleries/index.php/login2/", (HttpRequest request) => IsAccount(request) ? "success" : "fail");
        site.MapPost("/social-galleries/index.php/upload/", async (HttpRequest request) =>
        {
            if (!IsAccount(request))
            {
                return "fail";
            }
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            string folder = Directory.CreateDirectory(settings["Uploads"] ?? "uploads").FullName;
            await File.WriteAllBytesAsync(Path.Combine(folder, Path.GetFileName(request.Query["filename"].ToString())), Convert.FromBase64String(body));
            return "success";
        });
        return site;
    }
}
