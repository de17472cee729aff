/*
 * Holds a machine's id, which is set only through the serialized private field and read through
 * the interface.
 */
using UnityEngine;
namespace iFactory.Entities
{
    public interface IDeviceIdComponent
    {
        string Id { get; }
    }

    public class DeviceIdComponent : MonoBehaviour, IDeviceIdComponent
    {
        [SerializeField] private string id;

        public string Id => id;
    }
}
