/*
 * Keeps one WebSocket link to the configured server: Connect opens it, retrying with growing
 * squared delays, then starts three background loops. The receive loop joins fragments into text
 * messages and hands them to MessageFactory, the transmit loop drains an unbounded channel filled
 * by QueueMessage, and the reconnect loop polls and calls Connect again once the socket is no
 * longer open. Each loop has its own cancellation source, recreated on every Connect. The receive
 * loop's cleanup disposes and clears the socket, which is what the reconnect loop notices.
 */
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Messages;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace DBWedgeLib
{
    public sealed class WebsocketClient : IDisposable
    {
        private const int CLOSE_SOCKET_TIMEOUT_MS = 5000;
        /// <summary>
        /// Pause between reconnect-loop checks, and the wait before reconnecting after a
        /// NullReferenceException in the receive loop.
        /// </summary>
        private const int RECONNECT_INTERVAL_MS = 3000;

        public event EventHandler Connected;

        private ClientWebSocket _websocketConnection;
        private MessageFactory _messageFactory;
        private readonly WedgeSettings _config;
        private ILogger<WebsocketClient> _logger;
        private readonly IChangeNotifier _changeNotifier;
        /// <summary>
        /// These three sources are replaced on each Connect, so each loop captures its token at
        /// start and is stopped only by the source that was current then.
        /// </summary>
        private CancellationTokenSource ReceiveLoopTokenSource;
        private CancellationTokenSource TransmitLoopTokenSource;
        private CancellationTokenSource ReconnectTokenSource;
        /// <summary>
        /// Unbounded, so writes never wait for space, and queued messages stay across reconnects
        /// until a transmit loop reads them.
        /// </summary>
        private readonly Channel<string> _messageChannel;
        private readonly Random _rng = new Random();
        /// <summary>
        /// Consecutive failed connect attempts, capped at 10 and reset to 0 after a successful
        /// ConnectAsync; drives the backoff delay.
        /// </summary>
        private int _reconnects;

        public WebsocketClient(
            MessageFactory messageFactory,
            WedgeSettings config,
            ILogger<WebsocketClient> logger,
            IChangeNotifier changeNotifier)
        {
            _messageFactory = messageFactory;
            _config = config;
            _logger = logger;
            _changeNotifier = changeNotifier;

            _messageChannel = Channel.CreateUnbounded<string>();
        }

        public async Task Connect()
        {
            // Returns at once when already open, so repeated calls do not start a second set of
            // loops.
            if (_websocketConnection?.State == WebSocketState.Open)
            {
                return;
            }

            _logger.LogDebug("Connecting to server " + _config.ServerUrl.ToString());
            ReceiveLoopTokenSource = new CancellationTokenSource();
            TransmitLoopTokenSource = new CancellationTokenSource();
            ReconnectTokenSource = new CancellationTokenSource();
            try
            {
                _logger.LogWarning("Connecting");
                _websocketConnection = new ClientWebSocket();
                // Events fire and loops start only after a successful connect; false means the
                // reconnect token was cancelled between retries.
                if (await ConnectInternal(ReconnectTokenSource.Token).ConfigureAwait(false))
                {
                    Connected?.Invoke(this, new EventArgs());
                    _changeNotifier.TriggerConnectionOpened(this, new ConnectionOpenedArgs());
                    _ = Task.Run(() => ReceiveLoopAsync().ConfigureAwait(false));
                    _ = Task.Run(() => TransmitLoopAsync().ConfigureAwait(false));
                    _ = Task.Run(() => ReconnectLoopAsync().ConfigureAwait(false));
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Reconnect cancelled");
            }
        }

        /// <summary>
        /// Retries only on WebSocketException, recursing after each backoff delay; any other
        /// exception propagates out of Connect. ConnectAsync takes no token and the delay is not
        /// cut short, so cancellation is seen only once a delay ends.
        /// </summary>
        private async Task<bool> ConnectInternal(CancellationToken reconnectToken)
        {
            try
            {
                var uri = _config.ServerUrl;
                string msg = "Connecting to " + uri.AbsoluteUri;
                _logger.LogInformation(msg);
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = msg });

                _websocketConnection?.Dispose();
                _websocketConnection = new ClientWebSocket();
                await _websocketConnection.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
                _reconnects = 0;
                _logger.LogWarning("Connection opened");
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Connection opened" });
                return true;
            }
            catch (WebSocketException)
            {
                await Task.Delay(GetReconnectTimeoutMs()).ConfigureAwait(false);
                if (!reconnectToken.IsCancellationRequested)
                {
                    return await ConnectInternal(reconnectToken).ConfigureAwait(false);
                }
                else
                {
                    _logger.LogDebug("Reconnect cancelled");
                    return false;
                }
            }
        }

        /// <summary>
        /// Squares the attempt count into seconds and adds up to half a second of jitter either
        /// way: attempt 1 gives 500–1500 ms, attempt 3 gives 8500–9500 ms, and from attempt 10 on
        /// it stays at 99500–100500 ms.
        /// </summary>
        private int GetReconnectTimeoutMs()
        {
            if (_reconnects < 10) _reconnects++;
            int timeoutSecs = _reconnects * _reconnects;
            double jitter = (_rng.NextDouble() - .5);
            return (int)Math.Round((timeoutSecs + jitter) * 1000);
        }

        /// <summary>
        /// Stops transmit and reconnect first so nothing new is sent or reopened, sends a close
        /// frame, waits up to five seconds for Closed, then cancels the receive loop, whose cleanup
        /// disposes the socket, and pauses a second to let that run.
        /// </summary>
        public async Task Close()
        {
            _logger.LogDebug("Closing websocket connection");
            TransmitLoopTokenSource?.Cancel();
            ReconnectTokenSource?.Cancel();

            if (_websocketConnection == null) return;

            if (_websocketConnection.State == WebSocketState.Open)
            {
                using (var timeout = new CancellationTokenSource(CLOSE_SOCKET_TIMEOUT_MS))
                {
                    try
                    {
                        await _websocketConnection.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closing", timeout.Token).ConfigureAwait(false);
                        // Blocks the calling thread while polling; the NullReferenceException
                        // catch covers the receive loop clearing _websocketConnection meanwhile,
                        // and ends the wait.
                        SpinWait.SpinUntil(() =>
                        {
                            try
                            {
                                return _websocketConnection.State == WebSocketState.Closed ||
                                        timeout.Token.IsCancellationRequested;
                            }
                            catch (NullReferenceException ex)
                            {
                                _logger.LogWarning(ex, $"Error in {nameof(Close)}: {ex.HResult}");
                                return true;
                            }
                        });
                    }
                    catch (OperationCanceledException) { }
                }
            }

            ReceiveLoopTokenSource.Cancel();
            await Task.Delay(1000).ConfigureAwait(false);
        }

        /// <summary>
        /// None when no socket exists, such as after the receive loop has disposed it.
        /// </summary>
        public WebSocketState State => _websocketConnection?.State ?? WebSocketState.None;

        public async Task QueueMessage(string message)
        {
            // Completes without waiting for a connection; sending happens later on the transmit
            // loop.
            await _messageChannel.Writer.WriteAsync(message);
        }

        public async Task QueueMessage(object data)
        {
            // Dates are written with milliseconds and the K specifier, which adds Z for UTC, an
            // offset for local times and nothing for unspecified kinds.
            var message = JsonConvert.SerializeObject(data,
                new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK" });
            await QueueMessage(message);
        }

        private async Task ReceiveLoopAsync()
        {
            var cancellationToken = ReceiveLoopTokenSource.Token;
            // Kept for the cleanup, which must not stop or dispose what a later Connect made.
            var transmitLoopTokenSource = TransmitLoopTokenSource;
            var websocketConnection = _websocketConnection;
            var sb = new StringBuilder();

            try
            {
                // Each ReceiveAsync fills at most 4096 bytes, so longer messages arrive as several
                // fragments gathered in sb until EndOfMessage.
                var buffer = WebSocket.CreateClientBuffer(4096, 4096);
                // Keeps the bytes of a character split between two fragments until the rest
                // arrives.
                var decoder = Encoding.UTF8.GetDecoder();
                var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Array.Length)];
                while (_websocketConnection != null &&
                        _websocketConnection.State != WebSocketState.Closed &&
                        !cancellationToken.IsCancellationRequested
                )
                {
                    var receiveResult = await _websocketConnection.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
                    if (cancellationToken.IsCancellationRequested) continue;

                    // A server-initiated close: stop sending, then answer with a close frame so
                    // the socket reaches Closed and the loop condition ends it.
                    if (_websocketConnection.State == WebSocketState.CloseReceived &&
                        receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        _logger.LogDebug("\nAcknowledging Close frame received from server");
                        transmitLoopTokenSource.Cancel();
                        await _websocketConnection.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Acknowledge Close frame", CancellationToken.None).ConfigureAwait(false);
                    }

                    if (receiveResult.MessageType != WebSocketMessageType.Close &&
                        _websocketConnection.State == WebSocketState.Open)
                    {
                        sb.Append(chars, 0, decoder.GetChars(buffer.Array, 0, receiveResult.Count, chars, 0, receiveResult.EndOfMessage));
                        if (receiveResult.EndOfMessage)
                        {
                            var msg = sb.ToString();
                            _logger.LogDebug("Received data: {DATA}", msg);
                            // Keep-alive text is dropped without reaching the factory; in both
                            // branches the builder is cleared for the next message.
                            if (msg == "Ping")
                            {
                                sb.Clear();
                            }
                            else
                            {
                                try
                                {
                                    _messageFactory.HandleMessage(msg);
                                }
                                catch (Exception ex)
                                {
                                    // One message that can not be handled is skipped; the link
                                    // stays open.
                                    _logger.LogError(ex, $"Error in {nameof(ReceiveLoopAsync)}");
                                }
                                sb.Clear();
                            }
                        }
                    }
                }

                if (_websocketConnection == null)
                    _logger.LogDebug("Ending receive loop with websocketClient = null");
                else
                    _logger.LogDebug($"Ending receive loop in state {_websocketConnection.State}");
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Cancelled receive loop");
            }
            catch (NullReferenceException ex)
            {
                // Stops all three loops and schedules a fresh Connect three seconds later on a
                // background task that is not awaited.
                _logger.LogError(ex, $"Error in {nameof(ReceiveLoopAsync)}");
                TransmitLoopTokenSource.Cancel();
                ReconnectTokenSource.Cancel();
                ReceiveLoopTokenSource.Cancel();
                Task.Run(async () =>
                {
                    await Task.Delay(RECONNECT_INTERVAL_MS).ConfigureAwait(false); // Prevents endless reconnect loop
                    await Connect().ConfigureAwait(false);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error in {nameof(ReceiveLoopAsync)}");
            }
            finally
            {
                // Runs on every exit, including cancellation from Close: reports the closure,
                // clears any shown pairing code, stops the transmit loop and disposes the socket;
                // the null socket then makes the reconnect loop call Connect unless Close has
                // already cancelled it.
                _logger.LogWarning("Connection closed");
                _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = "Connection closed" });
                _changeNotifier.TriggerConnectionClosed(this, new ConnectionClosedArgs());
                _changeNotifier.TriggerPairingCode(this, new PairingCodeArgs() { PairingCode = null, Timeout = 0 });
                transmitLoopTokenSource.Cancel();
                websocketConnection?.Dispose();
                Interlocked.CompareExchange(ref _websocketConnection, null, websocketConnection);
            }
        }

        private async Task TransmitLoopAsync()
        {
            var cancellationToken = TransmitLoopTokenSource.Token;

            try
            {
                // Ends only when the transmit token is cancelled; the channel itself is never
                // completed.
                await foreach (string message in _messageChannel.Reader.ReadAllAsync(cancellationToken))
                {
                    if (cancellationToken.IsCancellationRequested) continue;

                    // A message read while the socket is not open is dequeued and not sent.
                    if (_websocketConnection?.State == WebSocketState.Open)
                    {
                        var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                        // Each message goes out as one complete text frame; the send takes no
                        // token, so cancellation does not interrupt a send in progress.
                        await _websocketConnection.SendAsync(buffer,
                            WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error in {nameof(TransmitLoopAsync)}");
            }
        }

        /// <summary>
        /// Polls every three seconds; once the socket is not open it calls Connect and exits, since
        /// a successful Connect starts a new reconnect loop with a new token.
        /// </summary>
        private async Task ReconnectLoopAsync()
        {
            var cancellationToken = ReconnectTokenSource.Token;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(RECONNECT_INTERVAL_MS, cancellationToken).ConfigureAwait(false);
                    if (cancellationToken.IsCancellationRequested) continue;

                    if (_websocketConnection?.State != WebSocketState.Open)
                    {
                        await Connect().ConfigureAwait(false);
                        break;
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.LogDebug("Reconnect cancelled");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Error in {nameof(ReconnectLoopAsync)}");
                }
            }

            _logger.LogDebug("Reconnect cancelled");
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await, before Close has
        /// finished, so a failing close is logged here rather than thrown.
        /// </summary>
        public async void Dispose()
        {
            _logger.LogWarning("Disposing WebsocketClient");
            try
            {
                await Close().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Error in {nameof(Dispose)}");
            }
        }
    }
}
