/*
 * The library's example: builds the back end's services as the web app does (the settings file
 * from SettingsFile, the server address from ServerUrl), connects, starts pairing, prints the
 * pairing code, waits for the phone to sync, prints it and stops. With --Command devices it lists
 * the paired devices instead; pause, resume and remove change the one named by --DeviceId; info
 * prints the server's info messages; newkey replaces the end-to-end key pair.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SharedCore.Models.Parameters;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.ConfigureEncryptedSettings<WedgeSettings>(builder.Configuration["SettingsFile"] ?? "settings.dat");
builder.Services.AddDBWedgeLib();
using var host = builder.Build();
var wedge = host.Services.GetRequiredService<IDBWedge>();

var connected = new TaskCompletionSource();
wedge.ConnectionOpened += (sender, e) => connected.TrySetResult();
var serverUrl = builder.Configuration["ServerUrl"];
if (string.IsNullOrEmpty(serverUrl))
{
    await wedge.StartAsync();
}
else
{
    await wedge.SetServerUrl(serverUrl);
}
await connected.Task;

var device = wedge.GetDevices().SingleOrDefault(d => d.DeviceId == builder.Configuration["DeviceId"]);
switch (builder.Configuration["Command"])
{
    case "devices":
        foreach (var paired in wedge.GetDevices())
        {
            Console.WriteLine($"{paired.DeviceId}  {paired.DisplayName}  paused: {paired.IsPaused}  received: {paired.TotalReceived}");
        }
        break;
    case "pause":
        await wedge.PauseDevice(device);
        break;
    case "resume":
        await wedge.ResumeDevice(device);
        break;
    case "remove":
        await wedge.RemoveDevice(device);
        break;
    case "newkey":
        await wedge.GenerateNewRSAKey();
        break;
    case "info":
        foreach (var message in await wedge.GetInfoMessages() ?? new())
        {
            Console.WriteLine($"{message.ValidFrom:d}  {message.Text}");
        }
        break;
    default:
        var synced = new TaskCompletionSource<DeviceParameters>();
        wedge.PairingCode += (sender, e) =>
        {
            if (e.PairingCode != null)
            {
                Console.WriteLine($"Pairing code: {e.PairingCode} (valid for {e.Timeout} s)");
            }
        };
        wedge.DeviceSync += (sender, e) =>
        {
            if (e.Action == DeviceSyncArgs.DeviceAction.Add)
            {
                synced.TrySetResult(e.Device);
            }
        };
        await wedge.StartPairing();
        var phone = await synced.Task;
        Console.WriteLine($"Paired device: {phone.DisplayName} ({phone.DeviceId})");
        break;
}

// Messages are queued and sent by the client's transmit loop: give it a moment before closing.
await Task.Delay(500);
await wedge.StopAsync();
