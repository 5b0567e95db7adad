// Stand-in for XLua's ObjectTranslator, ObjectTranslatorPool, Utils and LuaDLL.Lua: what the generated
// wraps in XLua/CSObjectWrap call, working on the live NLua state. A wrapped type's objects are
// userdata with the wrap's metatable; other values go through NLua's own marshalling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using KeraLua;

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        static KeraLua.Lua S(IntPtr L) => KeraLua.Lua.FromIntPtr(L);
        public static int lua_gettop(IntPtr L) => S(L).GetTop();
        public static void lua_pushstring(IntPtr L, string s) => S(L).PushString(s);
        public static void lua_pushboolean(IntPtr L, bool b) => S(L).PushBoolean(b);
        public static void lua_pushuint64(IntPtr L, ulong n) => S(L).PushInteger((long)n);
        public static string lua_tostring(IntPtr L, int index) => S(L).IsNil(index) ? null : S(L).ToString(index, false);

        /// <summary>Raises a Lua error with message: the wrap's trampoline turns these results into error().</summary>
        public static int luaL_error(IntPtr L, string message)
        {
            var s = S(L);
            s.GetGlobal("__xlua_err");
            s.PushString(message);
            // Unlike the native luaL_error, which never returns, this one returns 2, and the error
            // is raised only if the calling function returns that count straight back to the
            // __xlua_tramp wrapper.
            return 2;
        }

        /// <summary>Opens the rapidjson module: encode(value) and decode(text), through System.Text.Json.</summary>
        public static int LoadRapidJson(IntPtr L)
        {
            var s = S(L);
            var translator = ObjectTranslatorPool.Instance.Find(L);
            s.NewTable();
            translator.PushFunction(s, Decode);
            s.SetField(-2, "decode");
            translator.PushFunction(s, Encode);
            s.SetField(-2, "encode");
            return 1;
        }

        static int Decode(IntPtr L)
        {
            var s = S(L);
            try
            {
                using var doc = JsonDocument.Parse(s.ToString(1, false));
                PushJson(s, doc.RootElement);
                return 1;
            }
            catch (Exception e)
            {
                s.PushNil();
                s.PushString(e.Message);
                return 2;
            }
        }

        static void PushJson(KeraLua.Lua s, JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    s.NewTable();
                    foreach (var p in e.EnumerateObject()) { PushJson(s, p.Value); s.SetField(-2, p.Name); }
                    break;
                case JsonValueKind.Array:
                    s.NewTable();
                    long i = 1;
                    foreach (var item in e.EnumerateArray()) { PushJson(s, item); s.RawSetInteger(-2, i++); }
                    break;
                case JsonValueKind.String: s.PushString(e.GetString()); break;
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out var n)) s.PushInteger(n); else s.PushNumber(e.GetDouble());
                    break;
                case JsonValueKind.True: s.PushBoolean(true); break;
                case JsonValueKind.False: s.PushBoolean(false); break;
                // JSON null pushes nil, so object fields holding null vanish from the table, while
                // lua-rapidjson decodes null to its rapidjson.null value.
                default: s.PushNil(); break;
            }
        }

        static int Encode(IntPtr L)
        {
            var s = S(L);
            try
            {
                var buffer = new System.IO.MemoryStream();
                using (var w = new Utf8JsonWriter(buffer)) WriteJson(s, 1, w);
                s.PushString(System.Text.Encoding.UTF8.GetString(buffer.ToArray()));
                return 1;
            }
            catch (Exception e)
            {
                return luaL_error(L, e.Message);
            }
        }

        static void WriteJson(KeraLua.Lua s, int index, Utf8JsonWriter w)
        {
            index = s.AbsIndex(index);
            switch (s.Type(index))
            {
                case LuaType.Table:
                    long length = (long)s.RawLen(index);
                    bool array = length > 0;
                    if (array)
                    {
                        w.WriteStartArray();
                        for (long i = 1; i <= length; i++) { s.RawGetInteger(index, i); WriteJson(s, -1, w); s.Pop(1); }
                        w.WriteEndArray();
                        break;
                    }
                    w.WriteStartObject();
                    s.PushNil();
                    while (s.Next(index))
                    {
                        s.PushCopy(-2);
                        w.WritePropertyName(s.ToString(-1, false));
                        s.Pop(1);
                        WriteJson(s, -1, w);
                        s.Pop(1);
                    }
                    w.WriteEndObject();
                    break;
                case LuaType.Number:
                    if (s.IsInteger(index)) w.WriteNumberValue(s.ToInteger(index)); else w.WriteNumberValue(s.ToNumber(index));
                    break;
                case LuaType.Boolean: w.WriteBooleanValue(s.ToBoolean(index)); break;
                case LuaType.String: w.WriteStringValue(s.ToString(index, false)); break;
                case LuaType.Nil: w.WriteNullValue(); break;
                default: throw new ArgumentException("can't encode a " + s.Type(index));
            }
        }
    }
}

