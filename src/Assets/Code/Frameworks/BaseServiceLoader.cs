/*
 * Keeps one loader alive across scenes: the first instance survives scene loads, and any later
 * instance destroys its own GameObject. On Awake it collects the service factories on its
 * children, keyed by the type each one reports. If auto-create is set, it builds every service
 * once. GetService returns a built service by type, or builds it on demand from its factory if
 * none exists yet.
 */
using System;
using System.Collections.Generic;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Frameworks
{
	public class BaseServiceLoader : MonoBehaviour
	{
		private static BaseServiceLoader m_instance;

		private bool m_areServicesLoaded;

		[SerializeField]
		private bool m_autoCreate = true;

		private Dictionary<Type, IServiceFactory<IService>> m_serviceFactories = new Dictionary<Type, IServiceFactory<IService>>();

		private Dictionary<Type, IService> m_createdServices = new Dictionary<Type, IService>();

		private void Awake()
		{
			if (m_instance != null)
			{
				Destroy(gameObject);
				return;
			}
			else
			{
				m_instance = GetComponent<BaseServiceLoader>();
				DontDestroyOnLoad(gameObject);
			}

			var factories = GetComponentsInChildren<IServiceFactory<IService>>();
			foreach (var factory in factories)
			{
				// Two child factories that report the same service type make Dictionary.Add throw,
				// which stops Awake.
				m_serviceFactories.Add(factory.GetServiceType(), factory);
			}

			if (m_autoCreate)
			{
				CreateServices();
			}
		}

		public virtual void CreateServices()
		{
			if (m_areServicesLoaded)
			{
				return;
			}

			foreach (var factory in m_serviceFactories.Values)
			{
				// Services that GetService already built on demand are skipped here, so none are
				// built twice.
				if (!m_createdServices.ContainsKey(factory.GetServiceType()))
				{
					var service = factory.CreateService(this);
					AddService(factory.GetServiceType(), service);
				}
			}

			m_areServicesLoaded = true;
		}

		public T GetService<T>() where T : class
		{
			if (m_createdServices.ContainsKey(typeof(T)))
			{
				// The stored IService is cast with as, so asking for a T that the stored object is
				// not yields null.
				return m_createdServices[typeof(T)] as T;
			}

			Debug.LogWarning("Cound not find service with type - " + typeof(T));
			if (m_serviceFactories.ContainsKey(typeof(T)))
			{
				Debug.LogWarning("Creating Service for type - " + typeof(T));
				var service = m_serviceFactories[typeof(T)].CreateService(this);
				AddService(m_serviceFactories[typeof(T)].GetServiceType(), service);
				return service as T;
			}

			Debug.LogError("Service factory and service not found for type - " + typeof(T));
			return null;
		}

		protected bool AddService(Type key, IService service)
		{
			// This check compares instances, so a factory that returns an already registered
			// object is refused.
			if (m_createdServices.ContainsValue(service))
			{
				Debug.LogWarning("Service already exists");
				return false;
			}

			m_createdServices.Add(key, service);
			return true;
		}
	}
}
