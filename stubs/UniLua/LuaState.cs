// Replacement for the UniLua runtime: each member hands the work on to a KeraLua state (Lua 5.4).
using System;
using System.Collections.Generic;
using System.Text;
using KeraLua;

namespace UniLua
{
    // A place on a state's stack: 0 is the running function's slot, the values follow from 1.
    public struct StkId
    {
        public int Index;
    }

    public struct LuaStack
    {
        public int Length;
    }

    public class LuaState : ILuaState
    {
        // Wraps a C# function: it gives true and its results, or false and its exception's message,
        // and the error is raised here in Lua, so that it never crosses the C# frames.
        private const string kWrapCode =
            "local f = ... " +
            "local function pass(ok, ...) if not ok then error((...), 0) end return ... end " +
            "return function(...) return pass(f(...)) end";

        private readonly Lua lua_;

        // The root state of this one's threads: it keeps what C# hands to Lua alive.
        private readonly LuaState root_;
        private readonly List<object> objects_;
        private readonly Dictionary<object, int> object_ids_;
        private readonly List<LuaFunction> functions_;
        private readonly int wrap_ref_;

        internal LuaState(Lua lua, LuaState root)
        {
            lua.Encoding = Encoding.UTF8;
            root_ = root ?? this;
            if (root != null)
            {
                lua_ = lua;
                return;
            }

            // No finalizer closes a root state: CpLua's and CpLuaSandbox's finalizers still call into it.
            GC.SuppressFinalize(lua);
            lua_ = lua.NewThread();
            lua_.Encoding = Encoding.UTF8;
            GC.SuppressFinalize(lua_);
            lua.Ref(LuaRegistry.Index);
            objects_ = new List<object>();
            object_ids_ = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
            functions_ = new List<LuaFunction>();
            lua_.LoadString(kWrapCode);
            wrap_ref_ = lua_.Ref(LuaRegistry.Index);
        }

        public StkId Top
        {
            get { return new StkId { Index = lua_.GetTop() + 1 }; }
        }

        // Lua's own stack limit (LUAI_MAXSTACK), which the registry's pseudo-index lies 1000 below.
        public LuaStack Stack
        {
            get { return new LuaStack { Length = -(int)LuaRegistry.Index - 1000 }; }
        }

        public ThreadStatus Status
        {
            get { return (ThreadStatus)lua_.Status; }
        }

        public void L_OpenLibs() { lua_.OpenLibs(); }

        public ThreadStatus L_LoadFile(string file_path)
        {
            foreach (ILuaFileLoader loader in LuaFile.loaders_)
            {
                byte[] bytes = loader.Load(file_path);
                if (bytes != null) { return (ThreadStatus)lua_.LoadBuffer(bytes, "@" + file_path); }
            }
            return (ThreadStatus)lua_.LoadFile(file_path);
        }

        public ThreadStatus PCall(int arg_num, int ret_num, int error_func)
        {
            return (ThreadStatus)lua_.PCall(arg_num, ret_num, error_func);
        }

        public ThreadStatus Resume(ILuaState from, int arg_num)
        {
            return (ThreadStatus)lua_.Resume(from == null ? null : ((LuaState)from).lua_, arg_num);
        }

        public ILuaState NewThread() { return new LuaState(lua_.NewThread(), root_); }

        public int GetTop() { return lua_.GetTop(); }
        public void SetTop(int index) { lua_.SetTop(index); }
        public void Pop(int count) { lua_.Pop(count); }
        public void Remove(int index) { lua_.Remove(index); }
        public void Replace(int index) { lua_.Replace(index); }
        public void PushValue(int index) { lua_.PushCopy(index); }
        public LuaType Type(int index) { return (LuaType)lua_.Type(index); }
        public string TypeName(LuaType type) { return lua_.TypeName((KeraLua.LuaType)type); }
        public bool IsTable(int index) { return lua_.IsTable(index); }
        public bool IsFunction(int index) { return lua_.IsFunction(index); }
        public void NewTable() { lua_.NewTable(); }
        public void GetGlobal(string name) { lua_.GetGlobal(name); }
        public void GetField(int index, string key) { lua_.GetField(index, key); }
        public void SetField(int index, string key) { lua_.SetField(index, key); }
        public void RawGetI(int index, int n) { lua_.RawGetInteger(index, n); }
        public void RawSetI(int index, int n) { lua_.RawSetInteger(index, n); }
        public int RawLen(int index) { return (int)lua_.RawLen(index); }
        public bool Next(int index) { return lua_.Next(index); }
        public void SetMetaTable(int index) { lua_.SetMetaTable(index); }
        public string SetUpvalue(int func_index, int n) { return lua_.SetUpValue(func_index, n); }
        public void PushNil() { lua_.PushNil(); }
        public void PushBoolean(bool value) { lua_.PushBoolean(value); }
        public void PushNumber(double value) { lua_.PushNumber(value); }
        public void PushInteger(long value) { lua_.PushInteger(value); }
        public void PushUnsigned(uint value) { lua_.PushInteger(value); }
        /// <summary>
        /// The value is stored as a signed 64-bit Lua integer, so one above long.MaxValue reads
        /// back negative through ToNumber, unlike UniLua, which keeps a separate unsigned 64-bit
        /// value.
        /// </summary>
        public void PushUInt64(ulong value) { lua_.PushInteger((long)value); }
        public void PushString(string value) { lua_.PushString(value); }
        public bool ToBoolean(int index) { return lua_.ToBoolean(index); }
        public double ToNumber(int index) { return lua_.ToNumber(index); }
        public ulong ToUInt64(int index) { return (ulong)lua_.ToInteger(index); }

        // As in Lua, a number is turned into a string in its own slot.
        public string ToString(int index) { return lua_.ToString(index, false); }

        // A light userdata stands for the C# object under its number in the root state.
        public void PushLightUserData(object value)
        {
            int id;
            // Each pushed object stays in the root's list for the root's lifetime, and pushing the
            // same object again gives the same number; UniLua's light userdata holds the object
            // reference itself.
            if (!root_.object_ids_.TryGetValue(value, out id))
            {
                root_.objects_.Add(value);
                id = root_.objects_.Count;
                root_.object_ids_.Add(value, id);
            }
            lua_.PushLightUserData((IntPtr)id);
        }

        public object ToObject(int index)
        {
            if (!lua_.IsLightUserData(index)) { return null; }
            return root_.objects_[(int)lua_.ToUserData(index) - 1];
        }

        public void PushCSharpFunction(CSharpFunctionDelegate function)
        {
            LuaState root = root_;
            LuaFunction native = (IntPtr state) => root.Invoke(state, function);
            root.functions_.Add(native);
            lua_.RawGetInteger(LuaRegistry.Index, root.wrap_ref_);
            lua_.PushCFunction(native);
            lua_.Call(1, 1);
        }

        private int Invoke(IntPtr state, CSharpFunctionDelegate function)
        {
            LuaState caller = state == lua_.Handle ? this : new LuaState(Lua.FromIntPtr(state), this);
            int ret_num;
            try
            {
                ret_num = function(caller);
            }
            catch (Exception e)
            {
                caller.lua_.SetTop(0);
                caller.lua_.PushBoolean(false);
                caller.lua_.PushString(e.Message);
                return 2;
            }
            caller.lua_.PushBoolean(true);
            caller.lua_.Insert(-ret_num - 1);
            return ret_num + 1;
        }
    }
}