namespace XLua
{
    using LuaDLL;

    public class ObjectTranslatorPool
    {
        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();
        readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();
        ObjectTranslator last;

        internal void Add(IntPtr L, ObjectTranslator translator) { translators[L] = translator; last = translator; }
        internal void Remove(IntPtr L) { translators.Remove(L); if (last != null && last.env.lua.State.Handle == L) last = translators.Values.LastOrDefault(); }

        public ObjectTranslator Find(IntPtr L)
        {
            if (translators.TryGetValue(L, out var t)) return t;
            var main = KeraLua.Lua.FromIntPtr(L).MainThread.Handle;
            return translators.TryGetValue(main, out t) ? t : last;
        }
    }

    public class ObjectTranslator
    {
        internal readonly LuaEnv env;
        readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        readonly Dictionary<Type, string> wrapped = new Dictionary<Type, string>();
        readonly List<KeraLua.LuaFunction> keepAlive = new List<KeraLua.LuaFunction>();
        int nextId;
        const string Marker = "__xlua_wrap";

        internal ObjectTranslator(LuaEnv env)
        {
            this.env = env;
        }

        KeraLua.Lua S(IntPtr L) => KeraLua.Lua.FromIntPtr(L);

        /// <summary>Pushes a C# function as a Lua function whose luaL_error results become Lua errors.</summary>
        internal void PushFunction(KeraLua.Lua s, lua_CSFunction f)
        {
            KeraLua.LuaFunction native = L =>
            {
                try { return f(L); }
                catch (Exception e) { return LuaDLL.Lua.luaL_error(L, "c# exception:" + e.Message); }
            };
            keepAlive.Add(native);
            s.GetGlobal("__xlua_tramp");
            s.PushCFunction(native);
            s.Call(1, 1);
        }

        internal void RegisterType(Type type) => wrapped[type] = "xlua_meta:" + type.FullName;

        internal bool IsWrapped(Type type) => wrapped.ContainsKey(type);

        internal void Release(int id) => objects.Remove(id);

        public void Push(IntPtr L, object o)
        {
            var s = S(L);
            if (o == null) { s.PushNil(); return; }
            if (wrapped.TryGetValue(o.GetType(), out var meta))
            {
                // Each push makes a new userdata with a new id, so pushing one object twice gives
                // two Lua values that are not equal, while XLua reuses a cached userdata for the
                // same object.
                int id = ++nextId;
                objects[id] = o;
                var p = s.NewUserData(4);
                Marshal.WriteInt32(p, id);
                s.GetField(LuaRegistry.Index, meta);
                s.SetMetaTable(-2);
                return;
            }
            env.lua.Push(o);
        }

        public void PushAny(IntPtr L, object o) => Push(L, o);

        int WrappedId(KeraLua.Lua s, int index)
        {
            if (s.Type(index) != LuaType.UserData || !s.GetMetaTable(index)) return 0;
            bool ours = s.GetField(-1, Marker) != LuaType.Nil;
            s.Pop(2);
            return ours ? Marshal.ReadInt32(s.ToUserData(index)) : 0;
        }

        /// <summary>The C# object at index: a wrapped object, or what NLua makes of the value.</summary>
        public object FastGetCSObj(IntPtr L, int index)
        {
            var s = S(L);
            int id = WrappedId(s, index);
            if (id != 0) return objects.TryGetValue(id, out var o) ? o : null;
            s.PushCopy(index);
            return env.lua.Pop();
        }

        public object GetObject(IntPtr L, int index, Type type) => ConvertValue(FastGetCSObj(L, index), type);

