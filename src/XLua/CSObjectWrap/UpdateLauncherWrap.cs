/*
 * Exposes an UpdateLauncher object to Lua through xLua. __Register fills the type's method, getter
 * and setter tables and installs a constructor, and each static callback then runs when Lua uses
 * that name. Every callback finds the ObjectTranslator bound to the Lua state, reads the target
 * object from stack slot 1, forwards to the C# member and returns how many values it left on the
 * stack. A C# exception inside a callback becomes a Lua error carrying the exception text, so the
 * failure surfaces in the calling script.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
using RealStatePtr = System.IntPtr;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Static holder of the Lua-callable entry points; it keeps no state between calls, and every
    /// callback gets all its context from the Lua state pointer.
    /// </summary>
    public class UpdateLauncherWrap
    {
        public static void __Register(RealStatePtr L)
        {
            // The translator is looked up for each state, so the same wrapper serves several Lua
            // states, each with its own translator.
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Type type = typeof(UpdateLauncher);
            // The counts after the translator size the method, getter and setter tables; the three
            // 4s match the four names registered into each table below, so keep them in step when
            // a member is added.
            Utils.BeginObjectRegister(type, L, translator, 0, 4, 4, 4, -1);

            // Index -3 is the method table opened by BeginObjectRegister, -2 the getter table and
            // -1 the setter table, and the registrations below rely on that stack layout.
            Utils.RegisterFunc(L, -3, "CheckFilesDownload", new LuaCSFunction(_m_CheckFilesDownload));
            Utils.RegisterFunc(L, -3, "OnError", new LuaCSFunction(_m_OnError));
            Utils.RegisterFunc(L, -3, "OnQuit", new LuaCSFunction(_m_OnQuit));
            Utils.RegisterFunc(L, -3, "UpdateLogNotice", new LuaCSFunction(_m_UpdateLogNotice));

            // Getters and setters use the same field names but live in separate tables, so reading
            // launcher.phraseText and assigning to it reach different callbacks.
            Utils.RegisterFunc(L, -2, "phraseText", new LuaCSFunction(_g_get_phraseText));
            Utils.RegisterFunc(L, -2, "progressBar", new LuaCSFunction(_g_get_progressBar));
            Utils.RegisterFunc(L, -2, "updateButton", new LuaCSFunction(_g_get_updateButton));
            Utils.RegisterFunc(L, -2, "largeUpdateButton", new LuaCSFunction(_g_get_largeUpdateButton));

            Utils.RegisterFunc(L, -1, "phraseText", new LuaCSFunction(_s_set_phraseText));
            Utils.RegisterFunc(L, -1, "progressBar", new LuaCSFunction(_s_set_progressBar));
            Utils.RegisterFunc(L, -1, "updateButton", new LuaCSFunction(_s_set_updateButton));
            Utils.RegisterFunc(L, -1, "largeUpdateButton", new LuaCSFunction(_s_set_largeUpdateButton));

            // The null arguments supply no extra indexer callbacks, so member lookups go only
            // through the three tables filled above.
            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

            // Registers __CreateInstance as the constructor that Lua reaches by calling the class
            // table.
            Utils.BeginClassRegister(type, L, new LuaCSFunction(__CreateInstance), 1, 0, 0);
            Utils.EndClassRegister(type, L, translator);
        }

        /// <summary>
        /// Builds a new UpdateLauncher only when the call passes no arguments besides the class
        /// table itself.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int __CreateInstance(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // A top of 1 means only the class table is on the stack; UpdateLauncher(x) gives a
                // top of 2, skips this branch and ends in the invalid-arguments error.
                if (LuaAPI.lua_gettop(L) == 1)
                {
                    UpdateLauncher instance = new UpdateLauncher();
                    translator.Push(L, instance);
                    return 1;
                }
            }
            catch (Exception e)
            {
                // luaL_error raises the Lua error and does not return normally; the return
                // statement only satisfies the callback's int signature.
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to UpdateLauncher constructor!");
        }

        /// <summary>
        /// Instance methods are called with colon syntax, so the launcher arrives in slot 1; this
        /// method takes no further arguments and yields nothing, hence 0 results.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_CheckFilesDownload(RealStatePtr L)
        {
            try
            {
                // FastGetCSObj reads slot 1 without checking its type; if the object is not an
                // UpdateLauncher the cast throws, and the catch turns that into a Lua error.
                UpdateLauncher self = (UpdateLauncher)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                self.CheckFilesDownload();
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_OnError(RealStatePtr L)
        {
            try
            {
                UpdateLauncher self = (UpdateLauncher)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                self.OnError();
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_OnQuit(RealStatePtr L)
        {
            try
            {
                UpdateLauncher self = (UpdateLauncher)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                self.OnQuit();
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Takes the result enum from slot 2, after self in slot 1, as in
        /// launcher:UpdateLogNotice(result), and converts it through the translator's typed Get.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_UpdateLogNotice(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                EUpgradeResult result;
                translator.Get<EUpgradeResult>(L, 2, out result);
                self.UpdateLogNotice(result);
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Getters return exactly one value: the field's current object, pushed through the
        /// translator.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _g_get_phraseText(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                translator.Push(L, self.phraseText);
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            // Reached only when the try block completed, with the single pushed field value as the
            // result.
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _g_get_progressBar(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                translator.Push(L, self.progressBar);
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _g_get_updateButton(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                translator.Push(L, self.updateButton);
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _g_get_largeUpdateButton(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                translator.Push(L, self.largeUpdateButton);
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        /// <summary>
        /// Setters receive self in slot 1 and the new value in slot 2, push nothing and so return
        /// 0.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _s_set_phraseText(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                // GetObject converts slot 2 toward UnityEngine.UI.Text; if it yields another type
                // the cast throws and the catch reports a Lua error.
                self.phraseText = (UnityEngine.UI.Text)translator.GetObject(L, 2, typeof(UnityEngine.UI.Text));
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _s_set_progressBar(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                // progressBar takes a RectTransform, while updateButton and largeUpdateButton take
                // a Button, each converted with the same pattern.
                self.progressBar = (UnityEngine.RectTransform)translator.GetObject(L, 2, typeof(UnityEngine.RectTransform));
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _s_set_updateButton(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                self.updateButton = (UnityEngine.UI.Button)translator.GetObject(L, 2, typeof(UnityEngine.UI.Button));
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _s_set_largeUpdateButton(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UpdateLauncher self = (UpdateLauncher)translator.FastGetCSObj(L, 1);
                self.largeUpdateButton = (UnityEngine.UI.Button)translator.GetObject(L, 2, typeof(UnityEngine.UI.Button));
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }
    }
}
