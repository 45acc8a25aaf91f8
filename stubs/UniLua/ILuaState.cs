// Replacement for the UniLua runtime (no registry serves it): the API that the Chopin files call, handed on to KeraLua.
using System.Collections.Generic;

namespace UniLua
{
    public delegate int CSharpFunctionDelegate(ILuaState lua_state);

    public enum ThreadStatus
    {
        LUA_OK = 0,
        LUA_YIELD = 1,
    }

    public enum LuaType
    {
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        // Lua 5.4 integers are 64 bits wide, so a UInt64 is a LUA_TNUMBER and Type never gives this one.
        LUA_TUINT64 = 9,
    }

    public interface ILuaState
    {
        ThreadStatus Status { get; }
        void L_OpenLibs();
        ThreadStatus L_LoadFile(string file_path);
        ThreadStatus PCall(int arg_num, int ret_num, int error_func);
        ThreadStatus Resume(ILuaState from, int arg_num);
        ILuaState NewThread();
        int GetTop();
        void SetTop(int index);
        void Pop(int count);
        void Remove(int index);
        void Replace(int index);
        void PushValue(int index);
        LuaType Type(int index);
        string TypeName(LuaType type);
        bool IsTable(int index);
        bool IsFunction(int index);
        void NewTable();
        void GetGlobal(string name);
        void GetField(int index, string key);
        void SetField(int index, string key);
        void RawGetI(int index, int n);
        void RawSetI(int index, int n);
        int RawLen(int index);
        bool Next(int index);
        void SetMetaTable(int index);
        string SetUpvalue(int func_index, int n);
        void PushNil();
        void PushBoolean(bool value);
        void PushNumber(double value);
        void PushInteger(long value);
        void PushUnsigned(uint value);
        void PushUInt64(ulong value);
        void PushString(string value);
        void PushLightUserData(object value);
        void PushCSharpFunction(CSharpFunctionDelegate function);
        bool ToBoolean(int index);
        double ToNumber(int index);
        ulong ToUInt64(int index);
        string ToString(int index);
        object ToObject(int index);
    }

    // What a game hands in to give L_LoadFile a file before the disk is read.
    public interface ILuaFileLoader
    {
        // The bytes of the file, or null when this loader does not hold it.
        byte[] Load(string file_path);
    }

    public static class LuaFile
    {
        internal static readonly List<ILuaFileLoader> loaders_ = new List<ILuaFileLoader>();

        public static void AddLoader(ILuaFileLoader loader)
        {
            loaders_.Add(loader);
        }
    }

    public static class LuaDef
    {
        // The pseudo-index of the registry.
        public const int LUA_REGISTRYINDEX = (int)KeraLua.LuaRegistry.Index;
    }

    public static class LuaAPI
    {
        // The state handed out is a thread of a new Lua: Lua 5.4 lets no main thread yield, and
        // each Chopin state, root or not, is resumed.
        public static ILuaState NewState()
        {
            return new LuaState(new KeraLua.Lua(false), null);
        }
    }
}
