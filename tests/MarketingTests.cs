/*
 * Checks the start-up message and the more-apps and coming-soon calls against the service whose
 * Url the Service fixture provides, with one fixture per test class. The start-up tests store a
 * last-check setting, run the app against the service, and read the dialog and log lines.
 * MarketingCallTests calls the helpers directly and routes HttpClient through a proxy to reach
 * either the service or an address that is down. Its error-path test answers with chosen status
 * codes from a local HttpListener.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using BrilaVan.Marketing;
using BrilaVan.Utils;
using com.brilavan.diggersmap;
using Xunit;

public class MarketingTests : IClassFixture<Service>
{
    const string LastCheck = "Last Checked Nag Message Date";
    readonly Service service;

    public MarketingTests(Service service) { this.service = service; }

    [Fact]
    public void AMessageWithAUrlShowsAtStartOnce()
    {
        var dir = Device.NewDataDir();
        // Resetting the last check before each of the first two runs makes the same message due
        // again, so it shows at 0, and Cancel at 1 logs that the link was not followed.
        Device.StoreSetting(dir, LastCheck, "15 Nov 2026");
        var screens = Device.RunWithService(service.Url, dir, "button Cancel");
        Assert.Contains("dialog:  | Fresh survey layers for quartz and feldspar outcrops are ready. Take a look? | [Ok] [Cancel]", screens[0]);
        Assert.Contains("log: Flurry event: Did not go to nag message URL", screens[1]);

        Device.StoreSetting(dir, LastCheck, "15 Nov 2026");
        // Ok must open the message's link with a VIEW intent and log that the link was followed.
        screens = Device.RunWithService(service.Url, dir, "button Ok");
        Assert.Contains("log: intent android.intent.action.VIEW http://example.com/maps/survey-layers", screens[1]);
        Assert.Contains("log: Flurry event: Went to nag message URL", screens[1]);

        // With no reset, the third run must not show the message again.
        Assert.DoesNotContain("Fresh survey layers", Device.RunWithService(service.Url, dir)[0]);
    }

    [Fact]
    public void AMessageWithoutAUrlHasOkAlone()
    {
        var dir = Device.NewDataDir();
        Device.StoreSetting(dir, LastCheck, "15 Oct 2026");
        // The trailing newline shows that Ok is the last button on the dialog line, so a message
        // without a link gets no Cancel button.
        Assert.Contains("dialog:  | Thanks for logging your finds. Remember to back up your waypoints. | [Ok]\n", Device.RunWithService(service.Url, dir)[0]);
    }

    [Fact]
    public void WithTheServiceDownTheAppStartsWithNoMessage()
    {
        var dir = Device.NewDataDir();
        Device.StoreSetting(dir, LastCheck, "15 Nov 2026");
        // Plain Device.Run is the case with the service down here. The map must still come up and
        // show no message.
        var start = Device.Run(dir)[0];
        Assert.Contains("[HomeView] Mineral Map [50+]", start);
        Assert.DoesNotContain("Fresh survey layers", start);
    }
}

/// <summary>
/// Both test classes here set static values such as HttpClient.DefaultProxy, which is why they sit
/// in the shared "in process" collection.
/// </summary>
[Collection("in process")]
public class MarketingCallTests : IClassFixture<Service>
{
    readonly Service service;

    public MarketingCallTests(Service service) { this.service = service; }

    [Fact]
    public void MoreAppsAndComingSoonComeFromTheService()
    {
        var id = HomeView.ApplicationId;
        var since = new DateTime(2026, 12, 1);
        // Pointing the default proxy at the service's Url sends the helpers' requests there.
        HttpClient.DefaultProxy = new WebProxy(service.Url);
        Assert.Equal(new[] { "Pebble Finder", "Trail Geology Notes" }, SystemServiceHelper.GetMoreAppsRest(id).Select(a => a.Name));
        // An unknown app id gets an empty list because the service falls back to its empty data.
        Assert.Empty(SystemServiceHelper.GetMoreAppsRest("22222222-2222-2222-2222-222222222222"));
        var soon = SystemServiceHelper.GetComingSoonRest(id, since);
        Assert.Equal("Offline mineral guide", soon.Title);
        Assert.NotEmpty(soon.Image);
        // With noImage set, the service sends a null Image. With an expiry bound later than the
        // item's own expiry date, the filter leaves nothing, the service answers 204, and the
        // helper returns null.
        Assert.Null(SystemServiceHelper.GetComingSoonRest(id, since, noImage: true).Image);
        Assert.Null(SystemServiceHelper.GetComingSoonRest(id, since, false, new DateTime(2027, 7, 1)));

        // When the proxy points at a down address, the helpers must return an empty list and null
        // rather than throw.
        HttpClient.DefaultProxy = new WebProxy(Device.ServiceDown);
        Assert.Empty(SystemServiceHelper.GetMoreAppsRest(id));
        Assert.Null(SystemServiceHelper.GetComingSoonRest(id, since));
    }

    [Fact]
    public void RestWebServiceErrorPaths()
    {
        // The listener answers each request with the status code named in its path, so a request
        // to /500 gets 500. It calls BeginGetContext again before answering so that the next
        // request is also accepted.
        var url = "http://127.0.0.1:" + Device.FreePort() + "/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        listener.BeginGetContext(Answer, null);
        void Answer(IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            listener.BeginGetContext(Answer, null);
            context.Response.StatusCode = int.Parse(context.Request.Url.AbsolutePath.Trim('/'));
            context.Response.Close();
        }

        // A WebProxy with no address sends requests directly, so they reach the local listener.
        HttpClient.DefaultProxy = new WebProxy();
        // Each error status must come back as null and not as an exception.
        foreach (var status in new[] { 500, 403, 404 })
            Assert.Null(RestWebService.GetDataAsync<NagMessageResponse>(new Uri(url + status)).Result);
        // Nothing listens on this second port, so the connection is refused, and that failure must
        // surface as NotConnectedException.
        var closed = new Uri("http://127.0.0.1:" + Device.FreePort() + "/");
        Assert.Throws<NotConnectedException>(() => RestWebService.GetDataAsync<NagMessageResponse>(closed).GetAwaiter().GetResult());
    }
}
