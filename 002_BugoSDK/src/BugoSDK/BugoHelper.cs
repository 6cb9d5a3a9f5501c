/*
 * Wraps the native SDK flows of login, auth and parental lock for the rest of the game. Awake
 * stores this component as the static instance and registers OnReceiveBugoMessage with the SDK, so
 * the most recent Awake wins. Each request sets an in-progress flag and schedules a reset after 5
 * seconds; the reply handler clears the flag and cancels the reset, so one request can be pending
 * at a time and a lost reply only blocks retries for 5 seconds. Premium state is kept in a static
 * field whose setter notifies a one-shot callback and a lasting event.
 */
using UnityEngine;

namespace BugoSDK
{
    public class BugoHelper : MonoBehaviour {
        private static BugoHelper _instance;

        public delegate void OnAuthEventHandler(bool isPremium);
        public static event OnAuthEventHandler AuthEvent;
        public static bool _DebugAuthReturn = true;

        private static bool _isLoggedIn = false;
        /// <summary>
        /// Per-instance, unlike _isLoggedIn, so a new instance starts with no login pending.
        /// </summary>
        private bool _isLoginInProgress = false;

        private static bool _isPremiumAccount = false;
        private bool _isAuthInProgress = false;
        private static System.Action<bool> _AuthCallBack;

        private bool _isInParentalLock = false;
        private System.Action<bool> _parentalLockCallback;

        public void Awake()
        {
            _instance = this;
            Bugo.Init(this, OnReceiveBugoMessage);
        }

        /// <summary>
        /// Only code 100 (an auth result) is handled; any other code is logged and ignored.
        /// </summary>
        private void OnReceiveBugoMessage(string message)
        {
            Debug.Log("receive bugo message(Init): " + message);
            BugoEventCode evtCode = BugoEventCode.CreateFromJson(message);
            switch (evtCode.code)
            {
                case 100:
                    BugoEvent<BugoAuthResult> authEvent = BugoEvent<BugoAuthResult>.CreateFromJson(message);

                    // An event with no data leaves the premium state unchanged and fires no
                    // notification.
                    if (authEvent.data != null)
                    {
                        IsPremiumAccount = authEvent.data.IsPremium();
                    }
                    break;
            }
        }        

        #region Login
        public static bool IsLogged
        {
            get { return _isLoggedIn; }
        }

        public static void Login()
        {
            if (!_isLoggedIn)
            {
                // On Android and iOS a native login is sent, the Windows editor is simply marked
                // logged in, and other platforms do nothing.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (_instance != null && !_instance._isLoginInProgress)
                    {
                        Debug.Log("BugoHelper : Login");
                        Bugo.Login(_instance, _instance.OnGetLoginMessage);
                        _instance._isLoginInProgress = true;
                        // Invoke calls by method name, so renaming ResetLoginState would silently
                        // stop the timeout.
                        _instance.Invoke("ResetLoginState", 5.0f);
                    }
                }
                else if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    BugoHelper._isLoggedIn = true;
                }
            }
        }

        public static void Log(object log)
        {
            Bugo.Log(log);
        }

        private void OnGetLoginMessage(string message)
        {
            // 登录结果
            Debug.Log("receive bugo info (login): " + message);

            BugoObject<BugoUser> userObj = BugoObject<BugoUser>.CreateFromJson(message);
            // A failed login leaves _isLoggedIn false, so the next call to ShowSDKUI(true) tries
            // again.
            if (userObj.Success())
            {
                _isLoggedIn = true;
            }
            if (_isLoginInProgress)
            {
                _isLoginInProgress = false;
                CancelInvoke ("ResetLoginState");
            }
        }

        private void ResetLoginState()
        {
            _isLoginInProgress = false;
        }
        #endregion

        #region Auth
        public static bool IsPremiumAccount
        {
            get { return _isPremiumAccount; }
            // Notifies even when the value is unchanged: the registered callback first, then
            // AuthEvent, and then the callback is dropped, so it fires once while AuthEvent
            // subscribers stay.
            set
            {
                _isPremiumAccount = value;
                if (_AuthCallBack != null)
                {
                    _AuthCallBack(_isPremiumAccount);
                }

                if (AuthEvent != null)
                {
                    AuthEvent(_isPremiumAccount);
                }
                RemoveAuthCallBack();
            }
        }

        public static void DebugAuthReturnSet(bool returnValue)
        {
            _DebugAuthReturn = returnValue;
        }

        public static void DebugAuthChange(bool authValue)
        {
            IsPremiumAccount = authValue;
        }

        /// <summary>
        /// Holds one callback; registering again replaces the earlier one.
        /// </summary>
        public static void RegisterAuthCallBack(System.Action<bool> callback)
        {
            _AuthCallBack = callback;
        }

        public static void RemoveAuthCallBack()
        {
            _AuthCallBack = null;
        }

        public static void Auth()
        {
            // As with Login, outside Android and iOS only the Windows editor answers, with
            // _DebugAuthReturn.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (_instance != null && !_instance._isAuthInProgress)
                {
                    Debug.Log("BugoHelper : Login");
                    Bugo.Auth(0, _instance, _instance.OnGetAuthMessage);
                    _instance._isAuthInProgress = true;
                    _instance.Invoke("ResetAuthState", 5.0f);
                }
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                IsPremiumAccount = _DebugAuthReturn;
            }
        }

        private void OnGetAuthMessage(string message)
        {
            Debug.Log("receive bugo info (auth): " + message);
            BugoAuthResult authResult = BugoAuthResult.CreateFromJson(message);
            // Every reply sets the premium state; a reply that cannot be parsed into a result
            // keeps -1 and counts as not premium.
            IsPremiumAccount = authResult.IsPremium();
            if (_isAuthInProgress)
            {
                _isAuthInProgress = false;
                CancelInvoke("ResetAuthState");
            }
        }

        private void ResetAuthState()
        {
            _isAuthInProgress = false;
        }
        #endregion

        #region Parental Lock

        public static void ParentalLock(System.Action<bool> callback)
        {
            // A request made while one is pending is ignored and its callback is never called.
            if (_instance != null && !_instance._isInParentalLock)
            {
                _instance._parentalLockCallback = callback;
                Bugo.ParentalLock(_instance, _instance.OnGetParentalLockMessage);
                _instance._isInParentalLock = true;
                _instance.Invoke("ResetParentalLockState", 5.0f);
            }
        }

        private void OnGetParentalLockMessage(string message)
        {
            Debug.Log("receive bugo info (parental lock): " + message);
            BugoParentalLockResult parentalLockResult = BugoParentalLockResult.CreateFromJson(message);
            if (_parentalLockCallback != null)
            {
                // The callback gets the parsed Success() value and is cleared, so it runs at most
                // once.
                _parentalLockCallback(parentalLockResult.Success());
                _parentalLockCallback = null;
            }
            if (_isInParentalLock)
            {
                _isInParentalLock = false;
                CancelInvoke("ResetParentalLockState");
            }
        }

        private void ResetParentalLockState()
        {
            _isInParentalLock = false;
        }
        #endregion
    }

}
