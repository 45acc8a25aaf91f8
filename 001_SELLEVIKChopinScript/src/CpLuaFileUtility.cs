/*
 * Registers a custom file loader with UniLua's LuaFile, quietly ignoring a null loader.
 */
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    public static class CpLuaFileUtility
    {
        //----------
        // ファイル読み込みクラス追加
        public static void AddLoader(ICpLuaFileLoader loader)
        {
            if( loader != null ) { UniLua.LuaFile.AddLoader( loader ); }
        }
    }
}
