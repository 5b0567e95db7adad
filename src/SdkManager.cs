/*
 * Bridges the game and the native Android SDK. Each outbound call opens the SDK's Java class
 * through AndroidJavaClass, calls one static method and disposes the wrapper; on other platforms
 * it does nothing, and the getters return an empty string or false. Inbound messages reach
 * Callback, which LuaApp.OnSdk calls, and pass to the single listener delegate.
 */
using System;
using UnityEngine;

public static class SdkManager
{
    public static Action<string> listener;
    public static void Callback(string message) 
    {
        // With no listener set, the message is dropped.
        if(listener == null) 
        {
            return;
        }
        listener(message);
    }

    public static void Event(string code, string name, string payload)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // The using block disposes the Java class reference right after the call.
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) class0.CallStatic("event", code, name, payload);
        }
    }

    public static string GetChannel()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Returning inside using still disposes the wrapper after the value is read.
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) return class0.CallStatic<string>("getChannel");
        }
        // Non-Android platforms get an empty string rather than null.
        return "";
    }
    public static string GetDeviceInfo()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) return class0.CallStatic<string>("getDeviceInfo");
        }
        return "";
    }

    public static void Guest()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) class0.CallStatic("guest");
        }
    }

    public static void Wechat()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) class0.CallStatic("wechat");
        }
    }
    public static bool IsEmulator()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Reports false on every platform except Android.
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) return class0.CallStatic<bool>("isEmulator");
        }
        return false;
    }
    public static void LoadAd(string position)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // position is passed through unchanged; LoadAd and PollAd differ only in the Java
            // method they call.
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) class0.CallStatic("loadAd", position);
        }
    }
    public static void PollAd(string position)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass class0 = new AndroidJavaClass("com.welvelio.mmllk.GameSdk")) class0.CallStatic("pollAd", position);
        }
    }
}
