using UniLua;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// サンドボックス.
    /// </summary>
    public class CpLuaSandbox : ICpLua
    {
        #region field & property
        /// @{
        /// 所持コンテキスト.
        private CpLua owner_lua_ = null;

        /// @{
        /// サンドボックス名称.
        private string sandbox_name_ = "";

        /// @{
        /// 最新のエラーメッセージ.
        private string last_error_message_ = "";

        /// @{
        /// コンテキストスレッドの関数が中断されているか.
        private bool is_yield_ = false;

        /// @{
        /// 所持コンテキスト.
        public CpLua OwnerThread
        {
            get { return owner_lua_; }
            // Assigning null is ignored, and the current owner is kept.
            set { owner_lua_ = value != null ? value : owner_lua_; }
        }

        /// @{
        /// サンドボックス名称.
        public string Name
        {
            get { return sandbox_name_; }
        }

        /// @{
        /// 最新のエラーメッセージ.
        public string LastErrorMessage
        {
            get { return last_error_message_; }
        }
        #endregion

        #region life cycle
        /// @brief デフォルトコンストラクタ.
        private CpLuaSandbox() { }

        /// @brief デストラクタ.
        ~CpLuaSandbox()
        {
            // When this object is collected, the named sandbox is also removed from the owner
            // state, on the thread that next runs Lua, not on the finalizer thread.
            CpLuaExecuter.PostFinalize(DeleteSandbox);
        }
        #endregion

        #region public method
        /// @brief サンドボックスを生成する.
        /// @param owner 指定のコンテキスト.
        /// @param name サンドボックス名称.
        /// \return サンドボックス. 生成に失敗した場合は null.
        public static CpLuaSandbox Create(CpLua owner, string name)
        {
            bool result = CpLuaSandboxManager.CreateSandbox(owner.LuaState, name); //< サンドボックス生成.
            if (!result) { return null; }

            CpLuaSandbox sandbox = new CpLuaSandbox();
            sandbox.owner_lua_ = owner;
            sandbox.sandbox_name_ = name;

            return sandbox;
        }

        /// @brief サンドボックスを破棄する.
        public void DeleteSandbox()
        {
            CpLuaSandboxManager.DeleteSandbox(owner_lua_.LuaState, sandbox_name_);
        }

        /// @brief Luaファイルを呼び出す.
        /// @param file_path Luaファイルのパス.
        /// @param rets 処理終了後に、スタックから取得するオブジェクトリスト.
        /// @return 成否.
        public bool DoFile(string file_path, object[] rets)
        {
            // The loaded chunk must get the sandbox environment before it is called. Calling it
            // first would run it outside the sandbox.
            if (!CpLuaExecuter.LoadFile(owner_lua_.LuaState, file_path, out last_error_message_)) { return false; }

            // サンドボックスが見つからなければ、ロードした関数を捨てて失敗.
            if (!CpLuaSandboxManager.SetEnvironment(owner_lua_.LuaState, sandbox_name_))
            {
                owner_lua_.LuaState.Pop(1);
                last_error_message_ = "Sandbox not found";
                return false;
            }

            return CpLuaExecuter.CallFunction(owner_lua_.LuaState, out last_error_message_, rets, null);
        }

        /// @brief Lua関数を呼び出す.
        /// @param function_name Lua関数名.
        /// @param rets 処理終了後に、スタックから取得するオブジェクトリスト.
        /// @param args 実行時にスタックへと積むオブジェクトリスト.
        /// @return 成否.
        public bool CallLuaFunction(string function_name, object[] rets, object[] args)
        {
            // サンドボックスが見つからなければ失敗.
            if (!CpLuaSandboxManager.GetSandbox(owner_lua_.LuaState, sandbox_name_))
            {
                // The message is kept in LastErrorMessage for the caller to read.
                last_error_message_ = "Sandbox not found";
                return false;
            }

            // The sandbox table is on top here. The function is read from it, and then Remove(-2)
            // drops the table so that only the function is left to call.
            owner_lua_.LuaState.GetField(-1, function_name);
            owner_lua_.LuaState.Remove(-2);

            return CpLuaExecuter.CallFunction(owner_lua_.LuaState, out last_error_message_, rets, args, true);
        }

        /// @brief Lua関数を再開する.
        /// @param function_name Luaコルーチン関数.
        /// @param rets 処理終了後に、スタックから取得するオブジェクトリスト.
        /// @param args 再開時にスタックへと積むオブジェクトリスト.
        /// @return 成否.
        public bool CallLuaResume(string function_name, object[] rets, object[] args)
        {
            // 実行中のサンドボックスを呼び出す.
            if (is_yield_)
            {
                // While a coroutine is paused, function_name is ignored and the paused call is
                // resumed with args. Each CallResume updates is_yield_.
                return CpLuaExecuter.CallResume(owner_lua_.LuaState, out is_yield_, out last_error_message_, rets, args);
            }

            // サンドボックスが見つからなければ失敗.
            if (!CpLuaSandboxManager.GetSandbox(owner_lua_.LuaState, sandbox_name_))
            {
                last_error_message_ = "Sandbox not found";
                return false;
            }

            // This is the same lookup as in CallLuaFunction: the function is fetched from the
            // sandbox table, and then the table is removed.
            owner_lua_.LuaState.GetField(-1, function_name);
            owner_lua_.LuaState.Remove(-2);

            return CpLuaExecuter.CallResume(owner_lua_.LuaState, out is_yield_, out last_error_message_, rets, args, true);
        }
        #endregion
    }
}
