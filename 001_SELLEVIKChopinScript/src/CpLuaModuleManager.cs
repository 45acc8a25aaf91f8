/*
 * Makes C# modules loadable through Lua's require. A searcher added to package.searchers looks a
 * module up by name in two static dictionaries. On a hit it returns a loader that calls the
 * module's OpenLib. The dictionaries are keyed by module name and by original C# type. They are
 * filled by scanning every loaded assembly, either at registration or on the first lookup. The
 * type-keyed table lets stack code find the module for a C# object's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// モジュール管理.
    /// </summary>
    internal static class CpLuaModuleManager
    {
        #region field
        /// @{
        /// アクセス用テーブル.
        /// モジュール名でアクセス時に利用する.
        private static Dictionary<string, ICpLuaModule> name_module_table_ = null;

        /// @{
        /// アクセス用テーブル.
        /// 元クラスの型でアクセス時に利用する.
        private static Dictionary<Type, ICpLuaModule> original_type_module_table_ = null;
        #endregion

        #region public method
        /// @brief モジュール管理を登録する.
        /// @param lua_state Luaステート.
        public static void RegisterModuleManager(ILuaState lua_state)
        {
            if (lua_state == null) { return; }

            if (name_module_table_ == null || original_type_module_table_ == null)
            {
                SetupLuaModule();
            }

            // The top is saved so that the package table and the searchers list pushed below can
            // be dropped at the end, leaving the stack as it was.
            int top = lua_state.GetTop();

            lua_state.GetGlobal("package");  // 0
            lua_state.GetField(-1, "searchers"); // 1

            int l = lua_state.RawLen(-1);
            lua_state.PushCSharpFunction(new CSharpFunctionDelegate(SearchModuleFunction)); // 2

            // Storing at RawLen + 1 appends, so this searcher runs after those already present; if
            // the list holds 4 entries, this one becomes the 5th.
            lua_state.RawSetI(-2, l + 1);

            lua_state.SetTop(top);
        }
        #endregion

        #region private method
        /// @brief モジュール検索用の関数.
        private static int SearchModuleFunction(ILuaState lua_state)
        {
            if (lua_state == null) { return 1; }

            // 読み込みモジュール名を取得.
            string module_name = lua_state.ToString(1);
            // Clearing the stack lets the return values start at index 1.
            lua_state.SetTop(0);

            // モジュールを取得.
            ICpLuaModule module = GetModule(module_name);

            if (module == null)
            {
                // A nil result tells require that this searcher has no match for the name.
                lua_state.PushNil();
                return 1;
            }

            // require calls the returned loader with the module name and this second value, so the
            // module userdata arrives as argument 2 of LoadModuleFunction.
            lua_state.PushCSharpFunction(new CSharpFunctionDelegate(LoadModuleFunction));
            lua_state.PushLightUserData(module);

            return 2;
        }

        /// @brief モジュール読み込み用の関数.
        private static int LoadModuleFunction(ILuaState lua_state)
        {
            if (lua_state == null) { return 0; }

            // Argument 2 is the light userdata that SearchModuleFunction returned next to the
            // loader.
            ICpLuaModule module = lua_state.ToObject(2) as ICpLuaModule;
            lua_state.SetTop(0);

            // ここでモジュールを読み込む.
            return module.OpenLib(lua_state);
        }
        #endregion

        #region public method
        /// @brief モジュールの初期化.
        public static void SetupLuaModule()
        {
            // Existing tables are dropped and rebuilt, so calling this again rescans all
            // assemblies and creates new module instances.
            if (name_module_table_ != null)
            {
                name_module_table_.Clear();
                name_module_table_ = null;
            }

            if (original_type_module_table_ != null)
            {
                original_type_module_table_.Clear();
                original_type_module_table_ = null;
            }

            name_module_table_ = new Dictionary<string, ICpLuaModule>();
            original_type_module_table_ = new Dictionary<Type, ICpLuaModule>();

            Type module_type = typeof(ICpLuaModule);
            Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly assembly in assemblys)
            {
                Type[] types = assembly.GetTypes();

                foreach (Type type in types)
                {
                    // 抽象クラスでないか、指定のインターフェイスを継承しているか確認.
                    // [CpLuaClass] のクラスはリフレクションでモジュールにする.
                    bool is_lua_class = type.IsDefined(typeof(CpLuaClassAttribute), false);
                    // A type passes when it has the CpLuaClass attribute, or when it is a
                    // non-abstract class with a public parameterless constructor that implements
                    // ICpLuaModule.
                    if (!is_lua_class && (!type.IsClass || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || !module_type.IsAssignableFrom(type))) { continue; }

                    // Every other class assignable to ICpLuaModule in any loaded assembly is created
                    // through its parameterless constructor.
                    ICpLuaModule module = is_lua_class ? new CpLuaClassModule(type) : Activator.CreateInstance(type) as ICpLuaModule;

                    // Add throws on a second module with the same Name or OriginalType, which ends
                    // the scan with the tables only partly filled.
                    name_module_table_.Add(module.Name, module);
                    original_type_module_table_.Add(module.OriginalType, module);
                }
            }
        }

        /// @brief モジュール名でモジュールを取得する.
        public static ICpLuaModule GetModule(string module_name)
        {
            // Only the type table is checked; SetupLuaModule always sets both tables together.
            if (original_type_module_table_ == null) { SetupLuaModule(); }

            ICpLuaModule module = null;

            if (!name_module_table_.TryGetValue(module_name, out module)) { return null; }

            return module;
        }

        /// @brief 元クラスの型でモジュールを取得する.
        public static ICpLuaModule GetModule(Type original_type)
        {
            if (original_type == null) { return null; }

            if (original_type_module_table_ == null) { SetupLuaModule(); }

            ICpLuaModule module = null;

            // The lookup is by exact type, so a subclass of a registered type finds no module.
            if (!original_type_module_table_.TryGetValue(original_type, out module)) { return null; }

            return module;
        }
        #endregion
    }
}
