/*
 * Binds a Lua script to a GameObject's lifecycle. Awake builds a private environment that falls
 * back to Lua globals, sets self and each injected GameObject by name, runs the script from the
 * behaviour asset folder, looks up its lifecycle functions and calls awake at once. Unity's
 * OnEnable, Start, Update, OnDisable and OnDestroy then forward to whichever of those functions
 * the script defined.
 */
using System;
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]
public class LuaBehaviour : MonoBehaviour
{
    public string luaPath;
    public Injection[] injections;

    [Serializable]
    public class Injection
    {
        public string name;
        public GameObject value;
    }

    Action luaOnEnable;
    Action luaStart;
    Action luaUpdate;
    Action luaOnDisable;
    Action luaOnDestroy;
    LuaTable luaEnv;

    void Awake()
    {
        luaEnv = LuaApp.instance.lua.NewTable();
        LuaTable luaMetatable = LuaApp.instance.lua.NewTable();
        luaMetatable.Set("__index", LuaApp.instance.lua.Global);
        luaEnv.SetMetaTable(luaMetatable);
        luaMetatable.Dispose();
        luaEnv.Set("self", this);
        foreach (Injection injection in injections)
        {
            luaEnv.Set(injection.name, injection.value);
        }
        LuaApp.instance.lua.DoString(AssetManager.GetLua("behaviour/" + luaPath), luaPath, luaEnv);
        Action luaAwake = luaEnv.Get<Action>("awake");
        luaEnv.Get("onenable", out luaOnEnable);
        luaEnv.Get("ondisable", out luaOnDisable);
        luaEnv.Get("start", out luaStart);
        luaEnv.Get("update", out luaUpdate);
        luaEnv.Get("ondestroy", out luaOnDestroy);
        // awake runs only after every hook has been fetched, so it follows the script body and
        // comes before Unity's first OnEnable.
        if (luaAwake != null)
        {
            luaAwake();
        }
    }
    void OnEnable()
    {
    if (luaOnEnable != null)
        {
            luaOnEnable();
        }
    }
    void Start()
    {
        if (luaStart != null)
        {
            luaStart();
        }
    }
    void Update()
    {
        if (luaUpdate != null)
        {
            luaUpdate();
        }
    }
    void OnDisable()
    {
    if (luaOnDisable != null)
        {
            luaOnDisable();
        }
    }
    void OnDestroy()
    {
        // ondestroy still sees its environment, because luaEnv is disposed only afterwards.
        if (luaOnDestroy != null)
        {
            luaOnDestroy();
        }
        injections = null;
        luaStart = null;
        luaUpdate = null;
        luaOnDestroy = null;
        luaEnv.Dispose();
    }
}
