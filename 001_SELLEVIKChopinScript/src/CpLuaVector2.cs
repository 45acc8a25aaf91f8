/*
 * Wraps a UnityEngine.Vector2 in a mutable reference object that Lua scripts can hold, exposed
 * under the CpLuaClass name Vector2. Constructors are private, so instances come only from the
 * static factories and operations. Instance methods read or change this object's own vector, while
 * static operations read their arguments through OriginalVector2 and return a new wrapper or a
 * plain number, leaving inputs untouched; SmoothDamp alone writes back, into its velocity
 * argument. A null argument to any static operation throws NullReferenceException.
 */
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// 二阶矢量
    /// </summary>
    [CpLuaClass("Vector2")]
    public class CpLuaVector2
    {
        /// <summary>
        /// Because Vector2 is a struct held by value here, the setters change this field in place
        /// and every reference to this wrapper sees the change.
        /// </summary>
        private Vector2 m_vector = Vector2.zero;

        #region Constructor

        private CpLuaVector2()
        {
        }

        private CpLuaVector2(Vector2 v)
        {
            m_vector = v;
        }

        #endregion

        /// <summary>
        /// Returns a copy of the struct, so altering the returned value never changes the wrapper;
        /// SetX and SetY are the way to do that.
        /// </summary>
        public Vector2 OriginalVector2
        {
            get { return m_vector; }
        }

        public float GetX()
        {
            return m_vector.x;
        }

        public float GetY()
        {
            return m_vector.y;
        }

        public void SetX(float x)
        {
            m_vector.x = x;
        }

        public void SetY(float y)
        {
            m_vector.y = y;
        }

        public float GetMagnitude()
        {
            return m_vector.magnitude;
        }

        public float GetSqrMagnitude()
        {
            return m_vector.sqrMagnitude;
        }

        public CpLuaVector2 GetNormalized()
        {
            // A new wrapper is built and this one is left unchanged; a vector too short to
            // normalize comes back as (0, 0).
            return new CpLuaVector2(m_vector.normalized);
        }

        #region Static Members

        public static CpLuaVector2 Create()
        {
            // Gives (0, 0) from the field initializer.
            return new CpLuaVector2();
        }
        
        public static CpLuaVector2 CreateFromXY(float x, float y)
        {
            return new CpLuaVector2(new Vector2(x, y));
        }

        public static CpLuaVector2 CreateFromVector3(Vector3 v3)
        {
            // Drops z, e.g. (1, 2, 3) becomes (1, 2).
            return new CpLuaVector2(new Vector2(v3.x, v3.y));
        }

        public static CpLuaVector2 one()
        {
            return new CpLuaVector2(Vector2.one);
        }

        public static CpLuaVector2 right()
        {
            return new CpLuaVector2(Vector2.right);
        }

        public static CpLuaVector2 up()
        {
            return new CpLuaVector2(Vector2.up);
        }

        public static CpLuaVector2 zero()
        {
            return new CpLuaVector2(Vector2.zero);
        }

        public static float Angle(CpLuaVector2 from, CpLuaVector2 to)
        {
            // Unsigned angle in degrees, from 0 to 180.
            return Vector2.Angle(from.OriginalVector2, to.OriginalVector2);
        }

        public static CpLuaVector2 ClampMagnitude(CpLuaVector2 vec, float maxLength)
        {
            // Shortens only when longer than maxLength, keeping direction: (3, 4) with maxLength 2
            // gives (1.2, 1.6).
            return new CpLuaVector2(Vector2.ClampMagnitude(vec.OriginalVector2, maxLength));
        }

        public static float Distance(CpLuaVector2 from, CpLuaVector2 to)
        {
            return Vector2.Distance(from.OriginalVector2, to.OriginalVector2);
        }

        public static float Dot(CpLuaVector2 from, CpLuaVector2 to)
        {
            return Vector2.Dot(from.OriginalVector2, to.OriginalVector2);
        }

        public static CpLuaVector2 Lerp(CpLuaVector2 from, CpLuaVector2 to, float time)
        {
            // time is clamped to [0, 1]; from (0, 0) to (10, 0) at 0.25 gives (2.5, 0), and at 1.5
            // gives (10, 0).
            return new CpLuaVector2(Vector2.Lerp(from.OriginalVector2, to.OriginalVector2, time));
        }

        public static CpLuaVector2 Max(CpLuaVector2 a, CpLuaVector2 b)
        {
            // Per component: Max((1, 5), (3, 2)) is (3, 5).
            return new CpLuaVector2(Vector2.Max(a.OriginalVector2, b.OriginalVector2));
        }

        public static CpLuaVector2 Min(CpLuaVector2 a, CpLuaVector2 b)
        {
            return new CpLuaVector2(Vector2.Min(a.OriginalVector2, b.OriginalVector2));
        }

        public static CpLuaVector2 MoveTowards(CpLuaVector2 a, CpLuaVector2 b, float maxDistanceDelta)
        {
            // Steps toward b by at most maxDistanceDelta without overshooting: (0, 0) toward (10,
            // 0) by 3 gives (3, 0), by 20 gives (10, 0).
            return new CpLuaVector2(Vector2.MoveTowards(a.OriginalVector2, b.OriginalVector2, maxDistanceDelta));
        }

        public static CpLuaVector2 Scale(CpLuaVector2 a, CpLuaVector2 b)
        {
            return new CpLuaVector2(Vector2.Scale(a.OriginalVector2, b.OriginalVector2));
        }

        public static CpLuaVector2 SmoothDamp(CpLuaVector2 current, CpLuaVector2 target,
            CpLuaVector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // Vector2.SmoothDamp needs a ref variable, so the velocity is copied out, updated by
            // the call and written back into currentVelocity; callers must pass the same velocity
            // wrapper each frame for the smoothing to carry over.
            Vector2 vt = currentVelocity.OriginalVector2;
            Vector2 v = Vector2.SmoothDamp(current.OriginalVector2, target.OriginalVector2,
                ref vt, smoothTime, maxSpeed, deltaTime);

            currentVelocity.SetX(vt.x);
            currentVelocity.SetY(vt.y);
            return new CpLuaVector2(v);
        }

        public static CpLuaVector2 Add(CpLuaVector2 a, CpLuaVector2 b)
        {
            return new CpLuaVector2(a.OriginalVector2 + b.OriginalVector2);
        }

        public static CpLuaVector2 Subtract(CpLuaVector2 a, CpLuaVector2 b)
        {
            return new CpLuaVector2(a.OriginalVector2 - b.OriginalVector2);
        }

        public static CpLuaVector2 Multiply(CpLuaVector2 a, float multiplier)
        {
            return new CpLuaVector2(a.OriginalVector2 * multiplier);
        }

        public static CpLuaVector2 Divide(CpLuaVector2 a, float divisor)
        {
            // Float division: a divisor of 0 yields infinite or NaN components rather than an
            // exception.
            return new CpLuaVector2(a.OriginalVector2 / divisor);
        }

        public static bool Compare(CpLuaVector2 a, CpLuaVector2 b)
        {
            // Unity's Vector2 == tests approximate equality within a small tolerance, and compares
            // the values, not whether a and b are the same wrapper.
            return (a.OriginalVector2 == b.OriginalVector2);
        }

        #endregion
    }
}
