/*
 * Tests the mDNS discovery pair. An observer should find an advertiser on the same service type.
 * An observer should take its address from the A record of the host an SRV answer names. The
 * advertiser should refuse port 80. Each test uses its own service type, so answers sent by one
 * test do not match observers in another.
 */
using System.Net;
using Makaretu.Dns;
using privoLio.NetworkServiceDiscovery;

namespace privoLio.NetworkServiceDiscovery.Tests;

public class DiscoveryTests
{
    [Fact]
    public async Task ObserverFindsTheAdvertisedService()
    {
        const string service = "_cdx_ai_test._https._tcp";
        string instance = System.Net.Dns.GetHostName() + "_privoLio_AI_Service";
        // Continuations run asynchronously, so the awaiting test code does not run inline inside
        // the observer's ServiceFound handler.
        var found = new TaskCompletionSource<ServiceFoundEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);

        using var advertiser = new ServiceAdvertiser(service, instance, 24567);
        using var observer = new ServiceObserver(service, instance);
        observer.ServiceFound += (_, e) => found.TrySetResult(e);
        advertiser.Start();
        observer.Start();

        // WhenAny completes with whichever task finishes first. If the 20-second delay wins, the
        // assertion below fails with the message.
        var done = await Task.WhenAny(found.Task, Task.Delay(TimeSpan.FromSeconds(20)));
        Assert.True(done == found.Task, "no mDNS answer within 20 s");
        Assert.Equal(24567, (await found.Task).Port);
    }

    [Fact]
    public async Task ObserverTakesTheAddressOfTheHostTheSrvAnswerNames()
    {
        const string service = "_cdx_ai_srv._https._tcp";
        const string instance = "box_privoLio_AI_Service";
        var anyFound = new List<ServiceFoundEventArgs>();
        var instanceFound = new List<ServiceFoundEventArgs>();
        // One observer matches any instance of the type and the other only this instance; each
        // must report exactly one hit.
        using var anyObserver = new ServiceObserver(service);
        using var instanceObserver = new ServiceObserver(service, instance);
        anyObserver.ServiceFound += (_, e) => { lock (anyFound) anyFound.Add(e); };
        instanceObserver.ServiceFound += (_, e) => { lock (instanceFound) instanceFound.Add(e); };
        anyObserver.Start();
        instanceObserver.Start();

        // The instance lives on a host whose name is not the instance's; another device answers too.
        var answer = new Message { QR = true, AA = true };
        answer.Answers.Add(new SRVRecord { Name = $"{instance}.{service}.local", Target = "scanner-7.local", Port = 24568 });
        // This A record belongs to another device and must be ignored. Only the record named like
        // the SRV target, scanner-7.local, supplies the address.
        answer.Answers.Add(new ARecord { Name = "printer.local", Address = IPAddress.Parse("127.0.0.2") });
        answer.Answers.Add(new ARecord { Name = "scanner-7.local", Address = IPAddress.Loopback });
        using var responder = new MulticastService();
        responder.Start();
        // The pause lets the observers start listening before the answer goes out; the later
        // 2-second wait gives them time to handle it.
        await Task.Delay(500);
        responder.SendAnswer(answer);
        await Task.Delay(2000);

        foreach (var found in new[] { anyFound, instanceFound })
        {
            lock (found)
            {
                // Assert.Single fails if the observer raised no event or raised it more than once
                // for the one answer.
                var single = Assert.Single(found);
                Assert.Equal(IPAddress.Loopback, single.IPAddress);
                Assert.Equal(24568, single.Port);
            }
        }
    }

    [Fact]
    public void AdvertiserRejectsPrivilegedPorts()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new ServiceAdvertiser("_x._tcp", "i", 80));
    }
}
