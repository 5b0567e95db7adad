/*
 * Runs a Lua script in its own environment table, with self and each injected GameObject set by
 * name, and forwards app background and foreground changes to the script's onapplicationback and
 * onapplicationfront functions. Pause and focus changes both call the handlers, so one switch to
 * the background can call a handler twice.
 */
using System;
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class ApplicationBehaviour : MonoBehaviour
{
    public string luaPath;
    public Injection[] injections;

    [Serializable]
    public class Injection
    {
        public string name;
        public GameObject value;
    }

    Action applicationBack;
    Action applicationFront;
    LuaTable luaEnv;

    void Awake()
    {
        luaEnv = LuaApp.instance.lua.NewTable();
        LuaTable luaMetatable = LuaApp.instance.lua.NewTable();
        // Names the script does not set fall through __index to Lua globals, while the script's
        // own top-level assignments land in luaEnv.
        luaMetatable.Set("__index", LuaApp.instance.lua.Global);
        luaEnv.SetMetaTable(luaMetatable);
        // Disposing releases only the C# reference; the Lua metatable stays attached to luaEnv.
        luaMetatable.Dispose();
        luaEnv.Set("self", this);
        foreach (Injection injection in injections)
        {
            luaEnv.Set(injection.name, injection.value);
        }
        LuaApp.instance.lua.DoString(AssetManager.GetLua("behaviour/" + luaPath), luaPath, luaEnv);
        luaEnv.Get("onapplicationback", out applicationBack);
        luaEnv.Get("onapplicationfront", out applicationFront);
    }
    void OnApplicationPause(bool focus)
    {
        // The parameter carries the pause state: true means paused, so the back handler runs.
        if (focus)
        {
            if (applicationBack != null)
            {
                applicationBack();
            }
        }
        else
        {
            if (applicationFront != null)
            {
                applicationFront();
            }
        }
    }
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            if (applicationBack != null)
            {
                applicationBack();
            }
        }
        else
        {
            if (applicationFront != null)
            {
                applicationFront();
            }
        }
    }
    void OnDestroy()
    {
        injections = null;
        applicationBack = null;
        applicationFront = null;
        luaEnv.Dispose();
    }
}
