// Part of the server stand-ins (the game's server, the syllable sites): their HTTP listeners, one a port, each request handed to the site's answer.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

public class Listeners
{
    private readonly List<HttpListener> listeners = new List<HttpListener>();

    /// <summary>Listens on host's ports; answer(i, context) answers a request to the i-th port. A port in use: the ports opened so far close again.</summary>
    public Listeners(string host, int[] ports, Action<int, HttpListenerContext> answer)
    {
        for (int i = 0; i < ports.Length; i++)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{host}:{ports[i]}/");
            try { listener.Start(); }
            catch { Stop(); throw; }
            listeners.Add(listener);
            int index = i;
            Task.Run(() => Serve(listener, context => answer(index, context)));
        }
    }

    public void Stop()
    {
        foreach (var listener in listeners)
            listener.Close();
    }

    private static async Task Serve(HttpListener listener, Action<HttpListenerContext> answer)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            answer(context);
            context.Response.Close();
        }
    }
}
