namespace SELLEVIK.Chopin.Script
{
    // CpLua と CpLuaSandbox の共通操作
    public interface ICpLua
    {
        // 最後に報告されたエラー
        string LastErrorMessage { get; }

        // ファイルを実行
        bool DoFile(string file_path, object[] rets);

        // 関数を実行
        bool CallLuaFunction(string name, object[] rets, object[] args);

        // コルーチンを実行
        bool CallLuaResume(string name, object[] rets, object[] args);
    }
}
