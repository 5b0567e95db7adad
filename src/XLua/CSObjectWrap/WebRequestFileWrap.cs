/*
 * Exposes a WebRequestFile object to Lua through xLua. __Register puts fifteen instance methods
 * into the method table and installs a constructor that requires a MonoBehaviour; there are no
 * field getters or setters. Each callback takes the object from slot 1, converts any further
 * arguments from Lua values to C# types (strings, DownloadFileIndex arrays, DownloadFilesInfo,
 * delegates), calls the method and pushes its result. Methods returning IEnumerator hand the
 * enumerator to Lua as an object instead of stepping it. C# exceptions in any callback are
 * reported as Lua errors holding the exception text.
 */
using System;
using System.Collections;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
using RealStatePtr = System.IntPtr;

namespace XLua.CSObjectWrap
{
    public class WebRequestFileWrap
    {
        /// <summary>
        /// Registers the type for one Lua state; after it runs, Lua code can construct
        /// WebRequestFile and call the listed methods by name.
        /// </summary>
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Type type = typeof(WebRequestFile);
            // The 15 sizes the method table for the fifteen names registered below, and the zero
            // getter and setter counts match the lack of any field access in this wrapper.
            Utils.BeginObjectRegister(type, L, translator, 0, 15, 0, 0, -1);

            // Each name is bound under index -3, the method table; a method not listed here cannot
            // be reached from Lua through this wrapper.
            Utils.RegisterFunc(L, -3, "CheckFilesDownload", new LuaCSFunction(_m_CheckFilesDownload));
            Utils.RegisterFunc(L, -3, "DownloadVersionCoroutine", new LuaCSFunction(_m_DownloadVersionCoroutine));
            Utils.RegisterFunc(L, -3, "CheckVersion", new LuaCSFunction(_m_CheckVersion));
            Utils.RegisterFunc(L, -3, "FilesCompare", new LuaCSFunction(_m_FilesCompare));
            Utils.RegisterFunc(L, -3, "GetFilesTotalSize", new LuaCSFunction(_m_GetFilesTotalSize));
            Utils.RegisterFunc(L, -3, "DownloadFiles", new LuaCSFunction(_m_DownloadFiles));
            Utils.RegisterFunc(L, -3, "DownloadFilesCoroutine", new LuaCSFunction(_m_DownloadFilesCoroutine));
            Utils.RegisterFunc(L, -3, "DownloadFilesBackup", new LuaCSFunction(_m_DownloadFilesBackup));
            Utils.RegisterFunc(L, -3, "DownloadStreamingFilesBackup", new LuaCSFunction(_m_DownloadStreamingFilesBackup));
            Utils.RegisterFunc(L, -3, "CheckDownloadFile", new LuaCSFunction(_m_CheckDownloadFile));
            Utils.RegisterFunc(L, -3, "WriteDownloadFilesBackup", new LuaCSFunction(_m_WriteDownloadFilesBackup));
            Utils.RegisterFunc(L, -3, "FinishDownload", new LuaCSFunction(_m_FinishDownload));
            Utils.RegisterFunc(L, -3, "GetLocalVersion", new LuaCSFunction(_m_GetLocalVersion));
            Utils.RegisterFunc(L, -3, "GetWebVersion", new LuaCSFunction(_m_GetWebVersion));
            Utils.RegisterFunc(L, -3, "GetDownloadPath", new LuaCSFunction(_m_GetDownloadPath));

            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

            // The constructor is the only class-level registration, since the type exposes no
            // static members here.
            Utils.BeginClassRegister(type, L, new LuaCSFunction(__CreateInstance), 1, 0, 0);
            Utils.EndClassRegister(type, L, translator);
        }

