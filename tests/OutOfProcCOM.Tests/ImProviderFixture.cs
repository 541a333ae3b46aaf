using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Office.Uc;
using Xunit;

namespace OutOfProcCOM.Tests;

/// <summary>
/// The server keeps one connection per process, so every test that reaches the IM app sits here.
/// </summary>
[CollectionDefinition("IM app")]
public class ImAppCollection : ICollectionFixture<ImProviderFixture>
{
}

/// <summary>
/// Runs the IM app's stand-in as a child process on a loopback port of its own, and points the
/// server at it before anything connects.
/// </summary>
public sealed class ImProviderFixture : IDisposable
{
    private readonly int _port;
    private readonly List<string> _output = new List<string>();
    private Process _process;

    public ImProviderFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Contract.WebSocketUri.Value = $"ws://localhost:{_port}/im-provider";
        Start();
    }

    private void Start()
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ImProvider.dll"));
        startInfo.ArgumentList.Add(_port.ToString());
        _process = Process.Start(startInfo);
        _process.OutputDataReceived += (sender, e) =>
        {
            if (e.Data != null)
            {
                lock (_output)
                {
                    _output.Add(e.Data);
                }
            }
        };
        _process.BeginOutputReadLine();
        WaitForOutput("listening on");
    }

    public void Restart()
    {
        _process.Kill();
        _process.WaitForExit();
        Start();
    }

    /// <summary>
    /// Types a line into the stand-in, as its user would to push a presence change.
    /// </summary>
    public void Type(string line)
    {
        _process.StandardInput.WriteLine(line);
        WaitForOutput("pushed");
    }

    /// <summary>
    /// Waits for, and takes, the first line of the stand-in's output that contains the text.
    /// </summary>
    public void WaitForOutput(string text)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(20))
        {
            lock (_output)
            {
                int index = _output.FindIndex(line => line.Contains(text));
                if (index >= 0)
                {
                    _output.RemoveAt(index);
                    return;
                }
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException($"The IM app's stand-in never printed \"{text}\"");
    }

    /// <summary>
    /// Office's way in: the client interface from ExeServer, once its identity has arrived.
    /// </summary>
    public static LyncClient NewClient()
    {
        var client = (LyncClient)new ExeServer().GetInterface("7.0.0", OIInterface.OI_INTERFACE_CLIENT);
        Assert.True(SpinWait.SpinUntil(() => client.Self != null, TimeSpan.FromSeconds(20)), "no reply to \"myself\"");
        return client;
    }

    /// <summary>
    /// Collects the changed types of each OnContactInformationChanged the contact raises.
    /// </summary>
    public static BlockingCollection<ContactInformationType[]> RecordChanges(Contact contact)
    {
        var changes = new BlockingCollection<ContactInformationType[]>();
        contact.OnContactInformationChanged += (source, eventData) => changes.Add(eventData.ChangedContactInformation);
        return changes;
    }

    public static ContactInformationType[] NextChange(BlockingCollection<ContactInformationType[]> changes)
    {
        Assert.True(changes.TryTake(out var changed, TimeSpan.FromSeconds(20)), "no OnContactInformationChanged");
        return changed;
    }

    public void Dispose()
    {
        _process.Kill();
    }
}
