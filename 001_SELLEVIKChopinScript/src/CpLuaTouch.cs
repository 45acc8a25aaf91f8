/*
 * Holds one touch's values for Lua, as a class tagged CpLuaClass with "UnityTouch" that
 * CpLuaModuleManager wraps in a CpLuaClassModule. C# code writes a snapshot through the write-only
 * setters marked CpLuaIgnoreBind. The Get methods return those stored copies, so later changes to
 * a live touch do not change what they report.
 */
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// Luaバインドクラス:Touch
    /// </summary>
    [CpLuaClass("UnityTouch")]
    public class CpLuaTouch
    {
        public enum TouchPhase
        {
            /// <summary>
            /// Values run from Began as 0 to Canceled as 4 in declaration order; the default phase
            /// below is Ended, which is 3.
            /// </summary>
            Began, Moved, Stationary, Ended, Canceled //< 定義はUnityに準拠.
        }

        #region バインド時に取得する値
        /// @{
        /// バインド時に取得する値.
        /// バインドを取得する時に値が変化していると、取得時とは違う値を取得してしまうので、定義しておく.
        private Vector2 delta_position_ = Vector2.zero;

        private float delta_time_ = 0.0f;
        private int finger_id_ = 0;
        private TouchPhase phase_ = TouchPhase.Ended;
        private Vector2 position_ = Vector2.zero;
        private int tap_count_ = 0;

        [CpLuaIgnoreBind]
        public Vector2 DeltaPosition { set { delta_position_ = value; } }

        [CpLuaIgnoreBind]
        public float DeltaTime { set { delta_time_ = value; } }

        [CpLuaIgnoreBind]
        public int FingerId { set { finger_id_ = value; } }

        [CpLuaIgnoreBind]
        public TouchPhase Phase { set { phase_ = value; } }

        [CpLuaIgnoreBind]
        public Vector2 Position { set { position_ = value; } }

        [CpLuaIgnoreBind]
        public int TapCount { set { tap_count_ = value; } }
        #endregion

        #region Luaで扱うメソッド
        [CpLuaMultiReturn]
        public float[] GetDeltaPosition()
        {
            // Both position getters return x at index 0 and y at index 1, so a delta of (3, 4)
            // becomes {3, 4}.
            return new float[] { delta_position_.x, delta_position_.y };
        }

        public float GetDeltaTime()
        {
            return this.delta_time_;
        }

        public int GetFingerId()
        {
            return this.finger_id_;
        }

        public TouchPhase GetPhase()
        {
            return this.phase_;
        }

        [CpLuaMultiReturn]
        public float[] GetPosition()
        {
            return new float[] { this.position_.x, this.position_.y };
        }

        public int GetTapCount()
        {
            return this.tap_count_;
        }
        #endregion
    }
}
