/*
 * Keeps named Lua sandbox tables in a manager table stored in the Lua registry under
 * kSandboxTableName, and lets a function run with one of them as its environment.
 * RegisterSandboxManager must run first: it creates the manager and makes _G its own __index, so
 * that _G, which CreateSandbox sets as each sandbox's metatable, sends reads of missing names to
 * the real globals. Every other method pushes the manager through GetSandboxManagerTable and then
 * rebalances the stack. GetSandbox leaves the found sandbox on top, while CreateSandbox and
 * DeleteSandbox leave the stack as they found it.
 */
using System.Collections.Generic;
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// 沙箱管理器
    /// 沙箱保存在注册表中的管理器表里
    /// 要使用沙箱，把这个沙箱作为函数定义或者调用的环境。
    /// </summary>
    static class CpLuaSandboxManager
    {
        #region Static Variables

        /// <summary>
        /// 沙箱管理器名
        /// </summary>
        public const string kSandboxTableName = "_CpLuaSandbox";

        #endregion

        /// <summary>
        /// 注册沙箱管理器
        /// </summary>
        public static void RegisterSandboxManager(ILuaState lua_state)
        {
            // With no state nothing is registered, so later GetSandboxManagerTable calls find no
            // manager and return false.
            if (lua_state == null)
            {
                return;
            }

            // 创建一张表
            lua_state.NewTable();

            // 把管理器存入注册表
            lua_state.SetField(LuaDef.LUA_REGISTRYINDEX, kSandboxTableName);

            // 设置回退对象
            lua_state.GetGlobal("_G");
            // The table at index -1 and the value are both the _G just pushed, so this sets
            // _G.__index = _G and pops it; CreateSandbox needs this for _G to work as a fallback
            // metatable.
            lua_state.SetField(-1, "__index");
        }

        /// <summary>
        /// 获得沙箱管理器表，成功时保留在栈顶
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <returns>当沙箱管理器丢失的时候是返回false</returns>
        public static bool GetSandboxManagerTable(ILuaState lua_state)
        {
            if (lua_state == null)
            {
                return false;
            }

            // Pushes whatever is stored under the name, which is nil if RegisterSandboxManager
            // never ran.
            lua_state.GetField(LuaDef.LUA_REGISTRYINDEX, kSandboxTableName);

            if (lua_state.IsTable(-1))
            {
                return true;
            }
            else
            {
                // Popping the non-table means a failed lookup leaves the stack unchanged, so
                // callers clean up only on true.
                lua_state.Pop(1);
                return false;
            }
        }

        /// <summary>
        /// 这个函数不会在栈上保留任何东西
        /// 创建沙箱
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <param name="name">沙箱名称</param>
        /// <returns>创建沙箱成功时返回true</returns>
        public static bool CreateSandbox(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // 获得管理器
            if (GetSandboxManagerTable(lua_state) == false)
            {
                return false;
            }

            // 创建一张表
            lua_state.NewTable();

            // 设置表回退对象
            lua_state.GetGlobal("_G");
            // Stack is [manager, sandbox, _G]; _G is popped and becomes the sandbox's metatable,
            // so reading a name the sandbox lacks goes through _G.__index to the global, while
            // writes stay in the sandbox.
            lua_state.SetMetaTable(-2);

            // 把沙箱存入管理器
            lua_state.SetField(-2, name);

            // SetField already popped the sandbox into manager[name], replacing any sandbox of the
            // same name; this pops the manager to restore the stack.
            lua_state.Pop(1);
            return true;
        }

        /// <summary>
        /// 这个函数会在栈上保存获得的沙箱
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <param name="name">沙箱名</param>
        /// <returns>找到沙箱时返回true</returns>
        public static bool GetSandbox(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // 获得管理器
            if (GetSandboxManagerTable(lua_state) == false)
            {
                return false;
            }

            // 找沙箱
            lua_state.GetField(-1, name);

            // A missing name yields nil; both values are popped so a failure leaves the stack as
            // it was.
            if (lua_state.IsTable(-1) == false)
            {
                // 东西丢失
                lua_state.Pop(2);
                return false;
            }
            else
            {
                // Stack goes from [manager, sandbox] to [sandbox], so a success adds exactly one
                // slot, the sandbox.
                lua_state.Remove(-2);     // 把管理器清掉      
                return true;
            }
        }

        /// <summary>
        /// 销毁沙箱
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <param name="name">沙箱名</param>
        public static void DeleteSandbox(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return;
            }

            // 获得管理器
            if (GetSandboxManagerTable(lua_state) == false)
            {
                return;
            }

            // Assigning nil removes the entry, so the table survives only through other references
            // to it; an unknown name changes nothing.
            lua_state.PushNil();
            lua_state.SetField(-2, name);

            lua_state.Pop(1);
        }

        /// <summary>
        /// 设置环境
        /// </summary>
        /// <param name="lua_state">Lua状态，栈顶为要设置环境的函数</param>
        /// <param name="name">沙箱名</param>
        /// <returns>设置成功时返回true</returns>
        public static bool SetEnvironment(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (GetSandbox(lua_state, name) == false)
            {
                return false;
            }

            // Stack is [function, sandbox]; the sandbox becomes the function's first upvalue and
            // is popped. In a Lua 5.2 main chunk that upvalue is _ENV, so the chunk's global reads
            // and writes then go to the sandbox.
            lua_state.SetUpvalue(-2, 1);
            return true;

        }

    }   // CpLuaSandboxManager
}
