/*
 * Sealed marker attribute with no data, allowed once per method or property.
 */
using System;

namespace SELLEVIK.Chopin.Script
{
	// バインドを行わないメソッド・プロパティとして指定する
	[AttributeUsage( AttributeTargets.Method | AttributeTargets.Property ,  AllowMultiple = false )]
	public sealed class CpLuaIgnoreBindAttribute : Attribute
	{
		public CpLuaIgnoreBindAttribute() {}
	}
}
