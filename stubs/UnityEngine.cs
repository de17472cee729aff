// Stand-in for the Unity engine, which does not run here: the members that this project calls.
using System.Reflection;
namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class SerializeReference : Attribute
    {
    }

    public class Object
    {
        private readonly CancellationTokenSource _destroyed = new();

        public CancellationToken destroyCancellationToken => _destroyed.Token;

        /// <summary>
        /// Unity removes the object; this only cancels destroyCancellationToken and leaves it
        /// attached.
        /// </summary>
        public static void Destroy(Object obj) => obj._destroyed.Cancel();
    }

    public class GameObject
    {
        internal readonly List<MonoBehaviour> Components = new();
        private readonly List<GameObject> _children = new();

        public GameObject(GameObject parent = null) => parent?._children.Add(this);

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        /// <summary>
        /// Unlike Unity, reaches only non-public methods and silently ignores a missing one.
        /// </summary>
        public void SendMessage(string methodName) => Components.ForEach(component => component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null));

        internal IEnumerable<T> GetComponentsInChildren<T>() => Components.OfType<T>().Concat(_children.SelectMany(child => child.GetComponentsInChildren<T>()));
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>().ToArray();

        public bool TryGetComponent<T>(out T component) => (component = gameObject.Components.OfType<T>().FirstOrDefault()) != null;
    }
}
