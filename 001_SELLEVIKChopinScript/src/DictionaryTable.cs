using System.Collections.Generic;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    // 文字列キーの Lua テーブル
    public class DictionaryTable : Dictionary<string, object>
    {
    }

    // テーブルダンプの一要素
    public struct DictionaryTableInfo
    {
        // 配列の添字 ( 辞書要素は 0 )
        public int Index;

        // 辞書のキー
        public string Name;

        // 値の型
        public LuaType Type;

        // 値
        public object Value;
    }
}