        /// <summary>As XLua does: a table becomes an array of the element type, or an object of a class by its fields.</summary>
        object ConvertValue(object value, Type type)
        {
            if (value is NLua.LuaTable table)
            {
                if (type.IsArray)
                {
                    var items = new List<object>();
                    for (long i = 1; table[i] != null; i++) items.Add(ConvertValue(table[i], type.GetElementType()));
                    var array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                if (type.IsClass && type != typeof(object) && !typeof(Delegate).IsAssignableFrom(type) && type != typeof(LuaTable))
                {
                    var instance = Activator.CreateInstance(type);
                    foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        var v = table[f.Name];
                        if (v != null) f.SetValue(instance, ConvertValue(v, f.FieldType));
                    }
                    return instance;
                }
            }
            return env.Convert(value, type);
        }

        public void Get<T>(IntPtr L, int index, out T value) => value = (T)GetObject(L, index, typeof(T));

        public bool Assignable<T>(IntPtr L, int index)
        {
            var s = S(L);
            var type = typeof(T);
            switch (s.Type(index))
            {
                case LuaType.Nil:
                case LuaType.None: return !type.IsValueType;
                case LuaType.Function: return typeof(Delegate).IsAssignableFrom(type);
                case LuaType.Number: return type.IsPrimitive || type.IsEnum;
                case LuaType.String: return type == typeof(string);
                case LuaType.Boolean: return type == typeof(bool);
                case LuaType.Table: return type.IsArray || type.IsClass && !typeof(Delegate).IsAssignableFrom(type);
                default:
                    var o = FastGetCSObj(L, index);
                    return o != null && type.IsInstanceOfType(o);
            }
        }

        public T GetDelegate<T>(IntPtr L, int index) where T : class
        {
            var s = S(L);
            if (s.IsNil(index)) return null;
            if (s.Type(index) != LuaType.Function) throw new InvalidCastException("not a function");
            return (T)(object)GetObject(L, index, typeof(T));
        }
    }

    public static class Utils
    {
        /// <summary>Pushes the type's metatable, method, getter and setter tables.</summary>
        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count, int type_id = -1)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            for (int i = 0; i < 4; i++) s.NewTable();
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            idx = s.AbsIndex(idx);
            ObjectTranslatorPool.Instance.Find(L).PushFunction(s, func);
            s.SetField(idx, name);
        }

        /// <summary>Builds __index and __newindex from the four tables, stores the metatable and pops them.</summary>
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer, lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            int top = s.GetTop();
            int meta = top - 3;
            // base_type, csIndexer, csNewIndexer and both array indexers go unused here: a key
            // with no method or getter reads as nil and a write with no setter raises, where XLua
            // falls back to the base type's members and the indexers.
            s.DoString(@"return function(meta, methods, getters, setters, name, release)
  meta.__xlua_wrap = true
  meta.__index = function(obj, k)
    local m = methods[k]
    if m ~= nil then return m end
    local g = getters[k]
    if g ~= nil then return g(obj) end
    return nil
  end
  meta.__newindex = function(obj, k, v)
    local f = setters[k]
    if f == nil then error('no such field ' .. tostring(k) .. ' in ' .. name, 2) end
    f(obj, v)
  end
  meta.__tostring = function() return name end
  meta.__gc = release
end");
            for (int i = meta; i <= top; i++) s.PushCopy(i);
            s.PushString(type.FullName);
            translator.PushFunction(s, ReleaseFunction(translator));
            s.Call(6, 0);
            s.PushCopy(meta);
            s.SetField((int)LuaRegistry.Index, "xlua_meta:" + type.FullName);
            s.SetTop(meta - 1);
            translator.RegisterType(type);
        }

        static lua_CSFunction ReleaseFunction(ObjectTranslator translator) => L =>
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            translator.Release(Marshal.ReadInt32(s.ToUserData(1)));
            return 0;
        };

        /// <summary>Pushes the class table, callable to construct through creator.</summary>
        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            var translator = ObjectTranslatorPool.Instance.Find(L);
            s.NewTable();
            translator.env.lua.Push(type);
            s.SetField(-2, "__type");
            s.NewTable();
            translator.PushFunction(s, creator);
            s.SetField(-2, "__call");
            s.SetMetaTable(-2);
        }

        /// <summary>Makes the class table what CS.Namespace.Type gives, and pops it.</summary>
        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            s.GetGlobal("__xlua_wrap");
            s.PushString(type.FullName);
            s.PushCopy(-3);
            s.Call(2, 0);
            s.Pop(1);
        }
    }
}
