/*
 * Converts between C# values and values on a UniLua stack. PushValue picks a Lua form by the
 * value's runtime type. It recurses through PushTable and PushArray for dictionaries and arrays.
 * Objects whose type has a module in CpLuaModuleManager become instance tables built by
 * PushInstance. ToValue goes the other way, trying a table first as a module instance, then as a
 * DictionaryTable, then as an array. ToTable and ToArray call ToValue for each element, and the To
 * methods leave the stack at the height they found it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// Luaスタック操作用関数群.
    /// </summary>
    public static class CpLuaStackControl
    {
        /// @brief スタックに値を積む.
        /// @param lua_state Luaステート.
        /// @param value 積む値.
        public static void PushValue(ILuaState lua_state, object value)
        {
            if (lua_state == null) { return; }

            // 値がnilの場合.
            if (value == null) { lua_state.PushNil(); }
            // 値が浮動小数点の場合.
            else if (value is float || value is double) { lua_state.PushNumber(System.Convert.ToDouble(value)); }
            // 値が整数の場合.
            else if (value is sbyte || value is short || value is int || value.GetType().IsEnum) { lua_state.PushInteger(System.Convert.ToInt32(value)); }
            // 値が整数(64bit)の場合.
            else if (value is Int64 || value is UInt64) { lua_state.PushUInt64(value is Int64 ? unchecked((ulong)(Int64)value) : (UInt64)value); }
            // 値が非負整数の場合.
            else if (value is byte || value is ushort || value is uint) { lua_state.PushUnsigned(System.Convert.ToUInt32(value)); }
            // 値がLuaCFunctionの場合.
            else if (value is CSharpFunctionDelegate) { lua_state.PushCSharpFunction((CSharpFunctionDelegate)value); }
            // 値がブール値の場合.
            else if (value is bool) { lua_state.PushBoolean(System.Convert.ToBoolean(value)); }
            // 値が文字列の場合.
            else if (value is string) { lua_state.PushString(System.Convert.ToString(value)); }
            // 値がテーブルの場合.
            else if (value is DictionaryTable) { PushTable(lua_state, (DictionaryTable)value); }
            // 値が配列の場合.
            else if (value.GetType().IsArray)
            {
                // Any array, for example an int[], is first copied into an object[] so that
                // PushArray can push each element through PushValue.
                ICollection col = (ICollection)value;
                object[] array = new object[col.Count];
                col.CopyTo(array, 0);

                PushArray(lua_state, array);
            }
            // モジュールの場合.           
            else
            {
                // クラスに紐づくモジュールを取得.
                ICpLuaModule module = CpLuaModuleManager.GetModule(value.GetType());

                // 紐づくモジュールがあれば.
                if (module != null) { PushInstance(lua_state, module.Name, value); }
                // 紐づくモジュールがなければ、ポインタとして値を積む.
                else { lua_state.PushLightUserData(value); }
            }
        }

        /// @brief スタック上のオブジェクトに変換する.
        /// @param lua_state Luaステート.
        /// @param index スタック上のインデックス.
        /// @param type_name_to_string Luaの対応型以外は、変換可能に文字列を取得するか.
        /// \return スタック上のオブジェクト.
        public static object ToValue(ILuaState lua_state, int index, bool type_name_to_string)
        {
            if (lua_state == null) { return null; }

            // 現在見ている値の型を取得.
            LuaType lua_type = lua_state.Type(index);

            // 取得した型によって、返す値を設定する.
            switch (lua_type)
            {
                case LuaType.LUA_TBOOLEAN: { return lua_state.ToBoolean(index); }
                // Every Lua number comes back as a double, so an int pushed as 5 is read back as
                // 5.0.
                case LuaType.LUA_TNUMBER: { return lua_state.ToNumber(index); }
                case LuaType.LUA_TSTRING: { return lua_state.ToString(index); }
                case LuaType.LUA_TUINT64: { return lua_state.ToUInt64(index); }
                // ユーザーデータのポインタが入っている場合は、オブジェクトとして返す.
                case LuaType.LUA_TLIGHTUSERDATA: { return lua_state.ToObject(index); }
                case LuaType.LUA_TNIL: { return null; }
                // テーブルの場合.
                case LuaType.LUA_TTABLE:
                    {
                        // まずはモジュールか判定する.
                        object instance = ToInstance(lua_state, index);
                        // A table with a "this" field holding a C# object is taken as a module
                        // instance before any other check.
                        if (instance != null) { return instance; }

                        // 次にテーブルか判定する.
                        DictionaryTable table = ToTable(lua_state, index);
                        // ToTable accepts any table whose raw length is 0, so an empty table {}
                        // becomes an empty DictionaryTable, not an empty array.
                        if (table != null) { return table; }

                        // 次に配列か判定する.
                        object[] array = ToArray(lua_state, index);
                        // This is reached only for tables with a positive raw length; a mixed
                        // table like {1, x = 2} becomes a one-element array and loses x.
                        if (array != null) { return array; }

                        // モジュール、テーブル、配列以外はnil、文字列のどちらかを返す.
                        return type_name_to_string ? lua_state.TypeName(lua_type) : null;
                    }
                // Functions, full userdata and threads become null, or their type name, such as
                // "function", when type_name_to_string is true.
                default: { return type_name_to_string ? lua_state.TypeName(lua_type) : null; }
            }
        }

        /// @brief スタックにテーブルを積む.
        /// @param lua_state Luaステート.
        /// @param table 積むテーブル.
        public static void PushTable(ILuaState lua_state, DictionaryTable table)
        {
            if (lua_state == null || table == null) { return; }

            lua_state.NewTable();

            foreach (KeyValuePair<string, object> pair in table)
            {
                PushValue(lua_state, pair.Value);
                // SetField at -2 expects PushValue to have added exactly one value above the new
                // table.
                lua_state.SetField(-2, pair.Key);
            }
        }

        /// @brief スタックからテーブルオブジェクトを取得する.
        /// @param lua_state Luaステート.
        /// @param index スタック上のインデックス.
        public static DictionaryTable ToTable(ILuaState lua_state, int index)
        {
            if (lua_state == null) { return null; }

            // インデックスが負数の場合は、トップから数えた値.
            if (index < 0) { index = lua_state.GetTop() + index + 1; }

            // テーブルでなければ失敗.
            if (!lua_state.IsTable(index)) { return null; }

            // 配列ならば失敗する.
            int array_count = lua_state.RawLen(index);
            // A table with an array part, such as {1, 2}, is left to ToArray.
            if (array_count > 0) { return null; }

            DictionaryTable table = new DictionaryTable();

            // Iteration starts from a nil key; each successful Next pops the previous key and
            // pushes the next key and its value, so the absolute index stays valid.
            lua_state.PushNil();

            while (lua_state.Next(index))
            {
                // キーを取得 ( 数値のキーは変換で書き換わらないよう、コピーを文字列にする ).
                lua_state.PushValue(-2);
                string key = lua_state.ToString(-1);
                lua_state.Pop(1);

                // Nested values are read with type_name_to_string false, so a function field is
                // stored as null.
                switch (key)
                {
                    // Skipping these keys keeps conversion from recursing into the global or
                    // package tables; _G, for example, contains itself.
                    case "_G":
                    case "package":
                    case "__index":
                        break;
                    // スタックにある値を取得して、DictionaryTableに設定.
                    default: { table[key] = ToValue(lua_state, -1, false); } break;
                }

                // 値を取得するために、スタックに積んだ値を削除.
                lua_state.Pop(1);
            }

            return table;
        }

        /// @brief Luaモジュールをインスタンス化する.
        /// @param lua_state Luaステート.
        /// @param module_name モジュール名.
        /// @param instance モジュールが持つインスタンス.
        public static void PushInstance(ILuaState lua_state, string module_name, object instance)
        {
            // With no state or no module name nothing is pushed; with a null instance, nil is
            // pushed in its place.
            if (lua_state == null || string.IsNullOrEmpty(module_name)) { return; }

            if (instance == null)
            {
                lua_state.PushNil();
                return;
            }

            // グローバル環境にパッケージがない場合は失敗.
            int top = lua_state.GetTop();

            // The module must already be in package.loaded; on any missing step the stack is reset
            // to its starting height and nil is pushed.
            lua_state.GetGlobal("package");

            if (!lua_state.IsTable(-1))
            {
                lua_state.SetTop(top);
                lua_state.PushNil();

                return;
            }

            // パッケージテーブルにロードしたモジュールのテーブルがない場合は失敗.
            lua_state.GetField(-1, "loaded");

            if (!lua_state.IsTable(-1))
            {
                lua_state.SetTop(top);
                lua_state.PushNil();

                return;
            }

            // パッケージテーブルから該当モジュールを取得して、インスタンス化する.
            lua_state.GetField(-1, module_name);

            if (!lua_state.IsTable(-1))
            {
                lua_state.SetTop(top);
                lua_state.PushNil();

                return;
            }

            // Replace moves the module table into the slot that held package, and SetTop drops the
            // loaded table, leaving only the module table above the starting top.
            lua_state.Replace(top + 1);
            lua_state.SetTop(top + 1);

            // 新しいテーブルを作成し、先に作ったユーザーデータを代入.
            lua_state.NewTable();
            // The instance is stored as light userdata under "this", the field that ToInstance
            // reads back.
            lua_state.PushLightUserData(instance);
            lua_state.SetField(-2, "this");

            // モジュールで生成したテーブルからメタテーブルを作成し、特定のフィールドにモジュールを設定.
            lua_state.PushValue(-2);
            // The module table itself is set as the metatable of the new instance table.
            lua_state.SetMetaTable(-2);

            // Removing the module table leaves only the instance table, one value above the
            // starting top.
            lua_state.Remove(-2);
        }

        /// @brief スタック上のオブジェクトをモジュールのインスタンスとして変換する.
        /// @param lua_state Luaステート.
        /// @param index スタック上のインデックス.
        public static object ToInstance(ILuaState lua_state, int index)
        {
            if (lua_state == null) { return null; }

            // テーブルでなければ変換できない.
            if (!lua_state.IsTable(index)) { return null; }

            // GetField runs before anything else is pushed, so a relative index such as -1 still
            // points at the table.
            lua_state.GetField(index, "this");

            object instance = lua_state.ToObject(-1);

            lua_state.Pop(1);

            return instance;
        }

        /// @brief スタックに配列を積む.
        /// @param lua_state Luaステート.
        /// @param array 積む配列.
        public static void PushArray(ILuaState lua_state, object[] array)
        {
            if (lua_state == null || array == null) { return; }

            lua_state.NewTable();

            int array_count = array.Length;

            for (int i = 0; i < array_count; ++i)
            {
                PushValue(lua_state, array[i]);
                // RawSetI stores keys 1 to n without metamethods, so an array {a, b} becomes a Lua
                // sequence with a at key 1.
                lua_state.RawSetI(-2, i + 1);
            }
        }

        /// @brief スタックから配列を取得する.
        /// @param lua_state Luaステート.
        /// @param index スタック上のインデックス.
        public static object[] ToArray(ILuaState lua_state, int index)
        {
            if (lua_state == null) { return null; }

            // テーブルでなければ配列に変換できない.
            if (!lua_state.IsTable(index)) { return null; }

            int array_count = lua_state.RawLen(index);
            // The length comes from RawLen, so a table with no array part gives an empty array.
            object[] array = new object[array_count];

            for (int i = 0; i < array_count; ++i)
            {
                // Each element is pushed, converted from the top and popped, so the index keeps
                // naming the same table on every pass, even when it is negative.
                lua_state.RawGetI(index, i + 1);
                array[i] = ToValue(lua_state, -1, false);
                lua_state.Pop(1);
            }

            return array;
        }
    }
}
