/*
 * Drives the device service through Scene: each test starts with machine A tracked on path Speed
 * and records connection, playback and data events as strings in one list. The assertions check
 * which values reach the machines' components and the order of those events.
 */
using iFactory.Device;
using iFactory.Entities;
using Xunit;

// One class, so that the tests, which share DI, run in turn.
public class DeviceServiceTests
{
    private readonly Scene _scene = new();
    private readonly List<string> _events = new();
    private readonly IDeviceService _service;
    private readonly DeviceValueComponent _a;

    public DeviceServiceTests()
    {
        _a = _scene.AddMachine("A", "Speed");
        _service = _scene.Start(_events.Add);
        _service.OnDateUpdated += _events.Add;
    }

    /// <summary>
    /// The triple-dollar raw string makes {{{id}}} and {{{speed}}} interpolations while single
    /// braces stay literal JSON, so Message("A", 1) gives an object keyed "A" holding a
    /// LastUpdateTime text and "Speed":1.
    /// </summary>
    private static string Message(string id, int speed) => $$$"""{"{{{id}}}":{"LastUpdateTime":"2026-12-13 10:00:00:123","Speed":{{{speed}}}}}""";

    [Fact]
    public void WritesMessagesAndDisconnectsASecondAfterTheLast()
    {
        var added = _scene.AddMachine("B", "Speed");
        // [..^1] drops A's closing brace and [1..] drops B's opening one, so the comma joins them
        // into one object with keys A and B.
        var message = Message("A", 1)[..^1] + "," + Message("B", 2)[1..];
        _service.ApplyJson(message);
        _scene.Host.SendMessage("Update");
        // The count of 3 is the start-up disconnect, the connect and the message, in the order
        // that the next assertion lists.
        Assert.Equal(("1", "2", 3, new DateTime(2026, 12, 13, 10, 0, 0, 123)), (_a.Value, added.Value, _events.Count, _a.LastUpdateTime));
        // Waiting past one second is expected to make the next Update report a disconnect, and the
        // second Update to add none.
        Thread.Sleep(1100);
        _scene.Host.SendMessage("Update");
        _scene.Host.SendMessage("Update");
        Assert.Equal(new[] { "disconnected", "connected", message, "disconnected" }, _events);
    }

    [Fact]
    public void SkipsUntrackedMachinesAndSurvivesBadCalls()
    {
        var log = new StringWriter();
        Console.SetError(log);
        var c = _scene.AddMachine("C", "Speed");
        // Made while a call runs, so dropped; else it is logged.
        _service.OnDateUpdated += _ => _service.ApplyJson("{");
        _service.ApplyJson(Message("A", 2));
        // Last() is C, registered most recently, so C is no longer tracked when its message
        // arrives.
        _scene.Entities.UnRegister(_scene.Entities.Entities.Last());
        _service.ApplyJson(Message("C", 1));
        Assert.Equal((null, "2", ""), (c.Value, _a.Value, log.ToString()));

        // A malformed payload outside a handler is expected to be logged to the redirected
        // Console.Error without stopping later calls.
        _service.ApplyJson("{");
        Assert.NotEqual("", log.ToString());
        _service.ApplyJson(Message("A", 3));
        Assert.Equal("3", _a.Value);

        // Once destroyed, the service is expected to ignore machines added afterwards.
        UnityEngine.Object.Destroy((DeviceService)_service);
        var late = _scene.AddMachine("D", "Speed");
        _service.ApplyJson(Message("D", 4));
        Assert.Null(late.Value);
    }

    [Fact]
    public void PlaybackReplacesLiveWrites()
    {
        // While playback runs, live ApplyJson calls leave A untouched, and each SetPlayback writes
        // straight away, even without a LastUpdateTime.
        _service.SetPlayback(Message("A", 1));
        _service.StartPlayback();
        _service.ApplyJson(Message("A", 2));
        Assert.Null(_a.Value);
        _service.SetPlayback("""{"A":{"Speed":3}}""");
        Assert.Equal("3", _a.Value);
        _service.StopPlayback();
        _service.ApplyJson(Message("A", 4));
        Assert.Equal("4", _a.Value);
        // Only the first five events are compared; the live message during playback still counts
        // as a connect and a data update.
        Assert.Equal(new[] { "disconnected", "playback True", "connected", Message("A", 2), "playback False" }, _events[..5]);
    }
}
