/*
 * Android implementation of the store interface. Each query method only builds a listener task,
 * and nothing reaches Java until that task's Execute runs. Stop and OnPause call straight into the
 * Java singleton. Start and OnResume return the same start listener type and differ only in its
 * final flag. CallFunction looks up the Java Instance on every call and invokes the named method
 * on it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Store
{
    internal class AndroidInterface : NativeStore.Interface
    {
        public AndroidInterface()
        {
            Active = false;
        }

        public bool Active { get; set; }
        private static AndroidJavaClass m_InAppPurchasing = new AndroidJavaClass("com.SelnoDex.iap.InAppPurchasing");
        private NativeStore.OnStarted m_callback;

        public IStoreTask Start(NativeStore.OnStarted a_callback)
        { 
            return new AndroidStartListener(this, a_callback, false);
        }

        public void Stop()
        {
            CallFunction("Stop");
            Active = false;
        }

        public IStoreTask OnResume(NativeStore.OnStarted a_callback)
        {
            return new AndroidStartListener(this, a_callback, true);
        }

        public void OnPause()
        {
            CallFunction("OnPause");
        }

        public IStoreTask GetCatalog(string[] a_skuList, List<StoreData> a_cachedData, CatalogCallback a_callback)
        {
            return new AndroidCatalog(a_skuList, a_cachedData, a_callback);
        }

        public IStoreTask GetPendingPurchases(PurchaseCallback a_callback)
        {
            return new AndroidPendingPurchases(a_callback);
        }

        public IStoreTask InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback)
        {
            return new AndroidPurchase(a_sku, a_type, a_callback);
        }

        public IStoreTask FulfillPurchase(string a_token, FulfillmentCallback a_callback)
        {
            return new AndroidFulfillment(a_token, a_callback);
        }

        public static void CallFunction(string a_fn, params object[] a_args)
        {
            using (var m_InAppPurchasing_Instance = m_InAppPurchasing.CallStatic<AndroidJavaObject>("Instance"))
            {
                // Reserves a JNI local reference frame with one slot per argument plus one and
                // pops it after the call, so local references created while marshalling are
                // released. For the three-argument purchase call plus its listener, the capacity
                // is five.
                AndroidJNI.PushLocalFrame(a_args.Length + 1);
                m_InAppPurchasing_Instance.Call(a_fn, a_args);
                AndroidJNI.PopLocalFrame(IntPtr.Zero);
            }
        }
    }
}
