/*
 * Exposes static game-level helpers to Lua under the name given in its CpLuaClass attribute: clock
 * and frame values from Time, quitting, scene loading, memory cleanup, screen size and PlayerPrefs
 * access. Each method forwards directly to a Unity API and keeps no state, so a Lua call sees
 * whatever Unity reports at that moment.
 */
using System;
using UnityEngine;
using UniLua;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// Unity的Lua脚本
    /// 这个类是导出的类，包含游戏运行时与游戏相关的函数
    /// </summary>
    [CpLuaClass("Unity")]
    public class CpLuaUnity
    {
        #region Execution

        /// <summary>
        /// 获取游戏的运行时间（允许暂停）
        /// </summary>
        /// <returns>运行时间</returns>
        public static float GetRunningTime()
        {
            // Time.time is scaled by Time.timeScale, so it stops advancing while timeScale is 0.
            return Time.time;
        }

        /// <summary>
        /// 获取在上一帧经过的时间(允许暂停)。
        /// </summary>
        /// <returns>经过的时间</returns>
        public static float GetFrameTime()
        {
            // Also scaled by timeScale, so it is 0 on frames while timeScale is 0.
            return Time.deltaTime;
        }

        /// <summary>
        /// 从本次运行游戏开始经过的帧数(允许暂停)。
        /// </summary>
        /// <returns>经过的帧数</returns>
        public static int GetFrameCount()
        {
            return Time.frameCount;
        }

        /// <summary>
        /// MonoBehaviour.FixedUpdate增量时间。
        /// </summary>
        public static float GetPhysicsFrameTime()
        {
            // This is the configured fixed timestep, not a measured duration.
            return Time.fixedDeltaTime;
        }

        #endregion

        #region Game control

        /// <summary>
        /// 退出游戏。
        /// </summary>
        public static void GameStop()
        {
            // Quit has no effect when running inside the editor.
            Application.Quit();
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="scene_name">场景名</param>
        /// <param name="async">是否异步执行</param>
        public static void ChangeScene(string scene_name, bool async)
        {
            if (async == true)
            {
                // The returned AsyncOperation is discarded, so Lua cannot track progress or
                // completion of the async load.
                Application.LoadLevelAsync(scene_name);
            }
            else
            {
                Application.LoadLevel(scene_name);
            }
        }

        /// <summary>
        /// 清理内存
        /// </summary>
        public static void CleanMemory()
        {
            Resources.UnloadUnusedAssets();
            // UnloadUnusedAssets only starts an asynchronous unload, and the forced full
            // collection runs straight after it rather than after the unload finishes.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        #endregion

        #region Multiple Returns

        /// <summary>
        /// 获取当前游戏的分辨率
        /// </summary>
        [CpLuaMultiReturn]
        public static int[] GetScreenSize()
        {
            // Element 0 is width and element 1 height in pixels, e.g. a 1280x720 window gives
            // {1280, 720}; the CpLuaMultiReturn mark asks for the array to reach Lua as a
            // multi-value result.
            return new int[]{
                Screen.width,
                Screen.height
            };
        }
        #endregion

        #region PlayerPrefs

        public static void PlayerPrefs_SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Each setter saves at once, so every call writes the preferences to disk rather than
            // batching writes.
            PlayerPrefs.Save();
        }

        public static void PlayerPrefs_SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public static void PlayerPrefs_SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
            PlayerPrefs.Save();
        }
        
        public static string PlayerPrefs_GetString(string key, string defaultValue)
        {
            // The getters return defaultValue when the key is absent.
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static int PlayerPrefs_GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static float PlayerPrefs_GetFloat(string key, float defaultValue)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
        #endregion
    }   // CpLuaUnity
}
