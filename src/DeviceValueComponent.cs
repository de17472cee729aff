/*
 * Holds one tracked value of a machine: Path comes from a serialized field and cannot change,
 * while Value and LastUpdateTime are written by other code and start as null and
 * DateTime.MinValue.
 */
using System;
using UnityEngine;
namespace iFactory.Entities
{
    public interface IDeviceValueComponent
    {
        string Path { get; }
        string Value { get; set; }
        DateTime LastUpdateTime { get; set; }
    }

    public class DeviceValueComponent : MonoBehaviour, IDeviceValueComponent
    {
        [SerializeField] private string path;

        public string Path => path;
        public string Value { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
