/*
 * Reads the table on top of a Lua stack into a list of entries and formats them as text. The text
 * overload calls the out overload, then prints the array entries with their index and the keyed
 * entries with their key name. The out overload walks the array part by index and then every
 * remaining key with Next, and leaves the stack as it found it.
 */
using System;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    public static class CpLuaDebug
    {
        // table ダンプ
        public static string DumpTable(ILuaState lua_state)
        {
            // NIL ならば無視
            if (lua_state == null)
            {
                // A null state gives an empty string here, but the out overload below has no such
                // check and would fail on a null state.
                return string.Empty;
            }

            // ダンプ
            DictionaryTableInfo[] table_info = null;
            // The table must already be on top of the stack; when it is not, table_info stays null
            // and the result is an empty string.
            DumpTable(lua_state, out table_info);
            if (table_info == null)
            {
                return string.Empty;
            }

            // 文字列生成
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            // ヘッダ
            text.Append("=============== Table Dump ===============\n");

            // 内容
            bool is_index_dump = true;
            // The entries arrive with the array part first (Index 1..n) and the keyed part after
            // it (Index 0), so one switch is enough to change the layout.
            for (int n = 0, length = table_info.Length; n < length; ++n)
            {
                DictionaryTableInfo info = table_info[n];

                // 最初の辞書を検出
                if (info.Index == 0)
                {
                    // The separator is written once, on the first keyed entry; from then on every
                    // row uses the key-name layout.
                    if (is_index_dump)
                    {
                        text.Append("==========================================\n");
                        is_index_dump = false;
                    }
                }

                // Key は Index or 名前
                if (is_index_dump)
                {
                    // For example {10, 20, x = 1} prints rows [  1] and [  2], then the separator,
                    // then a row for x.
                    text.AppendFormat("[{0,3}] {1} = {2}\n", info.Index, info.Type, info.Value);
                }
                else
                {
                    // The column widths only pad; longer type or key text still prints in full and
                    // pushes the columns out.
                    text.AppendFormat("[{0,-19}] {1,-20} = {2}\n", info.Type, info.Name, info.Value);
                }
            }

            // 戻り値
            return text.ToString();
        }

        // Table Dump
        public static void DumpTable(ILuaState lua_state, out DictionaryTableInfo[] table_info)
        {
            // Null is the signal the text overload uses to tell that the top of the stack was not
            // a table.
            table_info = null;

            // TABLE で無ければ無視
            if (!lua_state.IsTable(-1))
            {
                return;
            }

            // 生成
            System.Collections.Generic.List<DictionaryTableInfo> info_list = new System.Collections.Generic.List<DictionaryTableInfo>(128);

            // index table ( array ) 要素
            int array_size = lua_state.RawLen(-1);
            // Lua arrays start at 1, so the loop counter is shifted by one for RawGetI and for the
            // recorded Index.
            for (int n = 0; n < array_size; ++n)
            {
                lua_state.RawGetI(-1, n + 1);

                // 生成
                DictionaryTableInfo info = default(DictionaryTableInfo);
                info.Index = n + 1;
                info.Name = string.Empty;
                info.Type = lua_state.Type(-1);
                // Each value is pushed and popped in turn, so the table stays at -1 throughout the
                // loop.
                info.Value = CpLuaStackControl.ToValue(lua_state, -1, true);
                info_list.Add(info);

                // スタックから解放
                lua_state.Pop(1);
            }

            // 辞書型要素
            lua_state.PushNil();
            // Next pops the key at -1 and pushes the next key and its value, so the table sits at
            // -2 in this loop. It returns false after the last pair, with the nil key popped.
            while (lua_state.Next(-2))
            {
                // 配列要素は取得済み
                double index = lua_state.Type(-2) == LuaType.LUA_TNUMBER ? lua_state.ToNumber(-2) : 0;
                // Only whole-number keys from 1 to the array length are skipped. For example, with
                // an array length of 3, keys 2.5, 0 and 4 are still listed here.
                if (index >= 1 && index <= array_size && index == Math.Floor(index))
                {
                    lua_state.Pop(1);
                    continue;
                }

                // 辞書型 Key ( 数値の Key は書き換わらないよう、コピーを文字列にする )
                DictionaryTableInfo info = default(DictionaryTableInfo);
                info.Index = 0;
                // lua_tolstring turns a number in place into a string. If that happened to the
                // real key, the following Next call would be given a key that is not in the table.
                lua_state.PushValue(-2);
                info.Name = lua_state.ToString(-1);
                lua_state.Pop(1);
                info.Type = lua_state.Type(-1);
                info.Value = CpLuaStackControl.ToValue(lua_state, -1, true);
                info_list.Add(info);

                // スタックから解放
                lua_state.Pop(1);
            }

            // arrayに変換
            table_info = info_list.ToArray();
        }
    }
}
