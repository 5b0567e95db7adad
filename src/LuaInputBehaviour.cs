/*
 * Runs a Lua script as a Unity component. Awake builds a per-instance Lua table whose lookups fall
 * back to the global environment. It puts the component and inspector-set GameObjects into that
 * table, runs the script from AssetManager under "behaviour/" in it, and reads handler functions
 * by fixed names. Each lifecycle and pointer or drag callback then forwards to its Lua function
 * when the script defined one. OnDestroy calls the Lua ondestroy handler and then disposes the
 * table.
 */
using System;
using XLua;
using UnityEngine;
using UnityEngine.EventSystems;

[LuaCallCSharp(XLua.GenFlag.No)]
public class LuaInputBehaviour : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler
{
    /// <summary>
    /// Pairs a Lua variable name with a GameObject set in the inspector; each pair becomes a
    /// variable in the script's table.
    /// </summary>
    [Serializable]
    public class Injection
    {
        public string name;
        public GameObject value;
    }

    public string luaPath;
    public Injection[] injections;

    private Action luaOnEnable;
    private Action luaStart;
    private Action luaUpdate;
    private Action luaOnDisable;
    private Action luaOnDestroy;

    private Action<PointerEventData> luaOnClickDown;
    private Action<PointerEventData> luaOnDragBegin;
    private Action<PointerEventData> luaOnDragMove;
    private Action<PointerEventData> luaOnDragEnd;
    private Action<PointerEventData> luaOnClickUp;

    private XLua.LuaTable luaEnv;

    void Awake()
    {
        // A separate table per component keeps each script's top-level names apart from other
        // instances, while __index on the global table still lets it read globals.
        luaEnv = LuaApp.instance.lua.NewTable();

        XLua.LuaTable meta = LuaApp.instance.lua.NewTable();
        meta.Set("__index", LuaApp.instance.lua.Global);
        luaEnv.SetMetaTable(meta);
        // Disposing only drops the C# handle; the metatable stays attached to luaEnv.
        meta.Dispose();

        luaEnv.Set("self", this);
        // Injected names are set after "self", so an injection with the same name replaces it, and
        // a later duplicate name replaces an earlier one.
        foreach (var injection in injections)
        {
            luaEnv.Set(injection.name, injection.value);
        }

        var text = AssetManager.GetLua("behaviour/" + luaPath);
        // luaPath is the chunk name seen in Lua error messages; passing luaEnv makes the script's
        // top-level functions land in that table.
        LuaApp.instance.lua.DoString(text, luaPath, luaEnv);

        // Get yields null for names the script did not define, which is why every callback checks
        // for null; awake is kept local because it runs only once.
        var luaAwake = luaEnv.Get<Action>("awake");
        luaEnv.Get("onenable", out luaOnEnable);
        luaEnv.Get("ondisable", out luaOnDisable);
        luaEnv.Get("start", out luaStart);
        luaEnv.Get("update", out luaUpdate);
        luaEnv.Get("ondestroy", out luaOnDestroy);

        luaEnv.Get("onclickdown", out luaOnClickDown);
        luaEnv.Get("onclickup", out luaOnClickUp);
        luaEnv.Get("ondragbegin", out luaOnDragBegin);
        luaEnv.Get("ondragmove", out luaOnDragMove);
        luaEnv.Get("ondragend", out luaOnDragEnd);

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

    /// <summary>
    /// The EventSystem calls these pointer and drag handlers, and each passes the event data
    /// unchanged to its Lua function.
    /// </summary>
    public void OnPointerDown(PointerEventData data)
    {
        if (luaOnClickDown != null)
        {
            this.luaOnClickDown(data);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (luaOnClickUp != null)
        {
            this.luaOnClickUp(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (luaOnDragBegin != null)
        {
            this.luaOnDragBegin(data);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (luaOnDragMove != null)
        {
            this.luaOnDragMove(data);
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (luaOnDragEnd != null)
        {
            this.luaOnDragEnd(data);
        }
    }
}
