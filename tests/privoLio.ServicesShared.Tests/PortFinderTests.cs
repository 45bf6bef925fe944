/*
 * Tests PortFinder.GetFreePort for each PortConfiguration mode. "Dynamic" picks a new free port
 * and writes it into ChosenPort. "hybrid" keeps a nonzero ChosenPort. "hybrid" with ChosenPort 0
 * skips a port that is already bound.
 */
using System.Net;
using System.Net.Sockets;
using privoLio.ServicesShared;

namespace privoLio.ServicesShared.Tests;

public class PortFinderTests
{
    [Fact]
    public void DynamicModeFindsAFreePortAndStoresIt()
    {
        var config = new PortConfiguration { Modus = "Dynamic", ChosenPort = 20999 };

        int port = new PortFinder(config).GetFreePort();

        Assert.NotEqual(20999, port);
        Assert.Equal(port, config.ChosenPort);
        // Binding and releasing a listener on the returned port shows it was actually free.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        listener.Stop();
    }

    [Fact]
    public void HybridModeKeepsTheChosenPort()
    {
        var config = new PortConfiguration { Modus = "hybrid", ChosenPort = 20777 };
        Assert.Equal(20777, new PortFinder(config).GetFreePort());
    }

    [Fact]
    public void HybridModeWithoutChosenPortSkipsPortsInUse()
    {
        var config = new PortConfiguration { Modus = "hybrid", ChosenPort = 0 };
        // A separate finder picks the first free port, and the listener then holds it. The finder
        // under test must return a higher port and store it.
        int first = new PortFinder(new PortConfiguration { Modus = "hybrid" }).GetFreePort();
        var listener = new TcpListener(IPAddress.Any, first);
        listener.Start();
        try
        {
            int port = new PortFinder(config).GetFreePort();
            Assert.True(port > first);
            Assert.Equal(port, config.ChosenPort);
        }
        finally
        {
            listener.Stop();
        }
    }
}
