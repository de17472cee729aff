/*
 * Maps incoming device JSON messages onto the value components of registered entities. Entities
 * that carry a device id component are indexed by that id, together with every
 * IDeviceValueComponent found in their children. ApplyJson marks the link as alive and, unless
 * playback is on, writes each matching path's value and timestamp. Update drops the alive mark
 * once the timeout interval runs out, and connection changes are forwarded as OnConnected or
 * OnDisconnected. While playback is on, data is applied only through SetPlayback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using BITKit;
using BITKit.Entities;
using iFactory.Entities;
using MackySoft.SerializeReferenceExtensions;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace iFactory.Device
{
    public class DeviceService : MonoBehaviour, IDeviceService
    {
        /// <summary>
        /// Connection handle: ApplyJson adds this service as an element and Update removes it on
        /// timeout, and changes reach OnConnect through the listener added in Start.
        /// </summary>
        private readonly ValidHandle _isConnected = new();
        private readonly IntervalUpdate _timeoutInterval = new(1);
        
        private readonly ConcurrentDictionary<string, IEntity> _entities = new();
        /// <summary>
        /// Per device id, the value components that ApplyJsonInternal writes into.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<IDeviceValueComponent>> _deviceValueComponents = new();
        
        [SerializeField,ReadOnly]private bool isConnected;
        [SerializeReference,SubclassSelector] private IEntitiesService entitiesService;
        private bool _isBusy;

        public bool IsPlayback { get; set; }

        public bool IsConnected => _isConnected.Allow;
        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<string> OnDateUpdated;
        public event Action<bool> OnPlayback;

        private void OnEnable()
        {
            DI.Register<IDeviceService>(this);
        }
        private void Start()
        {
            _isConnected.AddListener(OnConnect);
            // Dispose only unhooks the entity events, and runs when this object is destroyed.
            destroyCancellationToken.Register(Dispose);
            entitiesService.OnAdd += OnAdd;
            entitiesService.OnRemove += OnRemove;

            // Entities that existed before the subscription are indexed here so none is missed.
            foreach (var item in entitiesService.Entities)
            {
                OnAdd(item);
            }

            _isConnected?.Invoke();
        }

        

        private void OnRemove(IEntity entity)
        {
            if(!entity.TryGetComponent<IDeviceIdComponent>(out var deviceIdComponent))return;
            _entities.TryRemove(deviceIdComponent.Id,out _);
            _deviceValueComponents.TryRemove(deviceIdComponent.Id,out _);
        }

        private void OnAdd(IEntity entity)
        {
            if(!entity.TryGetComponent<IDeviceIdComponent>(out var deviceIdComponent))return;

            // For a duplicate id, TryAdd keeps the first entity, while GetOrCreate still appends
            // the components of each later entity to the same list.
            _entities.TryAdd(deviceIdComponent.Id, entity);
            _deviceValueComponents.GetOrCreate(deviceIdComponent.Id).AddRange(entity.As<MonoBehaviour>().GetComponentsInChildren<IDeviceValueComponent>());
        }

        private void Dispose()
        {
            entitiesService.OnAdd -= OnAdd;
            entitiesService.OnRemove -= OnRemove;
        }

        private void OnConnect(bool connected)
        {
            isConnected = connected;

            if (connected)
            {
                OnConnected?.Invoke();
                return;
            }
            
            OnDisconnected?.Invoke();
        }

        public void ApplyJson(string json)
        {
            // A call that arrives while another is still running is dropped, not queued.
            if (_isBusy) return;
            _isBusy=true;
            try
            {
                // Restarting the timeout on every message keeps the connection alive while data
                // flows.
                _timeoutInterval.Reset(false);
                _isConnected.AddElement(this);
                if (!IsPlayback)
                {
                    ApplyJsonInternal(json);
                }
                // Raised even in playback, so listeners still see live data that is not applied.
                OnDateUpdated?.Invoke(json);
                
            }
            catch(Exception x)
            {
                BIT4Log.LogException(x);
            }
            // Cleared after the catch, so a failed message does not leave the service stuck as
            // busy.
            _isBusy = false;
        }

        public void StartPlayback()
        {
            IsPlayback=true;
            OnPlayback?.Invoke(true);
        }

        public void SetPlayback(string json)
        {
            if (IsPlayback)
            {
                ApplyJsonInternal(json);
            }
        }

        public void StopPlayback()
        {
            IsPlayback=false;
            OnPlayback?.Invoke(false);
        }

        private void Update()
        {
            if(_timeoutInterval.AllowUpdateWithoutReset)
            {
                _isConnected.RemoveElement(this);
            }
        }

        private void ApplyJsonInternal(string json)
        {
            // Top-level keys are device ids, and each value is an object with one property per
            // component Path plus an optional LastUpdateTime.
            var message = JObject.Parse(json);
            foreach (var (key,list) in _deviceValueComponents)
            {
                if (message.TryGetValue(key,out var value))
                {
                    // The timestamp must match this exact format, with a colon before the
                    // milliseconds; a missing field falls back to local now, and a malformed one
                    // throws, which ApplyJson catches and SetPlayback does not.
                    var lastUpdateTime = value["LastUpdateTime"] is { } time ? DateTime.ParseExact(time.ToString(), "yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture) : DateTime.Now;
                    JObject obj = value.ToObject<JObject>();
                    foreach (var component in list)
                    {
                        if (obj.TryGetValue(component.Path, out var token))
                        {
                            // The token's text form is stored, so numbers and booleans arrive as
                            // strings.
                            component.Value = token.ToString();
                            component.LastUpdateTime = lastUpdateTime;
                        }
                    }
                }
            }
        }
    }
}
