/*
 * A singleton MonoBehaviour that opens the store. OpenStore needs the Exchange initialized, then a
 * coroutine waits for the client config. It starts NativeStore, Catalog and Purchasing in that
 * order, asks for the catalog and waits until it loads before IsOpen turns true. Pause and resume
 * go to NativeStore, and quitting stops all three services.
 */
using System.Collections;
using Accounting;
using Newtonsoft.Json;
using Platform.Logging;
using Store;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Store
{
	public class Manager : MonoBehaviour
	{
		private bool m_open;

		#region Singleton
		
		private Factory m_itemFactory;

		public static Factory ItemFactory
		{
			get 
			{
				if(Instance.m_itemFactory == null)
				{
					// Created on first access and kept for the singleton's life.
					Instance.m_itemFactory = Factory.CreateFactory("ItemFactory");
				}
				return Instance.m_itemFactory;
			}
		}
		
		static Manager Instance
		{
			get
			{
				return Singleton<Manager>.Instance();
			}
		}
		#endregion

		#region Lifetime
		public static void OpenStore()
		{
			if (!Exchange.IsInitialized)
			{
				throw new InvalidOperationException("Accounting.Exchange must be initialized first");
			}
			Instance.StartCoroutine(Instance.OpenCR());
		}

		public static bool IsOpen
		{
			get
			{
				return Instance.m_open;
			}
		}

		private IEnumerator OpenCR()
		{
			// Once open, startup is skipped and only the catalog refresh below runs again; m_open
			// stays true during that refresh.
			if (!IsOpen)
			{
				while (!ClientConfig.Instance().IsInitialized)
				{
					yield return null;
				}
				yield return StartCoroutine(NativeStore.Start());
				yield return StartCoroutine(Catalog.Start());
				yield return StartCoroutine(Purchasing.Start());
			}

			// Runs on every OpenStore call, so each call refreshes the catalog for the current
			// login ID.
			Catalog.UpdateFromServer(LoginIDs.CID);

			while (!Catalog.IsCatalogLoaded)
			{
				yield return null;
			}

			m_open = true;
		}

		void Start()
		{
		}

		void OnDestroy()
		{
			Singleton<Manager>.DestroyInstance(this);
		}

		void OnApplicationQuit()
		{
			Singleton<Manager>.OnApplicationQuit();
			Catalog.Stop();
			NativeStore.Stop();
			Purchasing.Stop();

			DestroyImmediate(gameObject);
		}

		#endregion

		void OnApplicationPause(bool pauseStatus)
		{
			if(pauseStatus)
			{
				NativeStore.OnPause();
			}
			else
			{
				NativeStore.OnResume();
			}
		}

		void TestCallback(string testString)
		{
		}
	}
}
