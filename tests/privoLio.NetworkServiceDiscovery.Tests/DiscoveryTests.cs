using privoLio.NetworkServiceDiscovery;

namespace privoLio.NetworkServiceDiscovery.Tests;

public class DiscoveryTests
{
    [Fact]
    public async Task ObserverFindsTheAdvertisedService()
    {
        const string service = "_cdx_ai_test._https._tcp";
        string instance = System.Net.Dns.GetHostName() + "_privoLio_AI_Service";
        var found = new TaskCompletionSource<ServiceFoundEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);

        using var advertiser = new ServiceAdvertiser(service, instance, 24567);
        using var observer = new ServiceObserver(service, instance);
        observer.ServiceFound += (_, e) => found.TrySetResult(e);
        advertiser.Start();
        observer.Start();

        var done = await Task.WhenAny(found.Task, Task.Delay(TimeSpan.FromSeconds(20)));
        Assert.True(done == found.Task, "no mDNS answer within 20 s");
        Assert.Equal(24567, (await found.Task).Port);
    }

    [Fact]
    public void AdvertiserRejectsPrivilegedPorts()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new ServiceAdvertiser("_x._tcp", "i", 80));
    }
}
