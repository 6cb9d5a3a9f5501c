/*
 * Static helpers: the main orthographic camera's size, cached on first read, the z angle between
 * two points, random bools, signs, ids and lists of distinct values, and a check along the
 * base-type chain.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UsefulFeatures : MonoBehaviour
{
    private static Vector2 cameraSize = Vector2.zero;

    /// <summary>
    /// Computed from the main camera only while the cache is zero; orthographic size 5 at aspect
    /// 16/9 gives 17.78 by 10 world units.
    /// </summary>
    public static Vector2 CameraSize
    {
        get
        {
            if (cameraSize == Vector2.zero)
            {
                float height = Camera.main.orthographicSize * 2;
                float width = height * Camera.main.aspect;
                cameraSize = new Vector2(width, height);
            }
            return cameraSize;
        }
    }

    /// <summary>
    /// Returns degrees from 0 to 360 that turn world up onto the direction from _from to _to; a
    /// direction of (-1,0) gives 90 and (1,0) gives 270.
    /// </summary>
    public static float GetAngle(Vector3 _from, Vector3 _to)
    {
        return Quaternion.FromToRotation(Vector3.up, _to - _from).eulerAngles.z;
    }
    public static bool GenerateRndBool()
    {
        // The integer Range excludes 100, so true comes from 51 to 99, which is 49 of the 100
        // values.
        return UnityEngine.Random.Range(0, 100) > 50;
    }

    /// <summary>
    /// Keeps drawing from from to to-1 until the result differs from prevVal, so the range must
    /// hold some other value.
    /// </summary>
    public static int GenerateRndId(int from, int to, float prevVal)
    {
        int result;
        do
        {
            result = UnityEngine.Random.Range(from, to);
        }
        while (prevVal == result);
        return result;
    }

    /// <summary>
    /// Keeps drawing until count distinct values are held, so count cannot exceed to minus from;
    /// values stay in the order they were drawn.
    /// </summary>
    public static List<int> GenerateRandomList(int from, int to, int count)
    {
        List<int> list = new List<int>();
        do
        {
            int rnd = UnityEngine.Random.Range(from, to);
            bool isOk = true;
            foreach (int item in list)
            {
                if (item == rnd)
                {
                    isOk = false;
                    break;
                }
            }
            if (isOk)
                list.Add(rnd);
        }
        while (list.Count < count);
        return list;
    }

    /// <summary>
    /// Walks up the BaseType chain, so only the type itself or a class ancestor matches, never an
    /// interface.
    /// </summary>
    public static bool IsObjectHasType(Type _typeObj, Type _typeFind)
    {
        do
        {
            if (object.ReferenceEquals(_typeObj, _typeFind))
                return true;
            _typeObj = _typeObj.BaseType;
        }
        while (_typeObj != null);
        return false;
    }

    /// <summary>
    /// Returns -1 for 49 of the 100 values and 1 otherwise.
    /// </summary>
    public static int GetSign()
    {
        return UnityEngine.Random.Range(0, 100) > 50 ? -1 : 1;
    }
}
