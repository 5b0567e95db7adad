/*
 * Owns the single LuaEnv and exposes it through instance. On Awake it registers the rapidjson
 * builtin and the asset loader and then requires main. Update ticks Lua, and OnSdk forwards native
 * messages to SdkManager.Callback.
 */
using System;
using SimpleJSON;
using UnityEngine;
using XLua;
using XLua.LuaDLL;

public class LuaApp : MonoBehaviour
{
    public static LuaApp instance { get; private set; }
    public static Action<string, string> sdkHandler;
    public LuaEnv lua { get; private set; }

    JSONNode manifest;
    float luaGcInterval = 1;
    float luaGcTimestamp;

    void Awake()
    {
        instance = this;
        lua = new LuaEnv();
        lua.AddBuildin("rapidjson", Lua.LoadRapidJson);
        lua.AddLoader(AssetManager.LuaLoader);
        luaGcTimestamp = Time.time;
        // The loader has to be added before this require, so main and its dependencies resolve
        // through AssetManager.
        lua.DoString("require('main')");
    }

    void Update()
    {
        if (lua == null)
        {
            return;
        }
        // Tick runs only after more than luaGcInterval seconds, here 1, have passed since the last
        // tick.
        if (Time.time - luaGcTimestamp <= luaGcInterval)
        {
            return;
        }
        lua.Tick();
        luaGcTimestamp = Time.time;
    }

    void OnDestroy()
    {
    }

    public void OnSdk(string message)
    {
        SdkManager.Callback(message);
    }
}
