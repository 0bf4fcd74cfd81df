/*
 * Static helpers for paths, Unix times, hashing, colors, short number and time strings, shuffling
 * and screenshots; the only state is the fixed UTC epoch.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Util
{
    public enum HashType
    {
        MD5,
        SHA1,
        SHA256,
    }

    static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// 저장 폴더 경로 ('/'로 끝난다)
    /// </summary>
    public static string GetDocumentsPath()
    {
        // TrimEnd stops a path that already ends in '/' from getting a second one.
        return Application.persistentDataPath.TrimEnd('/') + "/";
    }

    public static double ConvertToUnixTimestamp(DateTime date)
    {
        // The date is turned to UTC first, so the result does not depend on the time zone.
        return (date.ToUniversalTime() - EPOCH).TotalSeconds;
    }

    public static DateTime ConvertFromUnixTimestamp(double timestamp)
    {
        // The result is UTC; use LocalDateString or ToLocalTime to show it.
        return EPOCH.AddSeconds(timestamp);
    }

    public static string LocalDateString(DateTime date)
    {
        return date.ToLocalTime().ToString("yyyy-MM-dd");
    }

    public static string GetHashString(HashType hashType, byte[] bytes)
    {
        HashAlgorithm algorithm = (HashType.SHA1 == hashType) ? (HashAlgorithm)SHA1.Create()
                                : (HashType.SHA256 == hashType) ? (HashAlgorithm)SHA256.Create()
                                : MD5.Create();
        using (algorithm)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in algorithm.ComputeHash(bytes))
            {
                // Lowercase hex, two characters per byte: 32 characters for MD5, 40 for SHA1 and
                // 64 for SHA256.
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// 0xRRGGBBAA 값을 색으로 바꾼다.
    /// </summary>
    public static Color ColorHex(ulong rgba)
    {
        // Example: 0xFF0000FF gives opaque red; any bits above the low 32 are dropped.
        return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
    }

    /// <summary>
    /// 초를 "분:초"로 (예: 125 → "2:05")
    /// </summary>
    public static string SecondToTimeString(int seconds)
    {
        // Negative seconds show as 0:00.
        seconds = Math.Max(0, seconds);
        return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    /// <summary>
    /// 숫자를 세 자리 이내로 (예: 999 → "999", 1234 → "1.2K", 56789 → "56K", 1234567 → "1.2M")
    /// </summary>
    public static string To3DigitString(long value)
    {
        if (1000 > value)
        {
            return value.ToString();
        }
        if (1000000 > value)
        {
            // Example: 1234 becomes 12 / 10f = 1.2K, while 56789 becomes 56K, truncated rather
            // than rounded; negative values print unchanged.
            return (10000 > value) ? (value / 100 / 10f).ToString("0.#") + "K" : (value / 1000).ToString() + "K";
        }
        return (10000000 > value) ? (value / 100000 / 10f).ToString("0.#") + "M" : (value / 1000000).ToString() + "M";
    }

    public static List<T> ShuffleList<T>(List<T> list)
    {
        List<T> result = new List<T>(list);
        // A Fisher-Yates shuffle on a copy, which leaves the input list unchanged.
        for (int i = result.Count - 1; 0 < i; i--)
        {
            // Range with ints excludes its upper bound, so using i + 1 lets an element stay in
            // place.
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = result[i];
            result[i] = result[j];
            result[j] = temp;
        }
        return result;
    }

    /// <summary>
    /// 카메라가 보는 화면을 화면 크기의 텍스쳐로 찍는다.
    /// </summary>
    public static Texture2D TakeScreenShot(Camera camera)
    {
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // This reads from the current render target, so the frame must already be drawn when it
        // runs.
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        return texture;
    }
}
