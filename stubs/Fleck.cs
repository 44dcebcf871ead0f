// Stand-in for the Fleck WebSocket server library, which NuGet does not serve here. Only the
// members this program calls; the real work is handed to websocket-sharp's server.
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// One connected client. The handlers fire on the server's threads, once per client.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        void Send(string message);
        void Close();
    }

    /// <summary>
    /// Listens where the location says, for example "ws://0.0.0.0:58341", and hands each new
    /// client to the configuration action given to Start before its OnOpen fires.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        /// <summary>
        /// Kept for the callers; websocket-sharp keeps its own accept loop running.
        /// </summary>
        public bool RestartAfterListenError { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Connection>("/", connection => config(connection));
            server.Start();
        }

        public void Dispose()
        {
            if (server.IsListening)
            {
                server.Stop();
            }
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection
        {
            private Action open = () => { };
            private Action close = () => { };
            private Action<string> message = text => { };

            Action IWebSocketConnection.OnOpen { get { return open; } set { open = value ?? (() => { }); } }
            Action IWebSocketConnection.OnClose { get { return close; } set { close = value ?? (() => { }); } }
            Action<string> IWebSocketConnection.OnMessage { get { return message; } set { message = value ?? (text => { }); } }

            void IWebSocketConnection.Send(string text)
            {
                Send(text);
            }

            void IWebSocketConnection.Close()
            {
                Context.WebSocket.Close();
            }

            protected override void OnOpen()
            {
                open();
            }

            protected override void OnClose(CloseEventArgs e)
            {
                close();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    message(e.Data);
                }
            }
        }
    }
}
