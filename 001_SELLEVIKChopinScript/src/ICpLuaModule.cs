using System;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    // require で読み込まれるモジュール
    public interface ICpLuaModule
    {
        // モジュール名
        string Name { get; }

        // 元クラスの型
        Type OriginalType { get; }

        // モジュールを開き、require に返す値の数を返す
        int OpenLib(ILuaState lua_state);
    }
}
