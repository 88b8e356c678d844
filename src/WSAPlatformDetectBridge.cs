/*
 * Both the getter and the setter of the static IsWindowsPhone property throw an exception, so any
 * read or write fails at run time.
 */
using System;

public class WSAPlatformDetectBridge
{
    public static bool IsWindowsPhone
    {
        get { throw new System.Exception("Deprecated - user Zenlara.WSAHelper.GetDeviceType"); }
        set { throw new System.Exception("Deprecated - user Zenlara.WSAHelper.GetDeviceType"); }
    }

    private static bool HasBeenSetFromNative = false;

    private static bool _IsWindowsPhone = false;
}
