/*
 * Keeps Lua threads alive by name in a manager table held in the registry under kThreadTableName.
 * RegisterThreadManager must run before the others, which fetch the manager through
 * GetThreadManagerTable and leave the stack as they found it. Because the manager holds a
 * reference to each thread, a thread created here is not garbage collected until DeleteThread
 * clears its name.
 */
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// 协程管理器
    /// 协程按名称保存在注册表中的管理器表里
    /// </summary>
    static class CpLuaThreadManager
    {
        #region Static Variables

        /// <summary>
        /// 协程管理器名
        /// </summary>
        public const string kThreadTableName = "_CpLuaThread";

        #endregion

        /// <summary>
        /// 注册协程管理器
        /// </summary>
        public static void RegisterThreadManager(ILuaState lua_state)
        {
            // 创建一张表
            lua_state.NewTable();

            // 把管理器存入注册表
            lua_state.SetField(LuaDef.LUA_REGISTRYINDEX, kThreadTableName);
        }

        /// <summary>
        /// 获得协程管理器表，成功时保留在栈顶
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <returns>当协程管理器丢失的时候是返回false</returns>
        public static bool GetThreadManagerTable(ILuaState lua_state)
        {
            if (lua_state == null)
            {
                return false;
            }

            // Pushes the stored value, nil if RegisterThreadManager never ran.
            lua_state.GetField(LuaDef.LUA_REGISTRYINDEX, kThreadTableName);

            if (lua_state.IsTable(-1))
            {
                return true;
            }
            else
            {
                // The non-table is popped so a failure leaves nothing behind.
                lua_state.Pop(1);
                return false;
            }
        }

        /// <summary>
        /// 这个函数不会在栈上保留任何东西,会返回一个State
        /// 新开一个协程
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <param name="name">协程名称</param>
        /// <returns>新协程的State，失败时返回null</returns>
        public static ILuaState CreateThread(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            // 获得管理器
            if (GetThreadManagerTable(lua_state) == false)
            {
                return null;
            }

            // 新开一个协程
            ILuaState thread = lua_state.NewThread();

            // 把协程存入管理器
            lua_state.SetField(-2, name);

            // NewThread pushed the thread and SetField moved it into manager[name], so a repeated
            // name replaces the earlier thread's entry. Popping the manager restores the original
            // stack, and the returned state still refers to the new thread.
            lua_state.Pop(1);
            return thread;
        }

        /// <summary>
        /// 销毁协程
        /// </summary>
        /// <param name="lua_state">Lua状态</param>
        /// <param name="name">协程名</param>
        public static void DeleteThread(ILuaState lua_state, string name)
        {
            if (lua_state == null || string.IsNullOrEmpty(name))
            {
                return;
            }

            // 获得管理器
            if (GetThreadManagerTable(lua_state) == false)
            {
                return;
            }

            // Nil removes the entry and the manager's reference with it; a name that was never
            // created changes nothing.
            lua_state.PushNil();
            lua_state.SetField(-2, name);

            lua_state.Pop(1);
        }
    }   // CpLuaThreadManager
}
