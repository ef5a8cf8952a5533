// Test helper: an HTTP server on a free 127.0.0.1 port handing each request to a handler.
using System;
using System.Net;

public sealed class LocalServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Action<HttpListenerContext> handler;
    public readonly string url;

    public LocalServer(Action<HttpListenerContext> handler)
    {
        this.handler = handler;
        // Picks a random port in 20000–59999 and retries when Start fails, clearing the prefix
        // before each new try. The 22nd failed start rethrows the exception.
        for (int tries = 0; ; tries++)
        {
            url = "http://127.0.0.1:" + new Random().Next(20000, 60000) + "/";
            listener.Prefixes.Add(url);
            try { listener.Start(); break; }
            catch (HttpListenerException) { listener.Prefixes.Clear(); if (tries > 20) throw; }
        }
        listener.BeginGetContext(OnRequest, null);
    }

    void OnRequest(IAsyncResult ar)
    {
        HttpListenerContext ctx;
        try { ctx = listener.EndGetContext(ar); } catch (Exception) { return; }
        // The listener is re-armed before the handler runs, so the next request is accepted while
        // this one is handled. A failing EndGetContext, as after Close, ends the loop.
        listener.BeginGetContext(OnRequest, null);
        handler(ctx);
    }

    public void Dispose() { listener.Close(); }
}
