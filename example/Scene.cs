/*
 * Builds machines by hand: an id component and an Entity on one GameObject, the value component on
 * a child, each registered with one shared EntitiesService. Start hands that registry to a
 * DeviceService, runs its OnEnable, hooks the log handlers, and only then runs its Start, so
 * events raised during start-up are logged.
 */
using System.Reflection;
using BITKit;
using BITKit.Entities;
using iFactory.Device;
using iFactory.Entities;
using UnityEngine;

// Plays the Unity host: builds machines and the device service, fields set as Unity's loader would.
public class Scene
{
    public EntitiesService Entities { get; } = new();
    public GameObject Host { get; } = new();

    public DeviceValueComponent AddMachine(string id, string path)
    {
        var machine = new GameObject();
        Load(machine.AddComponent<DeviceIdComponent>(), "id", id);
        var value = new GameObject(machine).AddComponent<DeviceValueComponent>();
        Load(value, "path", path);
        Entities.Register(machine.AddComponent<Entity>());
        return value;
    }

    public IDeviceService Start(Action<string> log)
    {
        Load(Host.AddComponent<DeviceService>(), "entitiesService", Entities);
        Host.SendMessage("OnEnable");
        // DI.Get throws KeyNotFoundException unless OnEnable registered the service.
        var service = DI.Get<IDeviceService>();
        service.OnConnected += () => log("connected");
        service.OnDisconnected += () => log("disconnected");
        service.OnPlayback += playing => log($"playback {playing}");
        Host.SendMessage("Start");
        return service;
    }

    /// <summary>
    /// GetField finds only non-public instance fields of the runtime type, so a wrong or public
    /// field name yields null and SetValue throws NullReferenceException.
    /// </summary>
    private static void Load(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
