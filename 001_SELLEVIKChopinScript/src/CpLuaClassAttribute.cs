using System;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    // 属性クラス : MonoBehaviour などを派生しないクラスを LUA に登録するためのもの
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class CpLuaClassAttribute : Attribute
    {
        // モジュール名
        private string module_name_ = "";

        // 対象クラス型の mangling name を module にする
        public CpLuaClassAttribute() { }

        // モジュール名を指定
        public CpLuaClassAttribute(string module_name)
        {
            // An explicit module name replaces the default of the class type's mangled name.
            this.module_name_ = module_name;
        }

        // モジュール名 ( 空ならクラス型の mangling name )
        public string ModuleName
        {
            get { return module_name_; }
        }
    }
}
