/*
 * Tests the core Lua host: running files, calling global functions with values converted both
 * ways, coroutine threads, sandboxes with their own globals, cleanup after finalizers, table
 * dumps, added file loaders and CRC-32. Script writes code to a temporary .lua file, as DoFile
 * takes paths. Several tests read UsedStackSize to show that a call, even a failing one, leaves
 * the Lua stack as it found it.
 */
using System;
using System.IO;
using System.Text;
using SELLEVIK.Chopin.Core;
using SELLEVIK.Chopin.Script;
using UniLua;
using Xunit;

// The Unity stand-in and the file loaders are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    public class ChopinCoreTests
    {
        internal static string Script(string code)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".lua");
            File.WriteAllText(path, code);
            return path;
        }

        /// <summary>
        /// Serves only memory/answer.lua and gives null for any other path.
        /// </summary>
        private class MemoryLoader : ICpLuaFileLoader
        {
            public byte[] Load(string file_path)
            {
                return file_path == "memory/answer.lua" ? Encoding.UTF8.GetBytes("return 42") : null;
            }
        }

        [Fact]
        public void Create_OpensLibrariesAndAddsTheModuleSearcher()
        {
            CpLua lua = CpLua.Create();
            object[] rets = new object[2];
            // 5 counts the standard package library's four searchers plus the one Create adds; Lua
            // numbers come back as doubles.
            Assert.True(lua.DoFile(Script("return string.upper('a'), #package.searchers"), rets), lua.LastErrorMessage);
            Assert.Equal(new object[] { "A", 5.0 }, rets);
        }

        [Fact]
        public void DoFile_GivesResultsOrTheError()
        {
            CpLua lua = CpLua.Create();
            object[] rets = new object[2];
            Assert.True(lua.DoFile(Script("return 1 + 2, 'x'"), rets));
            Assert.Equal(new object[] { 3.0, "x" }, rets);
            Assert.Equal(0, lua.UsedStackSize);

            // A missing file, a syntax error and a runtime error each give false with the message
            // in LastErrorMessage.
            Assert.False(lua.DoFile("no/such/file.lua", null));
            Assert.Contains("cannot open no/such/file.lua", lua.LastErrorMessage);
            Assert.False(lua.DoFile(Script("return +"), null));
            Assert.Contains("unexpected symbol", lua.LastErrorMessage);
            Assert.False(lua.DoFile(Script("error('boom')"), null));
            Assert.Contains("boom", lua.LastErrorMessage);
            Assert.Equal(0, lua.UsedStackSize);
        }

        [Fact]
        public void CallLuaFunction_CarriesEachKindOfValueBothWays()
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(Script(
                "function echo(...) return ... end\n" +
                "function make() return {1, 'two', {a = 1}}, {x = {y = 2}}, {}, {[5] = 'five'} end"), null));

            object pointer = new object();
            DictionaryTable table = new DictionaryTable();
            table["k"] = "v";
            object[] args = { null, true, 3, 2.5f, 1L << 40, "s", new int[] { 4, 5 }, table, pointer, -1L };
            object[] rets = new object[args.Length];
            // In echo, the int 3, the float 2.5f and the long 1 << 40 = 1099511627776 all come
            // back as doubles, the int[] as an object[] of doubles, and a plain object as the same
            // reference.
            Assert.True(lua.CallLuaFunction("echo", rets, args), lua.LastErrorMessage);
            Assert.Equal(new object[] { null, true, 3.0, 2.5, 1099511627776.0, "s" }, rets[0..6]);
            Assert.Equal(new object[] { 4.0, 5.0 }, rets[6]);
            Assert.Equal("v", ((DictionaryTable)rets[7])["k"]);
            Assert.Same(pointer, rets[8]);
            Assert.Equal(-1.0, rets[9]);

            rets = new object[4];
            // {1, 'two', {a = 1}} comes back as an object[] whose third item is a DictionaryTable;
            // {[5] = 'five'}, with no item at 1, gives a DictionaryTable keyed by the string "5".
            Assert.True(lua.CallLuaFunction("make", rets, null), lua.LastErrorMessage);
            object[] array = (object[])rets[0];
            Assert.Equal(new object[] { 1.0, "two" }, array[0..2]);
            Assert.Equal(1.0, ((DictionaryTable)array[2])["a"]);
            Assert.Equal(2.0, ((DictionaryTable)((DictionaryTable)rets[1])["x"])["y"]);
            Assert.Empty((DictionaryTable)rets[2]);
            Assert.Equal("five", ((DictionaryTable)rets[3])["5"]);
        }

        [Fact]
        public void CallLuaFunction_ReportsNotFunctionAndRuntimeErrors()
        {
            CpLua lua = CpLua.Create();
            // error with level 0 adds no position, so the message is exactly "bad call".
            Assert.True(lua.DoFile(Script("value = 1\nfunction fail() error('bad call', 0) end"), null));
            Assert.False(lua.CallLuaFunction("value", null, null));
            Assert.Equal("Not function", lua.LastErrorMessage);
            Assert.False(lua.CallLuaFunction("missing", null, null));
            Assert.Equal(0, lua.UsedStackSize);
            Assert.False(lua.CallLuaFunction("fail", null, null));
            Assert.Equal("bad call", lua.LastErrorMessage);
        }

        [Fact]
        public void Thread_IsResumedOverEachYield()
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(Script(
                "function steps(a) local b = coroutine.yield(a + 1) local c = coroutine.yield(b * 2) return 'end', c end"), null));
            // The first resume names the function and passes 1, yielding 2; later ones pass null
            // to continue: 5 becomes b and yields 10, then 7 becomes c and steps returns 'end' and
            // 7, leaving the third slot null. A suspended thread keeps one stack slot in use.
            CpLua thread = lua.CreateThread("steps");
            object[] rets = new object[1];

            Assert.False(thread.CallLuaResume("missing", rets, null));
            Assert.Equal(0, thread.UsedStackSize);
            Assert.True(thread.CallLuaResume("steps", rets, new object[] { 1 }), thread.LastErrorMessage);
            Assert.Equal(2.0, rets[0]);
            Assert.Equal(1, thread.UsedStackSize);
            Assert.True(thread.CallLuaResume(null, rets, new object[] { 5 }));
            Assert.Equal(10.0, rets[0]);
            rets = new object[3];
            Assert.True(thread.CallLuaResume(null, rets, new object[] { 7 }));
            Assert.Equal(new object[] { "end", 7.0, null }, rets);
            Assert.Equal(1000000, thread.MaxStackSize);
            // Keeps the parent state reachable until here, while its thread is in use.
            GC.KeepAlive(lua);
        }

        [Fact]
        public void Sandbox_KeepsItsGlobalsAndIsGoneAfterDelete()
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(Script("shared = 5"), null));
            CpLuaSandbox sandbox = CpLuaSandbox.Create(lua, "box");
            Assert.True(sandbox.DoFile(Script(
                "own = 10\nfunction get() return own, shared end\n" +
                "function count() coroutine.yield(own) return own + 1 end"), null), sandbox.LastErrorMessage);

            object[] rets = new object[2];
            // The sandbox's functions are absent from the parent's globals, yet the sandbox reads
            // the parent's shared.
            Assert.False(lua.CallLuaFunction("get", rets, null));
            Assert.True(sandbox.CallLuaFunction("get", rets, null), sandbox.LastErrorMessage);
            Assert.Equal(new object[] { 10.0, 5.0 }, rets);

            rets = new object[1];
            // Naming count again continues the suspended coroutine: a restart would yield 10, not
            // return own + 1 = 11.
            Assert.True(sandbox.CallLuaResume("count", rets, null), sandbox.LastErrorMessage);
            Assert.Equal(10.0, rets[0]);
            Assert.True(sandbox.CallLuaResume("count", rets, null));
            Assert.Equal(11.0, rets[0]);

            sandbox.DeleteSandbox();
            Assert.False(sandbox.CallLuaFunction("get", rets, null));
            Assert.Equal("Sandbox not found", sandbox.LastErrorMessage);
            // After deletion, DoFile fails without touching the parent's stack or defining leaked
            // there.
            int used = lua.UsedStackSize;
            Assert.False(sandbox.DoFile(Script("function leaked() end"), null));
            Assert.Equal("Sandbox not found", sandbox.LastErrorMessage);
            Assert.Equal(used, lua.UsedStackSize);
            Assert.False(lua.CallLuaFunction("leaked", null, null));
        }

        // Made in a method of its own, so that nothing holds them when it returns.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CreateAndDrop(CpLua lua)
        {
            lua.CreateThread("dropped");
            CpLuaSandbox.Create(lua, "dropped");
        }

        [Fact]
        public void Finalizers_LeaveTheStateToTheNextCall()
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(Script("function count(name) return (debug.getregistry()._CpLuaThread[name] and 1 or 0) + (debug.getregistry()._CpLuaSandbox[name] and 1 or 0) end"), null));
            CreateAndDrop(lua);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The finalizer thread has not touched the state: both are still registered.
            foreach (string manager in new string[] { "_CpLuaThread", "_CpLuaSandbox" })
            {
                // GetField pushes the manager's table and then its entry for the name; Pop(2)
                // removes both.
                lua.LuaState.GetField(LuaDef.LUA_REGISTRYINDEX, manager);
                lua.LuaState.GetField(-1, "dropped");
                Assert.NotEqual(LuaType.LUA_TNIL, lua.LuaState.Type(-1));
                lua.LuaState.Pop(2);
            }

            object[] rets = new object[1];
            // count adds 1 for each registry table still holding the name, so 0 shows both entries
            // were gone by the time this call's Lua code ran.
            Assert.True(lua.CallLuaFunction("count", rets, new object[] { "dropped" }), lua.LastErrorMessage);
            Assert.Equal(0.0, rets[0]);
        }

        [Fact]
        public void DumpTable_ListsTheArrayThenTheKeys()
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(Script("t = {10, 'a', flag = true, [7] = 'seven'}"), null));
            lua.LuaState.GetGlobal("t");

            // DumpTable reads the table on top of the stack and leaves it there, hence the one
            // slot used at the end. Array items carry their index; keyed entries have index 0 and
            // a string name, so [7], beyond the array of two, is "7".
            string text = CpLuaDebug.DumpTable(lua.LuaState);
            Assert.Contains("[  1] LUA_TNUMBER = 10", text);
            Assert.Contains("[LUA_TBOOLEAN       ] flag                 = True", text);

            DictionaryTableInfo[] info;
            CpLuaDebug.DumpTable(lua.LuaState, out info);
            Assert.Equal(4, info.Length);
            Assert.Equal(2, info[1].Index);
            Assert.Equal("a", info[1].Value);
            Assert.Contains(info, item => item.Index == 0 && item.Name == "flag" && item.Type == LuaType.LUA_TBOOLEAN);
            Assert.Contains(info, item => item.Index == 0 && item.Name == "7" && (string)item.Value == "seven");
            Assert.Equal(1, lua.UsedStackSize);
        }

        [Fact]
        public void DoFile_ReadsThroughAnAddedLoader()
        {
            CpLua lua = CpLua.Create();
            object[] rets = new object[1];
            // Until the loader is added the path names no file.
            Assert.False(lua.DoFile("memory/answer.lua", rets));
            CpLuaFileUtility.AddLoader(new MemoryLoader());
            Assert.True(lua.DoFile("memory/answer.lua", rets), lua.LastErrorMessage);
            Assert.Equal(42.0, rets[0]);
        }

        [Fact]
        public void Crc32_ComputesBytesAndStrings()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926u, CpCrc32.Compute("123456789"));
            Assert.Equal(0xCBF43926u, CpCrc32.Compute(Encoding.ASCII.GetBytes("123456789")));
            // Given an Encoding, the string overload hashes that encoding's bytes; without one it
            // uses an encoding other than Encoding.Unicode, so the results differ.
            Assert.Equal(CpCrc32.Compute(Encoding.Unicode.GetBytes("日本")), CpCrc32.Compute("日本", Encoding.Unicode));
            Assert.NotEqual(CpCrc32.Compute("日本"), CpCrc32.Compute("日本", Encoding.Unicode));
        }
    }
}
