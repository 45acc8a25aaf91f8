/*
 * Wraps a UnityEngine.Vector3 in a mutable object that Lua scripts hold by reference, exposed
 * under the CpLuaClass name Vector3. Objects come only from the static factories and operations
 * because both constructors are private. Getters and setters work on this object's own field; the
 * static operations unwrap their arguments through OriginalVector3 and return fresh wrappers or
 * numbers, so inputs stay unchanged except the velocity passed to SmoothDamp. Passing null to a
 * static operation throws NullReferenceException.
 */
using UniLua;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    /// <summary>
    /// 三阶矢量
    /// </summary>
    [CpLuaClass("Vector3")]
    public class CpLuaVector3
    {
        /// <summary>
        /// Vector3 is a struct stored by value, so SetX, SetY and SetZ change it in place and all
        /// references to this wrapper observe the change.
        /// </summary>
        private Vector3 m_vector = Vector3.zero;
        
        #region Constructor

        private CpLuaVector3()
        {
        }

        private CpLuaVector3(Vector3 v)
        {
            m_vector = v;
        }

        #endregion

        public Vector3 OriginalVector3
        {
            // Hands out a copy; changing the returned struct does not reach the wrapper.
            get { return m_vector; }
        }

        #region Access XYZ

        public float GetX()
        {
            return m_vector.x;
        }

        public float GetY()
        {
            return m_vector.y;
        }

        public float GetZ()
        {
            return m_vector.z;
        }

        public void SetX(float x)
        {
            // Mutates in place instead of producing a new wrapper, unlike the static operations.
            m_vector.x = x;
        }

        public void SetY(float y)
        {
            m_vector.y = y;
        }

        public void SetZ(float z)
        {
            m_vector.z = z;
        }

        #endregion

        public float GetMagnitude()
        {
            return m_vector.magnitude;
        }

        public float GetSqrMagnitude()
        {
            return m_vector.sqrMagnitude;
        }

        public CpLuaVector3 GetNormalized()
        {
            // Leaves this wrapper unchanged; a vector too short to normalize yields (0, 0, 0).
            return new CpLuaVector3(m_vector.normalized);
        }

        #region Static Members

        public static CpLuaVector3 Create()
        {
            // Starts at (0, 0, 0) from the field initializer.
            return new CpLuaVector3();
        }

        public static CpLuaVector3 CreateFromXYZ(float x, float y, float z)
        {
            return new CpLuaVector3(new Vector3(x, y, z));
        }

        public static CpLuaVector3 CreateFromVector2(Vector2 v2)
        {
            // z is set to 0. For example, (2, 3) becomes (2, 3, 0).
            return new CpLuaVector3(new Vector3(v2.x, v2.y, 0.0f));
        }

        public static CpLuaVector3 one()
        {
            return new CpLuaVector3(Vector3.one);
        }

        public static CpLuaVector3 right()
        {
            return new CpLuaVector3(Vector3.right);
        }

        public static CpLuaVector3 up()
        {
            return new CpLuaVector3(Vector3.up);
        }

        public static CpLuaVector3 zero()
        {
            return new CpLuaVector3(Vector3.zero);
        }

        public static float Angle(CpLuaVector3 from, CpLuaVector3 to)
        {
            // Result is in degrees and unsigned, between 0 and 180.
            return Vector3.Angle(from.OriginalVector3, to.OriginalVector3);
        }

        public static CpLuaVector3 ClampMagnitude(CpLuaVector3 vec, float maxLength)
        {
            // Keeps direction and caps length: (0, 3, 4) with maxLength 2.5 gives (0, 1.5, 2);
            // shorter vectors pass through as they are.
            return new CpLuaVector3(Vector3.ClampMagnitude(vec.OriginalVector3, maxLength));
        }

        public static float Distance(CpLuaVector3 from, CpLuaVector3 to)
        {
            return Vector3.Distance(from.OriginalVector3, to.OriginalVector3);
        }

        public static float Dot(CpLuaVector3 from, CpLuaVector3 to)
        {
            return Vector3.Dot(from.OriginalVector3, to.OriginalVector3);
        }

        public static CpLuaVector3 Lerp(CpLuaVector3 from, CpLuaVector3 to, float time)
        {
            // time is clamped to [0, 1], e.g. (0, 0, 0) to (0, 0, 8) at 0.5 gives (0, 0, 4).
            return new CpLuaVector3(Vector3.Lerp(from.OriginalVector3, to.OriginalVector3, time));
        }

        public static CpLuaVector3 Max(CpLuaVector3 a, CpLuaVector3 b)
        {
            // Component-wise: Max((1, 5, 0), (3, 2, -1)) is (3, 5, 0), and Min of the same pair is
            // (1, 2, -1).
            return new CpLuaVector3(Vector3.Max(a.OriginalVector3, b.OriginalVector3));
        }

        public static CpLuaVector3 Min(CpLuaVector3 a, CpLuaVector3 b)
        {
            return new CpLuaVector3(Vector3.Min(a.OriginalVector3, b.OriginalVector3));
        }

        public static CpLuaVector3 MoveTowards(CpLuaVector3 a, CpLuaVector3 b, float maxDistanceDelta)
        {
            // Never moves past b: (0, 0, 0) toward (0, 0, 5) with 2 gives (0, 0, 2), with 9 gives
            // (0, 0, 5).
            return new CpLuaVector3(Vector3.MoveTowards(a.OriginalVector3, b.OriginalVector3, maxDistanceDelta));
        }

        public static CpLuaVector3 Scale(CpLuaVector3 a, CpLuaVector3 b)
        {
            // Component-wise product: (1, 2, 3) and (4, 5, 6) give (4, 10, 18).
            return new CpLuaVector3(Vector3.Scale(a.OriginalVector3, b.OriginalVector3));
        }

        public static CpLuaVector3 SmoothDamp(CpLuaVector3 current, CpLuaVector3 target,  
            CpLuaVector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // The ref velocity is a local copy that SmoothDamp updates; writing x, y and z back
            // into currentVelocity lets the next call continue from it, so the same wrapper must
            // be passed every frame.
            Vector3 vt = currentVelocity.OriginalVector3;
            Vector3 v = Vector3.SmoothDamp(current.OriginalVector3, target.OriginalVector3, 
                ref vt, smoothTime, maxSpeed, deltaTime);

            currentVelocity.SetX(vt.x);
            currentVelocity.SetY(vt.y);
            currentVelocity.SetZ(vt.z);
            
            return new CpLuaVector3(v);
        }

        public static CpLuaVector3 Add(CpLuaVector3 a, CpLuaVector3 b)
        {
            return new CpLuaVector3(a.OriginalVector3 + b.OriginalVector3);
        }

        public static CpLuaVector3 Subtract(CpLuaVector3 a, CpLuaVector3 b)
        {
            return new CpLuaVector3(a.OriginalVector3 - b.OriginalVector3);
        }

        public static CpLuaVector3 Multiply(CpLuaVector3 a, float multiplier)
        {
            return new CpLuaVector3(a.OriginalVector3 * multiplier);
        }

        public static CpLuaVector3 Divide(CpLuaVector3 a, float divisor)
        {
            // Dividing by 0 gives infinite or NaN components; no exception is thrown.
            return new CpLuaVector3(a.OriginalVector3 / divisor);
        }
        
        public static bool Compare(CpLuaVector3 a, CpLuaVector3 b)
        {
            // Unity's Vector3 == is approximate, treating vectors within a small tolerance as
            // equal.
            return ( a.OriginalVector3 == b.OriginalVector3 );
        }
        #endregion
    }

}
