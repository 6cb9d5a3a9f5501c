/*
 * Gives the game one platform-neutral entry point for the native SDK. Each Bugo method checks
 * Application.platform and forwards to BugoAndroid or BugoiOS, and only logs on any other
 * platform. BugoAndroid holds one Java object, created by Init, and turns every request into a
 * static Java call. Until Init has run that object is null and every Android call quietly does
 * nothing, so Init must come first. Callbacks do not cross the bridge as delegates: only the
 * receiving GameObject's name and the callback method's name are passed, so the native side has to
 * reply by those names.
 */
using UnityEngine;
namespace BugoSDK
{
    public class BugoAndroid
    {
        /// <summary>
        /// Created once by the first Init and shared by all calls after it.
        /// </summary>
        private static AndroidJavaObject _javaObject;

        public static void Init(MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            if (_javaObject == null)
            {
                // Init is the only place the Java object is created; calling Init again only
                // registers the callback again.
                _javaObject = new AndroidJavaObject("com.zenvalor.bugo.sdk.open.BugoUnityAdapter");
            }
            Call("registerCallback", obj, callbackMethod);
        }

        public static void Login(MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            Call("login", obj, callbackMethod);
        }

        public static void Auth(int type, MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            Call("auth", type, obj, callbackMethod);
        }

        public static void Show()
        {
            Call("show");
        }

        public static void ShowMarket()
        {
            Call("showMarket");
        }

        public static void Rate()
        {
            Call("rate");
        }

        public static void Log(string log)
        {
            // Log reuses the generic "call" entry point with the operation "app_log" and the JSON
            // text as data.
            Call("call", "app_log", log);
        }

        public static void ParentalLock(MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            Call("parentalLock", obj, callbackMethod);
        }

        /// <summary>
        /// Public so that Bugo.CallShowAdapter can call any Java static method by name; it does
        /// nothing before Init.
        /// </summary>
        public static void Call(string methodName)
        {
            if (_javaObject != null)
            {

                _javaObject.CallStatic(methodName);
            }
        }
        /// <summary>
        /// Skips the call when the object, component or callback is null, so a missing argument is
        /// silently dropped.
        /// </summary>
        private static void Call(string methodName, MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            if (_javaObject != null && obj != null && callbackMethod != null)
            {
                GameObject gobj = obj.gameObject;
                if (gobj != null)
                {
                    // Only names travel to Java: the GameObject's name and the callback method's
                    // name, so the callback should be a named method on a component of that
                    // GameObject and the GameObject's name should identify it.
                    _javaObject.CallStatic(methodName, gobj.name, callbackMethod.Method.Name);
                }
            }
        }

        private static void Call(string methodName, string operation, string data)
        {
            if (_javaObject != null && data != null)
            {
                // The Java "call" method takes four arguments; the last two are passed as null.
                _javaObject.CallStatic(methodName, operation, data, null, null);
            }
        }

        private static void Call(string methodName, int intValue, MonoBehaviour obj, Bugo.Callback callbackMethod)
        {
            if (_javaObject != null && obj != null && callbackMethod != null)
            {
                GameObject gobj = obj.gameObject;
                if (gobj != null)
                {
                    _javaObject.CallStatic(methodName, intValue, gobj.name, callbackMethod.Method.Name);
                }
            }
        }
    }

    public class Bugo
    {
        /// <summary>
        /// All native replies arrive as a single string, which the callers parse as JSON.
        /// </summary>
        public delegate void Callback(string s);

        public static void Init(MonoBehaviour obj, Callback callbackMethod)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Init(obj, callbackMethod);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Init(obj, callbackMethod);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void Login(MonoBehaviour obj, Callback callbackMethod)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Login(obj, callbackMethod);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Login(obj, callbackMethod);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void Auth(int type, MonoBehaviour obj, Callback callbackMethod)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Auth(type, obj, callbackMethod);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Auth(type, obj, callbackMethod);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void Log(object data)
        {
            // Log sends the JSON text, not the object; null becomes "[]" through ToJson.
            string dataJson = ToJson(data);
            Debug.Log("call bugo.log: " + dataJson);
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Log(dataJson);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Log(dataJson);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        /// <summary>
        /// showArgs is used directly as the native method name; BugoGlobal's icon buttons pass the
        /// method names read from their config.
        /// </summary>
        public static void CallShowAdapter(string showArgs)
        {
            Debug.Log("call " + showArgs);
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Call(showArgs);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Call(showArgs);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void Show()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Show();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Show();
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void ShowMarket()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.ShowMarket();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.ShowMarket();
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void Rate()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.Rate();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.Rate();
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static void ParentalLock(MonoBehaviour obj, Callback callbackMethod)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                BugoAndroid.ParentalLock(obj, callbackMethod);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BugoiOS.ParentalLock(obj, callbackMethod);
            }
            else
            {
                Debug.Log("Unsupported platform!");
            }
        }

        public static string ToJson(object jsonObject)
        {
            // null is sent as "[]" rather than passed to JsonUtility.
            if (jsonObject == null)
            {
                return "[]";
            }
            return JsonUtility.ToJson(jsonObject);
        }
    }
}
