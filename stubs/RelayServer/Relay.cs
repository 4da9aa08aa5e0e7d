/*
 * Stand-in for the relay server that add-ins and scanning apps reach each other through; the real
 * server can't be had here. Add-ins connect by WebSocket at / and send the messages of
 * SharedCore.Models; the phone's part is played over plain HTTP (POST /pair, /unpair, /publish,
 * GET /feedback), and GET /addins shows what the relay keeps. POST /publish?encrypt=true encrypts
 * the message for each add-in with the certificate it sent, as a scanning app does. Every answer is computed from what it
 * received: the add-ins with their subscribed and paused devices, pairing codes, the feedback, and
 * the info messages of the JSON file given at start as InfoMessagesFile. State is kept in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using SharedCore.Models;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;

namespace RelayServer
{
    public static class Relay
    {
        private const int PairingTimeoutSeconds = 120;
        private static readonly JsonSerializerSettings IgnoreNulls = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var state = new RelayState(app.Configuration["InfoMessagesFile"]);

            app.Lifetime.ApplicationStopping.Register(state.AbortAll);
            app.UseWebSockets();
            app.Map("/", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
                await state.ServeAddinAsync(await context.WebSockets.AcceptWebSocketAsync());
            });
            app.MapPost("/pair", async context => await Answer(context, await state.PairAsync(await Read<ConnectToParameters>(context))));
            app.MapPost("/unpair", async context => await Answer(context, await state.UnpairAsync(await Read<DisconnectFromParameters>(context))));
            app.MapPost("/publish", async context => await Answer(context, await state.PublishAsync(await Read<MessageParameters>(context), context.Request.Query["encrypt"] == "true")));
            app.MapGet("/feedback", context => Answer(context, state.GetFeedback()));
            app.MapGet("/addins", context => Answer(context, state.GetAddins()));
            return app;
        }

        private static async Task<T> Read<T>(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static Task Answer(HttpContext context, object result)
        {
            if (result == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            }
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(result, Formatting.Indented, IgnoreNulls));
        }

        /// <summary>
        /// The scanning app's part of end-to-end encryption: the data list as JSON under a random
        /// AES-256 key and IV (CBC, PKCS7), and the key wrapped with RSA (PKCS#1 v1.5) under the
        /// public key of the certificate the add-in sent.
        /// </summary>
        public static MessageParameters Encrypt(MessageParameters message, Addin addin)
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message.Data)), aes.IV, PaddingMode.PKCS7);
            using var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(addin.PublicKey));
            using var rsa = certificate.GetRSAPublicKey();
            return new MessageParameters
            {
                Type = message.Type,
                Device = message.Device,
                UUID = message.UUID,
                Timestamp = message.Timestamp,
                Actions = message.Actions,
                Options = message.Options,
                EncryptedData = new EncryptedDataParameters { Cipher = Convert.ToBase64String(cipher), IV = Convert.ToBase64String(aes.IV) },
                Addins = new List<AddinParameters> { new AddinParameters { AddinId = addin.AddinId, Key = Convert.ToBase64String(rsa.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1)) } }
            };
        }

        private sealed class Connection
        {
            public WebSocket Socket;
            public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        }

        private sealed class AddinEntry
        {
            public Addin Addin;
            public readonly HashSet<string> Devices = new HashSet<string>();
            public readonly HashSet<string> Paused = new HashSet<string>();
            public readonly List<Connection> Connections = new List<Connection>();
        }

        private sealed class RelayState
        {
            private readonly object _lock = new object();
            private readonly Dictionary<string, AddinEntry> _addins = new Dictionary<string, AddinEntry>();
            private readonly Dictionary<string, (string AddinId, DateTime ValidTo)> _pairingCodes = new Dictionary<string, (string, DateTime)>();
            private readonly List<FeedbackParameters> _feedback = new List<FeedbackParameters>();
            private readonly string _infoMessagesFile;

            public RelayState(string infoMessagesFile) => _infoMessagesFile = infoMessagesFile;

            public async Task ServeAddinAsync(WebSocket socket)
            {
                var connection = new Connection { Socket = socket };
                string addinId = null;
                var buffer = new byte[4096];
                var message = new StringBuilder();
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                            break;
                        }
                        message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                        if (result.EndOfMessage)
                        {
                            addinId = await HandleAsync(connection, addinId, message.ToString());
                            message.Clear();
                        }
                    }
                }
                catch (WebSocketException)
                {
                }
                finally
                {
                    lock (_lock)
                    {
                        foreach (var entry in _addins.Values)
                        {
                            entry.Connections.Remove(connection);
                        }
                    }
                }
            }

            /// <summary>Handles one add-in message and returns the add-in id the connection speaks for.</summary>
            private async Task<string> HandleAsync(Connection connection, string addinId, string json)
            {
                var parameters = JsonConvert.DeserializeObject<DeviceStatusParameters>(json);
                addinId = parameters.Addin?.AddinId ?? addinId;
                if (addinId == null)
                {
                    return null;
                }
                AddinEntry entry;
                lock (_lock)
                {
                    if (!_addins.TryGetValue(addinId, out entry))
                    {
                        _addins[addinId] = entry = new AddinEntry();
                    }
                    if (!entry.Connections.Contains(connection))
                    {
                        entry.Connections.Add(connection);
                    }
                    var deviceId = parameters.Device?.DeviceId;
                    switch (parameters.Type)
                    {
                        case "UPDATEADDINDATA":
                            entry.Addin = new Addin(parameters.Addin, parameters.VersionCode)
                            {
                                AddinId = addinId,
                                PublicKey = parameters.Addin.PublicKey,
                                PublicKeyTimestamp = parameters.Addin.PublicKeyTimestamp
                            };
                            break;
                        case "SUBSCRIBE":
                            entry.Devices.Add(deviceId);
                            break;
                        case "UNSUBSCRIBE":
                            entry.Devices.Remove(deviceId);
                            entry.Paused.Remove(deviceId);
                            break;
                        case "PAUSE":
                            entry.Paused.Add(deviceId);
                            break;
                        case "RESUME":
                            entry.Paused.Remove(deviceId);
                            break;
                        case "FEEDBACK":
                            _feedback.Add(JsonConvert.DeserializeObject<FeedbackParameters>(json));
                            break;
                    }
                }
                switch (parameters.Type)
                {
                    case "STARTPAIRING":
                        var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
                        lock (_lock)
                        {
                            _pairingCodes[code] = (addinId, DateTime.UtcNow.AddSeconds(PairingTimeoutSeconds));
                        }
                        await SendAsync(connection, new GetIdResponse { Type = ResponseType.Id, Data = code, Timeout = PairingTimeoutSeconds });
                        break;
                    case "STOPPAIRING":
                        lock (_lock)
                        {
                            foreach (var stopped in _pairingCodes.Where(e => e.Value.AddinId == addinId).ToList())
                            {
                                _pairingCodes.Remove(stopped.Key);
                            }
                        }
                        await SendAsync(connection, new GetIdResponse { Type = ResponseType.Id });
                        break;
                    case "GETINFOMESSAGES":
                        await SendAsync(connection, new InfoMessageResponse { Type = ResponseType.InfoMessages, Messages = ReadInfoMessages() });
                        break;
                }
                return addinId;
            }

            private InfoMessageResponseData[] ReadInfoMessages()
            {
                if (string.IsNullOrEmpty(_infoMessagesFile))
                {
                    return new InfoMessageResponseData[0];
                }
                var now = DateTime.UtcNow;
                return JsonConvert.DeserializeObject<List<InfoMessage>>(File.ReadAllText(_infoMessagesFile))
                    .Where(m => m.ShowInAddin && (m.ValidFrom == null || m.ValidFrom <= now) && (m.ValidTo == null || m.ValidTo >= now))
                    .Select(m => new InfoMessageResponseData { Text = m.Text, ValidFrom = m.ValidFrom })
                    .ToArray();
            }

            public async Task<object> PairAsync(ConnectToParameters pairing)
            {
                AddinEntry entry;
                lock (_lock)
                {
                    if (!_pairingCodes.TryGetValue(pairing.ConnectionId ?? "", out var code) || code.ValidTo < DateTime.UtcNow)
                    {
                        return null;
                    }
                    _pairingCodes.Remove(pairing.ConnectionId);
                    entry = _addins[code.AddinId];
                    entry.Devices.Add(pairing.Device.DeviceId);
                }
                await SendToAsync(entry, new DeviceDataResponse { Type = ResponseType.Sync, Device = pairing.Device });
                await SendToAsync(entry, new GetIdResponse { Type = ResponseType.Id });
                return entry.Addin?.ToParametersWithoutPublicKeyData() ?? new AddinParameters();
            }

            public async Task<object> UnpairAsync(DisconnectFromParameters unpairing)
            {
                List<AddinEntry> entries;
                lock (_lock)
                {
                    entries = _addins.Where(e => e.Value.Devices.Contains(unpairing.Device.DeviceId) &&
                                                 (unpairing.Addin == null || e.Key == unpairing.Addin.AddinId))
                                     .Select(e => e.Value).ToList();
                    entries.ForEach(e => { e.Devices.Remove(unpairing.Device.DeviceId); e.Paused.Remove(unpairing.Device.DeviceId); });
                }
                foreach (var entry in entries)
                {
                    await SendToAsync(entry, new DeviceDataResponse { Type = ResponseType.Unsync, Device = unpairing.Device });
                }
                return new { addins = entries.Count };
            }

            public async Task<object> PublishAsync(MessageParameters message, bool encrypt)
            {
                List<AddinEntry> entries;
                lock (_lock)
                {
                    var deviceId = message.Device?.DeviceId;
                    entries = _addins.Values.Where(e => e.Devices.Contains(deviceId) && !e.Paused.Contains(deviceId)).ToList();
                }
                message.Type = "PUBLISH";
                var sent = new List<MessageParameters>();
                foreach (var entry in entries)
                {
                    var forAddin = encrypt && !string.IsNullOrEmpty(entry.Addin?.PublicKey) ? Encrypt(message, entry.Addin) : message;
                    await SendToAsync(entry, forAddin);
                    sent.Add(forAddin);
                }
                return new { addins = entries.Count, messages = sent };
            }

            /// <summary>The server going away drops its add-ins' connections.</summary>
            public void AbortAll()
            {
                lock (_lock)
                {
                    _addins.Values.SelectMany(e => e.Connections).ToList().ForEach(c => c.Socket.Abort());
                }
            }

            public object GetFeedback()
            {
                lock (_lock)
                {
                    return _feedback.ToList();
                }
            }

            public object GetAddins()
            {
                lock (_lock)
                {
                    return _addins.Values.Select(e => new { addin = e.Addin, devices = e.Devices.ToList(), paused = e.Paused.ToList(), connected = e.Connections.Count }).ToList();
                }
            }

            private async Task SendToAsync(AddinEntry entry, object message)
            {
                List<Connection> connections;
                lock (_lock)
                {
                    connections = entry.Connections.ToList();
                }
                foreach (var connection in connections)
                {
                    await SendAsync(connection, message);
                }
            }

            private static async Task SendAsync(Connection connection, object message)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, IgnoreNulls));
                await connection.SendLock.WaitAsync();
                try
                {
                    if (connection.Socket.State == WebSocketState.Open)
                    {
                        await connection.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (WebSocketException)
                {
                }
                finally
                {
                    connection.SendLock.Release();
                }
            }
        }
    }
}
