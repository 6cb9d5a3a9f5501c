/*
 * Holds the native auth reply parsed from JSON; only a result of 0 counts as premium.
 */
using System;
using UnityEngine;

namespace BugoSDK
{
    [Serializable]
    public class BugoAuthResult
    {
        /// <summary>
        /// Keeps -1 when the JSON has no "result" field, which IsPremium treats as not premium.
        /// </summary>
        public int result = -1;

        public static BugoAuthResult CreateFromJson(string jsonStr)
        {
            return JsonUtility.FromJson<BugoAuthResult>(jsonStr);
        }

        public bool IsPremium()
        {
            return result == 0;
        }
    }
}
