// Stand-in for the BITKit toolkit, which no registry serves: the members this project calls.
using UnityEngine;
namespace BITKit
{
    public class ReadOnlyAttribute : Attribute
    {
    }

    public class ValidHandle
    {
        private readonly HashSet<object> _elements = new();
        private Action<bool> _listeners;

        public bool Allow => _elements.Count > 0;

        public void AddListener(Action<bool> listener) => _listeners += listener;

        public void AddElement(object element)
        {
            if (_elements.Add(element) && _elements.Count == 1) Invoke();
        }

        public void RemoveElement(object element)
        {
            if (_elements.Remove(element) && _elements.Count == 0) Invoke();
        }

        public void Invoke() => _listeners?.Invoke(Allow);
    }

    public class IntervalUpdate
    {
        private readonly double _seconds;
        private DateTime _due;

        public IntervalUpdate(double seconds) => _seconds = seconds;

        public bool AllowUpdateWithoutReset => DateTime.Now >= _due;

        public void Reset(bool immediately) => _due = DateTime.Now.AddSeconds(immediately ? 0 : _seconds);
    }

    public static class DI
    {
        private static readonly Dictionary<Type, object> _services = new();

        public static void Register<T>(T service) => _services[typeof(T)] = service;

        public static T Get<T>() => (T)_services[typeof(T)];
    }

    public static class BIT4Log
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Extensions
    {
        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key) where TValue : new() => self.TryGetValue(key, out var value) ? value : self[key] = new();

        public static T As<T>(this object self) => (T)self;
    }
}
namespace BITKit.Entities
{
    public interface IEntity
    {
        bool TryGetComponent<T>(out T component);
    }

    public class Entity : MonoBehaviour, IEntity
    {
    }

    public interface IEntitiesService
    {
        IEnumerable<IEntity> Entities { get; }
        event Action<IEntity> OnAdd;
        event Action<IEntity> OnRemove;
    }

    public class EntitiesService : IEntitiesService
    {
        private readonly List<IEntity> _entities = new();

        public IEnumerable<IEntity> Entities => _entities;
        public event Action<IEntity> OnAdd;
        public event Action<IEntity> OnRemove;

        public void Register(IEntity entity)
        {
            _entities.Add(entity);
            OnAdd?.Invoke(entity);
        }

        public void UnRegister(IEntity entity)
        {
            if (_entities.Remove(entity)) OnRemove?.Invoke(entity);
        }
    }
}
