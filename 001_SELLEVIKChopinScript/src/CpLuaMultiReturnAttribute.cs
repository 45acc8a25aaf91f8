using System;
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// 返回多个参数的 Lua 调用结果数组
    /// 必须显式指定 [CpLuaMultiReturn] 属性
    /// 可能导致临时内存分配
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CpLuaMultiReturnAttribute : Attribute
    {
    }
}
