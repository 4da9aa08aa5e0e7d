using DBWedgeLib.Infrastructure;
using DBWedgeLib.Messages;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DBWedgeLib
{
  /// <summary>
  /// Owns one ClientWebSocket at a time; each Connect closes and disposes the previous one before
  /// opening a new one.
  /// </summary>
  public sealed class WebsocketClient : IDisposable
  {
    private ClientWebSocket _websocketClient;
    private readonly Random _rng = new Random();
    private MessageFactory _messageFactory;
    private readonly WedgeSettings _config;
    private ILogger<WebsocketClient> _logger;
    private readonly IChangeNotifier _changeNotifier;
    private int _reconnects;

    public event EventHandler Connected;

    public WebsocketClient(MessageFactory messageFactory, WedgeSettings config, ILogger<WebsocketClient> logger, IChangeNotifier changeNotifier)
    {
      _messageFactory = messageFactory;
      _config = config;
      _logger = logger;
      _changeNotifier = changeNotifier;
    }

    /// <summary>
    /// Completes once the socket is open; receiving continues in the background via Listen, which
    /// calls Connect again after a receive failure or a close by the server, unless Close ended
    /// the link.
    /// </summary>
    public async Task Connect()
    {
      // Stop current connection
      await Close().ConfigureAwait(false);

      try
      {
        // Only exceptions other than WebSocketException reach the catch below, because
        // ConnectInternal retries those itself.
        await ConnectInternal().ConfigureAwait(false);

        Connected?.Invoke(this, new EventArgs());
        _changeNotifier.TriggerConnectionOpened(this, new ConnectionOpenedArgs());
      }
      catch (Exception e)
      {
        _logger.LogCritical(e, "Error connecting to the STO Server");
        await Close().ConfigureAwait(false);

        // The socket has been closed before rethrowing, so a caller can call Connect again.
        throw;
      }

      // Start listening for messages
      Listen();
    }

    /// <summary>
    /// Retries indefinitely on WebSocketException, waiting longer each time; the call only returns
    /// once a connection succeeds.
    /// </summary>
    private async Task ConnectInternal()
    {
      try
      {
        // Init client
        var uri = _config.ServerUrl;

        var loggingText = "Connecting to " + uri.AbsoluteUri;
        _logger.LogInformation(loggingText);
        _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = loggingText });

        _websocketClient = new ClientWebSocket();

        // Connect to server
        await _websocketClient.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);

        // Reset after success so the next outage starts again at the shortest wait.
        _reconnects = 0;

        _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = "Connection opened" });
      }
      catch (WebSocketException)
      {
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = "Connection closed" });
        _changeNotifier.TriggerConnectionClosed(this, new ConnectionClosedArgs());

        // Disposes the failed client before the retry creates a new one.
        await Close().ConfigureAwait(false);
        await Task.Delay(GetReconnectTimeoutMs()).ConfigureAwait(false);
        await ConnectInternal().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// The counter stops at 10, so waits grow 1s, 4s, 9s ... and hold at about 100s, each shifted
    /// by up to half a second, e.g. the third attempt waits 8.5s to 9.5s.
    /// </summary>
    private int GetReconnectTimeoutMs()
    {
      if (_reconnects < 10)
      {
        _reconnects++;
      }

      var timeout = _reconnects * _reconnects; // 1, 4, 9, 16 ... until maximum of 10
      var random = _rng.NextDouble() - 0.5; // Add a random factor of -0.5 ... +0.5
      return (int)Math.Round((timeout + random) * 1000);
    }

    /// <summary>
    /// Not awaited by Connect; messages may arrive in several frames and are collected until
    /// EndOfMessage before being handled.
    /// </summary>
    private async Task Listen()
    {
      // The client this listener was started for: once Close has cleared the field, or a new
      // Connect has replaced it, the link was ended on purpose and is not reopened from here.
      var websocketClient = _websocketClient;
      var buffer = new byte[1024];
      var sb = new StringBuilder();
      // Keeps the bytes of a character split between two reads until the rest arrives.
      var decoder = Encoding.UTF8.GetDecoder();
      var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

      try
      {
        while (_websocketClient != null && _websocketClient.State == WebSocketState.Open)
        {
          var result = await _websocketClient.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);

          if (result.MessageType == WebSocketMessageType.Close)
          {
            if (_websocketClient == websocketClient)
            {
              await _websocketClient.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);

              // Closed by the server: reported and reopened as after a receive failure.
              _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = "Connection closed" });
              _changeNotifier.TriggerConnectionClosed(this, new ConnectionClosedArgs());
              Connect();
              return;
            }
          }
          else
          {
            sb.Append(chars, 0, decoder.GetChars(buffer, 0, result.Count, chars, 0, result.EndOfMessage));
            if (result.EndOfMessage)
            {
              var jsonData = sb.ToString();

              _logger.LogDebug("Received data: {DATA}", jsonData);

              // Keep-alive text from the server; it is discarded without being passed to the
              // message handlers.
              if (jsonData == "Ping")
              {
                sb.Clear();
              }
              else
              {
                // handle (might have a delay in case of requests)
                try
                {
                  _messageFactory.HandleMessage(jsonData);
                }
                catch (Exception e)
                {
                  // One message that can not be handled is skipped; the link stays open.
                  _logger.LogError(e, "Error handling websocket message");
                }

                sb.Clear();
              }
            }
          }
        }
      }
      catch (WebSocketException webSocketException)
      {
        _logger.LogWarning(webSocketException, "Error handling websocket message");

        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = "Connection closed" });
        _changeNotifier.TriggerConnectionClosed(this, new ConnectionClosedArgs());

        // Not awaited; the reconnect runs detached from this listener.
        if (_websocketClient == websocketClient)
        {
          Connect();
        }

        // _webSocketClient dead -> restart
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Error handling websocket message");

        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = "Connection closed" });
        _changeNotifier.TriggerConnectionClosed(this, new ConnectionClosedArgs());

        if (_websocketClient == websocketClient)
        {
          Connect();
        }
      }
    }

    public async Task SendAsync(object data)
    {
      // Dates are sent with millisecond precision and the time zone offset.
      var stringData = JsonConvert.SerializeObject(data, new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK" });

      await SendAsync(stringData).ConfigureAwait(true);
    }

    private async Task SendAsync(string data)
    {
      // Data is silently dropped when the socket is not open.
      if (_websocketClient?.State == WebSocketState.Open)
      {
        _logger.LogDebug("Sending data: " + data);

        var encoded = Encoding.UTF8.GetBytes(data);
        await _websocketClient.SendAsync(new ArraySegment<byte>(encoded, 0, encoded.Length), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
      }
    }

    public async Task Close()
    {
      // Cleared first, so the listener sees that this close is intended.
      var websocketClient = _websocketClient;
      _websocketClient = null;
      if (websocketClient != null)
      {
        if (websocketClient.State == WebSocketState.Open)
        {
          // Close client
          await websocketClient.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
        }

        // Remove old connection
        websocketClient.Dispose();
      }
    }

    /// <summary>
    /// async void: the caller cannot wait for the close to finish, so a failing close is logged
    /// here rather than thrown.
    /// </summary>
    public async void Dispose()
    {
      try
      {
        await Close().ConfigureAwait(false);
      }
      catch (Exception e)
      {
        _logger.LogWarning(e, "Error closing websocket connection");
      }
    }
  }
}
