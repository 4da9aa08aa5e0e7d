/*
 * The back end's start: settings from the file named by the configuration key SettingsFile, the
 * library's services, MVC with the compiled _SinkList view, which the page at / holds, and the
 * endpoint list's server side under /api/sinks. It connects to the saved server address, or to the
 * one in the configuration key ServerUrl, which is then saved, and closes the connection on
 * shutdown.
 */
using System;
using System.IO;
using DBWedgeLib;
using DBWedgeMvc;
using DBWedgeLib.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(DBWedgeMvc.Pages.Pages__SinkList), @"mvc.1.0.view", @"/Pages/_SinkList.cshtml")]

var builder = WebApplication.CreateBuilder(args);
var settingsFile = builder.Configuration["SettingsFile"] ?? Path.Combine(builder.Environment.ContentRootPath, "settings.dat");
builder.Services.ConfigureEncryptedSettings<WedgeSettings>(settingsFile);
builder.Services.AddDBWedgeLib();
builder.Services.AddRazorPages();

var app = builder.Build();
app.UseStaticFiles();
app.MapRazorPages();

var wedge = app.Services.GetRequiredService<IDBWedge>();
app.MapSinkEndpoints(wedge);
var serverUrl = app.Configuration["ServerUrl"];
if (string.IsNullOrEmpty(serverUrl))
{
    await wedge.StartAsync();
}
else
{
    await wedge.SetServerUrl(serverUrl);
}
app.Lifetime.ApplicationStopping.Register(() => wedge.StopAsync().GetAwaiter().GetResult());

app.Run();

public partial class Program { }
