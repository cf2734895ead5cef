/*
 * Checks the request RestoreTutorial sends. An HttpListener on a fixed port takes one request on a
 * background task and returns its method, path, content type and body as one string, while the
 * frame loop runs until that task finishes.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// RestoreTutorial posts its form through WWW from a coroutine; a listener on 127.0.0.1 takes the request.
public class RestoreTutorialTests
{
    class Owner : MonoBehaviour { }

    [Fact]
    public void PostsTheFormToTheRestoreEndpoint()
    {
        EngineLoop.Reset();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:18731/");
        listener.Start();
        // Stopping the listener in finally frees the port even when an assertion fails.
        try
        {
            var received = Task.Run(async () =>
            {
                var ctx = await listener.GetContextAsync();
                var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                var seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.ContentType + " " + body;
                ctx.Response.Close();
                return seen;
            });
            var owner = new GameObject("owner").AddComponent<Owner>();
            // The arguments 12, p7 and 3 become the path /tutorial/12/p7/3/restore after the base
            // URL.
            new TalreRia.RestoreTutorial(owner, "http://127.0.0.1:18731/", 12, "p7", 3).Send();
            Assert.True(EngineLoop.RunUntil(() => received.IsCompleted, 10f));
            Assert.Equal("POST /tutorial/12/p7/3/restore application/x-www-form-urlencoded x=y", received.Result);
        }
        finally { listener.Stop(); }
    }
}
