using System;
using UniLua;
using SELLEVIK.Chopin.Core;

namespace SELLEVIK.Chopin.Script
{
    public class CpLua : ICpLua
    {
        // lua_state
        private ILuaState lua_state_ = null;

        // 親 lua_state ( スレッド時のみ )
        private ILuaState parent_state_ = null;

        // 最後に報告されたエラー
        private string last_error_message_ = "";

        // FALSE = 初回、TRUE = Resume
        private bool is_yield_ = false;

        // スレッド名
        private string thread_name_ = null;

        // lua_state を取得
        public ILuaState LuaState
        {
            get { return lua_state_; }
        }

        // 最後に報告されたエラー
        public string LastErrorMessage
        {
            get { return last_error_message_; }
        }

        // 使用中のスタック数
        public int UsedStackSize
        {
            // Casts to the UniLua implementation, so an ILuaState of any other type throws.
            get { return ((UniLua.LuaState)lua_state_).Top.Index - 1; }
        }

        // スタックの最大値
        public int MaxStackSize
        {
            get { return ((UniLua.LuaState)lua_state_).Stack.Length; }
        }

        // デストラクタ
        ~CpLua()
        {
            // 終了処理 ( Lua ステートに触れるのは、次に Lua を実行するスレッド )
            CpLuaExecuter.PostFinalize(DeleteThread);
        }

        // 生成
        private CpLua() { }
        /// <summary>
        /// Each call makes an independent root state with no parent. Only instances from
        /// CreateThread have a parent_state_ and get unregistered.
        /// </summary>
        public static CpLua Create()
        {
            // lua_state を生成
            ILuaState lua_state = LuaAPI.NewState();
            lua_state.L_OpenLibs();

            // モジュールマネージャを登録
            CpLuaModuleManager.RegisterModuleManager(lua_state);

            // スレッドマネージャを登録
            CpLuaThreadManager.RegisterThreadManager(lua_state);

            // サンドボックスマネージャを登録
            CpLuaSandboxManager.RegisterSandboxManager(lua_state);

            // CpLua を生成
            CpLua lua = new CpLua();
            lua.lua_state_ = lua_state;

            // 生成終了
            return lua;
        }

        // スレッドを生成
        public CpLua CreateThread(string name)
        {
            // child_lua を生成
            CpLua child_lua = new CpLua();

            // 親 lua_state を取得
            child_lua.parent_state_ = lua_state_;

            // lua_state を生成
            child_lua.lua_state_ = CpLuaThreadManager.CreateThread(lua_state_, name);

            // スレッド名を記録
            child_lua.thread_name_ = name;

            // 生成終了
            return child_lua;
        }

        // スレッドを削除
        private void DeleteThread()
        {
            // 親 lua_state があれば削除
            if (parent_state_ == null)
            {
                // A root state has no parent, so there is nothing to unregister.
                return;
            }
            // Runs after the finalizer, on the next call into Lua. The thread is removed from the
            // parent by the name it was created with.
            CpLuaThreadManager.DeleteThread(parent_state_, thread_name_);
        }

        // ファイルを実行
        public bool DoFile(string file_path, object[] rets)
        {
            // last_error_message_ is overwritten on every call, success or failure.
            return CpLuaExecuter.DoFile(lua_state_, file_path, out last_error_message_, rets, null);
        }

        // 関数を実行
        public bool CallLuaFunction(string name, object[] rets, object[] args)
        {
            // 呼び出す関数を PUSH
            lua_state_.GetGlobal(name);

            // 実行
            return CpLuaExecuter.CallFunction(lua_state_, out last_error_message_, rets, args, true);
        }

        // コルーチンを実行
        public bool CallLuaResume(string name, object[] rets, object[] args)
        {
            // 初回の場合、呼び出す関数を PUSH
            if (!is_yield_)
            {
                // While suspended, the coroutine is already on the stack and name is ignored.
                // is_yield_ is reset by each call, so after the coroutine finishes or fails the
                // next call starts again from the global.
                lua_state_.GetGlobal(name);
            }

            // 実行
            return CpLuaExecuter.CallResume(lua_state_, out is_yield_, out last_error_message_, rets, args, true);
        }
    }
}
