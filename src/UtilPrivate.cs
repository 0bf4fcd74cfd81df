/*
 * Checks whether a byte array starts with the eight bytes of FileHeaderID. Null or shorter input
 * returns false, and the scan stops at the first differing byte.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// 公開用Util
/// </summary>
public class UtilPrivate
{
    /// <summary>
    /// MIDIの「MThd\0\0\0\6」で始まるファイルのチェック
    /// </summary>
    static readonly byte[] FileHeaderID = new byte[] { 0x4D, 0x54, 0x68, 0x64 ,0x00 ,0x00 ,0x00 ,0x06 };
    public static bool VerifyMidiFileType(byte[] bytes)
    {
        if (null == bytes)
        {
            return false;
        }

        // The length check keeps the loop's indexing inside the array.
        if (bytes.Length < UtilPrivate.FileHeaderID.Length)
        {
            return false;
        }

        for (int i=0; i< UtilPrivate.FileHeaderID.Length; i++)
        {
            if (bytes[i] != UtilPrivate.FileHeaderID[i])
            {
                return false;
            }
        }
        return true;
    }
}