        /// <summary>
        /// Accepts exactly one argument after the class table, and it must be assignable to
        /// MonoBehaviour; WebRequestFile(someBehaviour) gives a top of 2 and passes.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int __CreateInstance(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Both checks must hold; a call with no argument, or with a value that is not a
                // MonoBehaviour, skips the branch and falls through to the invalid-arguments
                // error.
                if (LuaAPI.lua_gettop(L) == 2 && translator.Assignable<UnityEngine.MonoBehaviour>(L, 2))
                {
                    UnityEngine.MonoBehaviour monoObj = (UnityEngine.MonoBehaviour)translator.GetObject(L, 2, typeof(UnityEngine.MonoBehaviour));
                    WebRequestFile instance = new WebRequestFile(monoObj);
                    translator.Push(L, instance);
                    return 1;
                }
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            // Reached when no branch matched, as opposed to the catch, which handles a C#
            // exception thrown inside a matched branch.
            return LuaAPI.luaL_error(L, "invalid arguments to WebRequestFile constructor!");
        }

        /// <summary>
        /// Picks an overload by argument count: with two delegates both the result callback and the
        /// progress callback are passed, and with one the progress callback is null.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_CheckFilesDownload(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                int argCount = LuaAPI.lua_gettop(L);

                // The three-argument form is tested first; obj:CheckFilesDownload(onDone, 5) has a
                // count of 3 but fails the check on slot 3, and because the count is not 2 the
                // second branch is skipped too, so it ends in the invalid-arguments error.
                if (argCount == 3
                    && translator.Assignable<Action<EUpgradeResult, DownloadFileData>>(L, 2)
                    && translator.Assignable<Action<ulong, ulong, float>>(L, 3))
                {
                    // GetDelegate wraps the Lua function as a C# delegate of the requested type,
                    // so C# can call back into Lua with an EUpgradeResult and DownloadFileData, or
                    // with two ulong values and a float.
                    Action<EUpgradeResult, DownloadFileData> callback = translator.GetDelegate<Action<EUpgradeResult, DownloadFileData>>(L, 2);
                    Action<ulong, ulong, float> progressCallback = translator.GetDelegate<Action<ulong, ulong, float>>(L, 3);
                    self.CheckFilesDownload(callback, progressCallback);
                    return 0;
                }
                if (argCount == 2 && translator.Assignable<Action<EUpgradeResult, DownloadFileData>>(L, 2))
                {
                    Action<EUpgradeResult, DownloadFileData> callback = translator.GetDelegate<Action<EUpgradeResult, DownloadFileData>>(L, 2);
                    // On this path the C# method receives an explicit null for the progress
                    // delegate.
                    self.CheckFilesDownload(callback, null);
                    return 0;
                }
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to WebRequestFile.CheckFilesDownload!");
        }

        /// <summary>
        /// Returns the enumerator created by DownloadVersionCoroutine without advancing it, as one
        /// value for the Lua side to drive or pass on.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_DownloadVersionCoroutine(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                IEnumerator routine = self.DownloadVersionCoroutine();
                // PushAny pushes by the object's runtime type rather than by a fixed declared
                // type.
                translator.PushAny(L, routine);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_CheckVersion(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                self.CheckVersion();
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_FilesCompare(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                // The DownloadFilesInfo from FilesCompare goes back to Lua as an object, and Lua
                // can pass it on to DownloadFiles, DownloadFilesCoroutine or
                // WriteDownloadFilesBackup, which read that same type from their arguments.
                DownloadFilesInfo difValue = self.FilesCompare();
                translator.Push(L, difValue);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_GetFilesTotalSize(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                // Slot 2 is converted to a DownloadFileIndex array through the translator; if the
                // conversion yields another type the cast throws and becomes a Lua error.
                DownloadFileIndex[] files = (DownloadFileIndex[])translator.GetObject(L, 2, typeof(DownloadFileIndex[]));
                ulong totalSize = self.GetFilesTotalSize(files);
                // The ulong total is pushed with the dedicated uint64 push instead of the generic
                // Push, keeping it as an unsigned 64-bit value.
                LuaAPI.lua_pushuint64(L, totalSize);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Takes a DownloadFilesInfo in slot 2 and returns nothing to Lua, unlike
        /// DownloadFilesCoroutine, which returns an enumerator for the same input.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_DownloadFiles(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                DownloadFilesInfo difValue = (DownloadFilesInfo)translator.GetObject(L, 2, typeof(DownloadFilesInfo));
                self.DownloadFiles(difValue);
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_DownloadFilesCoroutine(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                DownloadFilesInfo difValue = (DownloadFilesInfo)translator.GetObject(L, 2, typeof(DownloadFilesInfo));
                IEnumerator routine = self.DownloadFilesCoroutine(difValue);
                translator.PushAny(L, routine);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Reads a path string from slot 2 and pushes the boolean result back, so Lua gets true or
        /// false for the backup attempt.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_DownloadFilesBackup(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                // lua_tostring also accepts a number in slot 2 and yields its text form.
                string loadPath = LuaAPI.lua_tostring(L, 2);
                bool isSuccess = self.DownloadFilesBackup(loadPath);
                LuaAPI.lua_pushboolean(L, isSuccess);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_DownloadStreamingFilesBackup(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                IEnumerator routine = self.DownloadStreamingFilesBackup();
                translator.PushAny(L, routine);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Takes a DownloadFileIndex array from slot 2 and pushes the array returned by
        /// CheckDownloadFile back as a single object.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_CheckDownloadFile(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                DownloadFileIndex[] fileChangeInfos = (DownloadFileIndex[])translator.GetObject(L, 2, typeof(DownloadFileIndex[]));
                DownloadFileIndex[] refreshFiles = self.CheckDownloadFile(fileChangeInfos);
                translator.Push(L, refreshFiles);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Argument order matters: the source directory string comes in slot 2 and the
        /// DownloadFilesInfo in slot 3, as in obj:WriteDownloadFilesBackup(dir, info).
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_WriteDownloadFilesBackup(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                WebRequestFile self = (WebRequestFile)translator.FastGetCSObj(L, 1);
                string sourceDir = LuaAPI.lua_tostring(L, 2);
                DownloadFilesInfo localData = (DownloadFilesInfo)translator.GetObject(L, 3, typeof(DownloadFilesInfo));
                self.WriteDownloadFilesBackup(sourceDir, localData);
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// Takes no arguments beyond self and returns nothing to Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_FinishDownload(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                self.FinishDownload();
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>
        /// GetLocalVersion, GetWebVersion and GetDownloadPath each return one string, pushed with
        /// lua_pushstring.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_GetLocalVersion(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                string version = self.GetLocalVersion();
                LuaAPI.lua_pushstring(L, version);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_GetWebVersion(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                string version = self.GetWebVersion();
                LuaAPI.lua_pushstring(L, version);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_GetDownloadPath(RealStatePtr L)
        {
            try
            {
                WebRequestFile self = (WebRequestFile)ObjectTranslatorPool.Instance.Find(L).FastGetCSObj(L, 1);
                string downloadPath = self.GetDownloadPath();
                LuaAPI.lua_pushstring(L, downloadPath);
                return 1;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }
    }
}
