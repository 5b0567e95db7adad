// Stand-in for XLua's LuaEnv and LuaTable, handing on to NLua: chunks with their own environment,
// require loaders and built-ins, CS.Namespace.Type access to C# types, and Lua functions as delegates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace XLua
{
    public enum GenFlag { No = 0, GCOptimize = 1 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class LuaException : Exception
    {
        public LuaException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        internal readonly NLua.Lua lua;
        internal readonly ObjectTranslator translator;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        /// <summary>How many times Tick has run a garbage-collection step.</summary>
        public int ticks { get; private set; }

        const string Prelude = @"
local wraps = {}
__xlua_err = {}
function __xlua_tramp(cf)
  return function(...)
    local r = table.pack(cf(...))
    if r[1] == __xlua_err then error(r[2], 2) end
    return table.unpack(r, 1, r.n)
  end
end
function __xlua_wrap(name, cls) wraps[name] = cls end
function __xlua_load(code, name, env)
  local f, err
  if env then f, err = load(code, name, 't', env) else f, err = load(code, name, 't') end
  if not f then error(err, 0) end
  return f
end
function __xlua_searcher(name)
  local code = __xlua_bridge:Load(name)
  if code == nil then return '\n\tno such file in custom loaders: ' .. name end
  local path = __xlua_bridge.path
  local f, err = load(code, '@' .. path)
  if not f then error(err, 0) end
  return f, path
end
table.insert(package.searchers, 2, __xlua_searcher)
typeof = function(t) if type(t) == 'table' then return rawget(t, '__type') end return luanet.ctype(t) end
local function namespace(prefix)
  return setmetatable({}, { __index = function(t, k)
    local full = prefix and (prefix .. '.' .. k) or k
    local v = wraps[full] or luanet.import_type(full)
    if v == nil then v = namespace(full) end
    rawset(t, k, v)
    return v
  end })
end
CS = namespace(nil)
";

        class Bridge
        {
            readonly LuaEnv env;
            public Bridge(LuaEnv env) { this.env = env; }

            /// <summary>The path the last loader that answered gave back.</summary>
            public string path;

            /// <summary>Asks each loader in turn for the code of a module.</summary>
            public string Load(string name)
            {
                foreach (var loader in env.loaders)
                {
                    path = name;
                    var code = loader(ref path);
                    // Module bytes are decoded as UTF-8 text here, so only source chunks load;
                    // XLua hands the loader's bytes to Lua as they are.
                    if (code != null) return Encoding.UTF8.GetString(code);
                }
                return null;
            }
        }

        public LuaEnv()
        {
            lua = new NLua.Lua();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                lua.DoString($"luanet.load_assembly('{assembly.GetName().Name}')");
            lua["__xlua_bridge"] = new Bridge(this);
            lua.DoString(Prelude, "xlua");
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(lua.State.Handle, translator);
            // As XLua's generated registration does: every generated wrap registers its type.
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes)
                .Where(t => t.Namespace == "XLua.CSObjectWrap"))
            {
                var register = type.GetMethod("__Register", BindingFlags.Public | BindingFlags.Static);
                register?.Invoke(null, new object[] { lua.State.Handle });
            }
        }

        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Each read wraps _G in a new LuaTable, while XLua's Global returns the one table object
        /// it keeps.
        /// </summary>
        public LuaTable Global => new LuaTable(this, (NLua.LuaTable)lua["_G"]);

        public LuaTable NewTable() => new LuaTable(this, (NLua.LuaTable)lua.DoString("return {}")[0]);

        public object[] DoString(byte[] chunk, string chunkName = "chunk", LuaTable env = null) =>
            DoString(chunk == null ? null : Encoding.UTF8.GetString(chunk), chunkName, env);

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            if (chunk == null) throw new LuaException($"no code for chunk {chunkName}");
            try
            {
                var load = lua.GetFunction("__xlua_load");
                // Chunks load in text mode 't' only, so a precompiled binary chunk fails here,
                // where XLua's DoString also runs those.
                var f = (NLua.LuaFunction)load.Call(chunk, chunkName, env?.table)[0];
                return f.Call()?.Select(ToXLua).ToArray() ?? new object[0];
            }
            catch (NLua.Exceptions.LuaException e)
            {
                throw new LuaException(e.Message, e);
            }
        }

        internal object ToXLua(object value) => value is NLua.LuaTable t ? new LuaTable(this, t) : value;

        public void AddLoader(CustomLoader loader) => loaders.Add(loader);

        /// <summary>Makes a module that require(name) opens by calling initer.</summary>
        public void AddBuildin(string name, LuaDLL.lua_CSFunction initer)
        {
            var state = lua.State;
            state.GetGlobal("package");
            state.GetField(-1, "preload");
            translator.PushFunction(state, initer);
            state.SetField(-2, name);
            state.Pop(2);
        }

        public void Tick()
        {
            lua.DoString("collectgarbage('step')");
            ticks++;
        }

        public void Dispose()
        {
            ObjectTranslatorPool.Instance.Remove(lua.State.Handle);
            lua.Dispose();
        }

        /// <summary>Turns a Lua value into the asked type: a function becomes a delegate of that type.</summary>
        internal object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Delegate).IsAssignableFrom(type) && value is NLua.LuaFunction f) return MakeDelegate(type, f);
            if (type == typeof(LuaTable) && value is NLua.LuaTable t) return new LuaTable(this, t);
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, System.Convert.ToInt64(value));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type);
            throw new InvalidCastException($"can't convert {value.GetType().Name} to {type.Name}");
        }

        class Caller
        {
            readonly LuaEnv env;
            readonly NLua.LuaFunction function;
            readonly Type returns;
            public Caller(LuaEnv env, NLua.LuaFunction function, Type returns) { this.env = env; this.function = function; this.returns = returns; }

            public object Call(object[] args)
            {
                object[] results;
                try
                {
                    results = function.Call(args);
                }
                catch (NLua.Exceptions.LuaException e)
                {
                    throw new LuaException(e.Message, e);
                }
                if (returns == typeof(void)) return null;
                return env.Convert(results != null && results.Length > 0 ? results[0] : null, returns);
            }
        }

        internal Delegate MakeDelegate(Type type, NLua.LuaFunction f)
        {
            var invoke = type.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var args = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
            Expression call = Expression.Call(Expression.Constant(new Caller(this, f, invoke.ReturnType)), typeof(Caller).GetMethod("Call"), args);
            if (invoke.ReturnType != typeof(void)) call = Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(type, call, parameters).Compile();
        }
    }

    public class LuaTable : IDisposable
    {
        readonly LuaEnv env;
        internal NLua.LuaTable table;

        internal LuaTable(LuaEnv env, NLua.LuaTable table) { this.env = env; this.table = table; }

        static object ToNLua(object value) => value is LuaTable t ? t.table : value;

        public void Set<TKey, TValue>(TKey key, TValue value) => table[ToNLua(key)] = ToNLua(value);

        public TValue Get<TValue>(string key) => (TValue)env.Convert(table[key], typeof(TValue));

        public void Get<TKey, TValue>(TKey key, out TValue value) => value = (TValue)env.Convert(table[ToNLua(key)], typeof(TValue));

        public void SetMetaTable(LuaTable metaTable) => env.lua.GetFunction("setmetatable").Call(table, metaTable.table);

        public void Dispose()
        {
            table?.Dispose();
            table = null;
        }

        public override string ToString() => "table :" + table;
    }
}
