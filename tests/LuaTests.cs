/*
 * Runs Lua through LuaApp and the Lua-backed MonoBehaviours. Scripts are written as .lua.txt files
 * under the Lua asset folder and loaded by AssetManager.Load(false). StartLua resets the world and
 * runs a test-specific main script. Behaviour<T> fills a behaviour's luaPath and a one-entry
 * injection list by reflection before the behaviour goes live. The tests read results back from
 * Lua globals, mostly the trace string that each hook appends to.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;
using Xunit;

public class LuaTests
{
    static void Script(string path, string code)
    {
        // Paths may contain folders, e.g. "behaviour/probe" becomes Lua/behaviour/probe.lua.txt.
        var file = Path.Combine(World.Root, SceneAuthor.Root, "Lua", path + ".lua.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, code);
    }

    static LuaEnv Lua => LuaApp.instance.lua;
    static string Trace => Lua.Global.Get<string>("trace");

    /// <summary>Starts LuaApp with a main script of the test's own.</summary>
    static void StartLua(string main)
    {
        // Each start resets the world, so every test gets a fresh LuaApp and Lua environment.
        World.Reset();
        Script("main", main);
        AssetManager.Load(false);
        new GameObject("App").AddComponent<LuaApp>();
    }

    /// <summary>A behaviour built under an inactive parent, so that its script runs when it is activated.</summary>
    static T Behaviour<T>(string luaPath, out GameObject target) where T : MonoBehaviour
    {
        var holder = World.Holder();
        var go = new GameObject("Probe");
        go.transform.SetParent(holder.transform, false);
        var behaviour = go.AddComponent<T>();
        target = new GameObject("Target");
        // The fields are set by reflection, so any behaviour type with public luaPath and
        // injections fields and a nested Injection type with name and value fits. The script sees
        // the injected object as the variable target.
        typeof(T).GetField("luaPath").SetValue(behaviour, luaPath);
        var injectionType = typeof(T).GetNestedType("Injection");
        var injection = System.Activator.CreateInstance(injectionType);
        injectionType.GetField("name").SetValue(injection, "target");
        injectionType.GetField("value").SetValue(injection, target);
        var injections = System.Array.CreateInstance(injectionType, 1);
        injections.SetValue(injection, 0);
        typeof(T).GetField("injections").SetValue(behaviour, injections);
        go.transform.SetParent(null, false);
        Object.Destroy(holder);
        return behaviour;
    }

    /// <summary>
    /// The script sets counter and defines its hooks without local. The load line also reads the
    /// global shared set by main, while note writes through _G so that the trace is global.
    /// </summary>
    const string Hooks = @"
counter = 1
local function note(s) _G.trace = (_G.trace or '') .. s .. ';' end
note('load:' .. self.gameObject.name .. ':' .. target.name .. ':' .. shared)
function awake() note('awake') end
function onenable() note('enable') end
function start() note('start') end
function ondisable() note('disable') end
function ondestroy() note('destroy') end
";

    [Fact]
    public void LuaAppRunsMainThroughTheLoaderWithRequireJsonAndSdkMessages()
    {
        Script("helper", "return { value = 21 }");
        StartLua(@"
local helper = require('helper')
answer = helper.value * 2
local json = require('rapidjson')
local decoded = json.decode('{""a"":[1,2,{""b"":true}],""s"":""x""}')
shape = #decoded.a .. decoded.s .. tostring(decoded.a[3].b)
encoded = json.encode({ list = { 1, 2 } })
CS.SdkManager.listener = function(message) received = message end
");
        // require found helper.lua.txt through the loader, and 21 * 2 came back as a Lua integer.
        Assert.Equal(42L, Lua.Global.Get<long>("answer"));
        // The decoded array has length 3, s is "x" and the nested b is true.
        Assert.Equal("3xtrue", Lua.Global.Get<string>("shape"));
        Assert.Equal("{\"list\":[1,2]}", Lua.Global.Get<string>("encoded"));
        // OnSdk passes the message to the listener function that main stored on SdkManager.
        LuaApp.instance.OnSdk("paid?");
        Assert.Equal("paid?", Lua.Global.Get<string>("received"));

        Player.Run(0.9f);
        // No Lua tick has run at 0.9 s, and exactly one has run by 1.1 s.
        Assert.Equal(0, Lua.ticks);
        Player.Run(0.2f);
        Assert.Equal(1, Lua.ticks);
        Assert.Throws<LuaException>(() => Lua.DoString("require('nothing')"));
    }

    [Fact]
    public void LuaBehaviourRunsEachHookOnceInItsOwnTable()
    {
        StartLua("shared = 'g'");
        Script("behaviour/probe", Hooks + "function update() _G.updates = (_G.updates or 0) + 1 end");
        var behaviour = Behaviour<LuaBehaviour>("probe", out _);
        // Loading, awake and enable all run when the behaviour is moved out of the holder, before
        // any frame.
        Assert.Equal("load:Probe:Target:g;awake;enable;", Trace);
        Player.Frame();
        Player.Frame();
        // start runs on the first frame only, while update ran on both frames.
        Assert.Equal("load:Probe:Target:g;awake;enable;start;", Trace);
        Assert.Equal(2L, Lua.Global.Get<long>("updates"));
        // counter stayed in the behaviour's own table and never reached the globals.
        Assert.Null(Lua.Global.Get<object>("counter"));

        behaviour.gameObject.SetActive(false);
        Object.DestroyImmediate(behaviour.gameObject);
        // Disabling and then destroying calls each of the two hooks once, in that order.
        Assert.EndsWith("start;disable;destroy;", Trace);
        // After destroy, the behaviour's luaEnv field no longer holds a table.
        Assert.Null(World.Get<LuaTable>(behaviour, "luaEnv").GetType().GetField("table", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(World.Get<LuaTable>(behaviour, "luaEnv")));

        // A script with no hooks must run without logging errors.
        Script("behaviour/quiet", "local x = 1");
        Behaviour<LuaBehaviour>("quiet", out _);
        Player.Frame();
        Assert.Empty(Player.errors);
        // A syntax error is logged, and the message names the script.
        Script("behaviour/broken", "function (");
        Behaviour<LuaBehaviour>("broken", out _);
        Assert.Contains(Player.errors, e => e.Contains("broken"));
    }

    [Fact]
    public void LuaInputBehaviourHandsEachPointerEventToItsHook()
    {
        StartLua("shared = 'g'");
        Script("behaviour/input", Hooks + @"
function onclickdown(e) note('down' .. e.position.x) end
function onclickup(e) note('up' .. e.position.x) end
function ondragbegin(e) note('begin' .. e.position.x) end
function ondragmove(e) note('move' .. e.position.x) end
function ondragend(e) note('end' .. e.position.x) end
");
        var input = Behaviour<LuaInputBehaviour>("input", out _);
        Player.Frame();
        int x = 1;
        // Each event gets the next x, so the trace shows the order of the calls as 1 to 5.
        PointerEventData Event() => new PointerEventData(null) { position = new Vector2(x++, 0) };
        input.OnPointerDown(Event());
        input.OnBeginDrag(Event());
        input.OnDrag(Event());
        input.OnEndDrag(Event());
        input.OnPointerUp(Event());
        Object.DestroyImmediate(input.gameObject);
        // Positions are floats and may print as "1.0", so ".0" is stripped before comparing.
        Assert.Equal("load:Probe:Target:g;awake;enable;start;down1;begin2;move3;end4;up5;disable;destroy;", Trace.Replace(".0", ""));
    }

    [Fact]
    public void ApplicationBehaviourCallsBackOnPauseOrFocusLossAndFrontOnReturn()
    {
        StartLua("shared = 'g'");
        Script("behaviour/app", @"
function onapplicationback() _G.trace = (_G.trace or '') .. 'back;' end
function onapplicationfront() _G.trace = (_G.trace or '') .. 'front;' end
");
        Behaviour<ApplicationBehaviour>("app", out _);
        // Pausing and losing focus each call the back hook, and resuming or regaining focus calls
        // the front hook.
        Player.Pause(true);
        Player.Pause(false);
        Player.Focus(false);
        Player.Focus(true);
        Assert.Equal("back;front;back;front;", Trace);
    }

    [Fact]
    public void TheWrapsReachWebRequestFileAndUpdateLauncherFromLua()
    {
        StartLua("shared = 'g'");
        // Port 1 refuses connections, so any download from Lua must fail.
        AssetBundleUtilities.CDN_ADDRESS = "http://127.0.0.1:1/";
        var text = new GameObject("Text").AddComponent<Text>();
        Lua.Global.Set("mono", LuaApp.instance);
        Lua.Global.Set("text", text);
        Lua.DoString(@"
local w = CS.WebRequestFile(mono)
version = w:GetWebVersion()
path = w:GetDownloadPath()
total = w:GetFilesTotalSize({ { size = 3 }, { size = 4 } })
w:CheckFilesDownload(function(result, data) outcome = result end, function(a, b, p) end)
local l = CS.UpdateLauncher()
l.phraseText = text
same = l.phraseText == text
l:OnError()
ok, message = pcall(function() return CS.WebRequestFile(42) end)
ok2, message2 = pcall(function() w:CheckFilesDownload(42) end)
ok3, message3 = pcall(function() l.phraseText = 42 end)
");
        // Before any version is fetched the wrap reports "no version" and an empty download path.
        Assert.Equal("no version", Lua.Global.Get<string>("version"));
        Assert.Equal("", Lua.Global.Get<string>("path"));
        // The total is the sum of the size fields, 3 + 4 = 7.
        Assert.Equal(7L, Lua.Global.Get<long>("total"));
        Assert.True(Lua.Global.Get<bool>("same"));
        // Wrong argument types raise Lua errors naming the wrapped constructor or method, and
        // assigning a number to phraseText raises a C# exception.
        Assert.Contains("invalid arguments to WebRequestFile constructor!", Lua.Global.Get<string>("message"));
        Assert.Contains("invalid arguments to WebRequestFile.CheckFilesDownload!", Lua.Global.Get<string>("message2"));
        Assert.Contains("c# exception", Lua.Global.Get<string>("message3"));
        Player.Run(0.5f);
        // The download to the unreachable address completes within 0.5 s and passes
        // DownloadFileError to the callback.
        Assert.Equal(EUpgradeResult.DownloadFileError, Lua.Global.Get<EUpgradeResult>("outcome"));
    }
}
