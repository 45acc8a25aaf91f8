/*
 * Builds a Lua module table from a C# class marked with CpLuaClassAttribute. Each public static or
 * instance method declared on the class becomes a Lua function, unless CpLuaIgnoreBindAttribute
 * excludes it directly or through its property. That function converts the Lua arguments, invokes
 * the method by reflection and pushes the result. The table is its own __index, so a table whose
 * metatable is this module finds these functions as methods, and instance calls take their target
 * from argument 1.
 */
using System;
using System.Reflection;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// [CpLuaClass] のクラスをリフレクションで LUA に登録するモジュール.
    /// </summary>
    internal class CpLuaClassModule : ICpLuaModule
    {
        // 元クラスの型
        private Type original_type_ = null;

        // モジュール名
        private string name_ = null;

        // 生成
        public CpLuaClassModule(Type original_type)
        {
            original_type_ = original_type;

            // 名前の指定がなければ、クラス型の mangling name をモジュール名にする
            string module_name = original_type.GetCustomAttribute<CpLuaClassAttribute>().ModuleName;
            // A null or empty ModuleName falls back to FullName, so a nested class gives a name
            // such as "Ns.Outer+Inner".
            name_ = string.IsNullOrEmpty(module_name) ? original_type.FullName : module_name;
        }

        // モジュール名
        public string Name
        {
            get { return name_; }
        }

        // 元クラスの型
        public Type OriginalType
        {
            get { return original_type_; }
        }

        // モジュールテーブルを積む : public メソッドとプロパティのアクセサを関数として持ち、
        // インスタンスのテーブルから引けるように自身を __index にする
        public int OpenLib(ILuaState lua_state)
        {
            lua_state.NewTable();

            // DeclaredOnly skips inherited members such as ToString, while property accessors like
            // get_X are bound under those names; methods sharing a name overwrite one another, so
            // one overload per name remains.
            foreach (MethodInfo method in original_type_.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (IsIgnoreBind(method)) { continue; }

                MethodInfo bind_method = method;
                lua_state.PushCSharpFunction(state => CallMethod(state, bind_method));
                lua_state.SetField(-2, method.Name);
            }

            // Copying the table and storing it as its own __index leaves exactly one table on the
            // stack, which is the single value returned.
            lua_state.PushValue(-1);
            lua_state.SetField(-2, "__index");
            return 1;
        }

        // [CpLuaIgnoreBind] のメソッド、またはそのプロパティのアクセサか
        private bool IsIgnoreBind(MethodInfo method)
        {
            if (method.IsDefined(typeof(CpLuaIgnoreBindAttribute), false)) { return true; }

            foreach (PropertyInfo property in original_type_.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Every property is scanned for each method, so an ignored property hides both of
                // its accessors.
                if ((property.GetMethod == method || property.SetMethod == method) && property.IsDefined(typeof(CpLuaIgnoreBindAttribute), false)) { return true; }
            }
            return false;
        }

        // 呼び出し : インスタンスメソッドは obj:Method(...) で、引数 1 のテーブルが持つインスタンスに対して呼ぶ
        private static int CallMethod(ILuaState lua_state, MethodInfo method)
        {
            object target = method.IsStatic ? null : CpLuaStackControl.ToInstance(lua_state, 1);
            // For obj:Move(3, 4) the stack is obj, 3, 4 and the arguments start at 2; a static
            // Move(3, 4) starts at 1.
            int first_index = method.IsStatic ? 1 : 2;

            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                args[i] = ToArgument(CpLuaStackControl.ToValue(lua_state, first_index + i, false), parameters[i].ParameterType);
            }

            // 例外はそのまま LUA のエラーになる
            object ret = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            if (method.ReturnType == typeof(void)) { return 0; }

            // [CpLuaMultiReturn] の配列は、要素ごとの戻り値にする
            if (method.IsDefined(typeof(CpLuaMultiReturnAttribute), false))
            {
                Array rets = (Array)ret;
                foreach (object value in rets) { CpLuaStackControl.PushValue(lua_state, value); }
                // The element count is the Lua result count, so an empty array gives Lua no
                // values.
                return rets.Length;
            }

            CpLuaStackControl.PushValue(lua_state, ret);
            return 1;
        }

        // 数値は引数の型 ( int, float, enum など ) に変換し、それ以外はそのまま渡す
        private static object ToArgument(object value, Type type)
        {
            // Lua numbers arrive as double, and any other value passes unchanged, so it must
            // already match the parameter type or Invoke throws.
            if (!(value is double)) { return value; }
            // Convert rounds to the nearest even value, so 2.7 for an int gives 3 and 2.5 gives 2;
            // for an enum, 3.0 becomes the member with value 3.
            return type.IsEnum ? Enum.ToObject(type, Convert.ToInt32(value)) : Convert.ChangeType(value, type);
        }
    }
}
