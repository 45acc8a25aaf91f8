namespace SELLEVIK.Chopin.Script
{
    // ファイル読み込みクラス : DoFile はディスクより先にここから読む
    public interface ICpLuaFileLoader : UniLua.ILuaFileLoader
    {
    }
}
