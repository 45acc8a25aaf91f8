/*
 * Wraps one Unity GameObject together with its Transform so that script code can create, find,
 * move, rotate, scale and destroy scene objects. The class is registered under the module name
 * UnityGameObject through CpLuaClass. The static members create or find objects and return a new
 * wrapper for each result. The instance members act on the stored GameObject and Transform, which
 * every setter keeps paired. Destroy and DestroyImmediate clear both fields, and after that the
 * transform members return without doing anything.
 */
using System;
using UnityEngine;

namespace SELLEVIK.Chopin.Script
{
    // GameObject
    [CpLuaClass("UnityGameObject")]
    public class CpLuaGameObject
    {
        // GameObject
        private GameObject gameobject_ = null;

        // Transform
        private Transform transform_ = null;

        // プリミティブ
        public enum PrimitiveType
        {
            /// <summary>
            /// Each member is cast by number to UnityEngine.PrimitiveType in CreatePrimitive, so
            /// every value here must match the Unity member of the same name.
            /// </summary>
            Sphere = 0,
            Capsule = 1,
            Cylinder = 2,
            Cube = 3,
            Plane = 4,
            Quad = 5,
        }

        // 生成
        public CpLuaGameObject(GameObject gameobject)
        {
            // The transform is read at once, so a null argument throws here rather than giving an
            // empty wrapper.
            gameobject_ = gameobject;
            transform_ = gameobject_.transform;
        }

        // MonoBehaviour が持っている元のゲームオブジェクトを取得
        public GameObject OriginalGameObject
        {
            get { return gameobject_; }
            set
            {
                // A null value is ignored and the current pair is kept, so this setter can never
                // empty the wrapper.
                if (value == null)
                {
                    return;
                }
                gameobject_ = value;
                transform_ = gameobject_.transform;
            }
        }

        // MonoBehaviour が持っている元の Transform を取得
        public Transform OriginalTransform
        {
            get { return transform_; }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Setting the Transform also switches the GameObject, which keeps the two fields
                // pointing at the same object.
                transform_ = value;
                gameobject_ = transform_.gameObject;
            }
        }

        // TAG
        public string Tag
        {
            // Tag, Name and Active read gameobject_ with no null check, so they must not be used
            // on a wrapper that has been destroyed through Destroy or DestroyImmediate.
            get { return gameobject_.tag; }
            set { gameobject_.tag = value; }
        }

        // 名前
        public string Name
        {
            get { return gameobject_.name; }
            set { gameobject_.name = value; }
        }

        // SetActive
        public bool Active
        {
            get { return gameobject_.activeSelf; }
            set { gameobject_.SetActive(value); }
        }

        // 親
        public CpLuaGameObject Parent
        {
            // Every read builds a new wrapper, so two reads give different objects over the same
            // parent. A root object gives null. The setter treats null, or a destroyed wrapper, as
            // "move to the root".
            get { return (transform_.parent == null) ? null : new CpLuaGameObject(transform_.parent.gameObject); }
            set { transform_.parent = (value == null || value.transform_ == null) ? null : value.transform_; }
        }

        #region Utility

        // プリミティブから生成
        public static CpLuaGameObject CreatePrimitive(string name, PrimitiveType primitive_type)
        {
            // The script-side enum is converted by its numeric value, not by its name.
            UnityEngine.PrimitiveType type = (UnityEngine.PrimitiveType)primitive_type;
            GameObject gameobject = GameObject.CreatePrimitive(type);
            gameobject.name = name;
            return new CpLuaGameObject(gameobject);
        }

        // Resources から生成
        public static CpLuaGameObject CreateFromResources(string resource_path)
        {
            // Load returns the prefab asset itself. Instantiate then places a copy in the scene,
            // and that copy is what gets wrapped. A path with no GameObject asset gives null.
            GameObject gameobject = Resources.Load<GameObject>(resource_path);
            if (gameobject == null)
            {
                return null;
            }
            return new CpLuaGameObject(UnityEngine.Object.Instantiate(gameobject) as GameObject);
        }

        // 生成
        public static CpLuaGameObject Create(string name)
        {
            return new CpLuaGameObject(new GameObject(name));
        }

        // コピー
        public static CpLuaGameObject Copy(GameObject gobj, string name)
        {
            if (gobj == null)
            {
                return null;
            }

            // Unity names the clone after the source with "(Clone)" added. That name is kept when
            // the name argument is null or empty.
            GameObject copy = GameObject.Instantiate(gobj) as GameObject;
            if (!string.IsNullOrEmpty(name))
            {
                copy.name = name;
            }

            return new CpLuaGameObject(copy);
        }

        // 名前から検索
        public static CpLuaGameObject Find(string name_path)
        {
            // GameObject.Find only returns active objects, and name_path may be a hierarchy path
            // separated by '/'.
            GameObject gobj = GameObject.Find(name_path);
            if (gobj == null)
            {
                return null;
            }
            return new CpLuaGameObject(gobj);
        }

        // タグから検索
        public static CpLuaGameObject FindWithTag(string tag_name)
        {
            GameObject gobj = GameObject.FindWithTag(tag_name);
            if (gobj == null)
            {
                return null;
            }
            return new CpLuaGameObject(gobj);
        }

        // タグから検索 (all)
        public static CpLuaGameObject[] FindWithTagAll(string tag_name)
        {
            // When no object has the tag, the result is an empty array, not null.
            GameObject[] gobj = GameObject.FindGameObjectsWithTag(tag_name);
            int gobj_length = gobj.Length;
            CpLuaGameObject[] result = new CpLuaGameObject[gobj_length];
            for (int n = 0; n < gobj_length; ++n)
            {
                result[n] = new CpLuaGameObject(gobj[n]);
            }
            return result;
        }

        // GameObjectを破棄
        public void Destroy()
        {
            if (gameobject_ == null)
            {
                return;
            }

            // Object.Destroy removes the object at the end of the frame. The fields are cleared at
            // once anyway, so this wrapper stops acting on the object straight away.
            UnityEngine.Object.Destroy(gameobject_);

            gameobject_ = null;
            transform_ = null;
        }

        // GameObjectを破棄 (immediate)
        public void DestroyImmediate()
        {
            if (gameobject_ == null)
            {
                return;
            }

            // Unlike Destroy, the object is removed at once, within this call.
            UnityEngine.Object.DestroyImmediate(gameobject_);

            gameobject_ = null;
            transform_ = null;
        }

        // GameObject SendMessage
        public void SendMessage(string message, object param)
        {
            if (gameobject_ == null)
            {
                return;
            }

            // DontRequireReceiver means that a message no component handles is silently dropped
            // instead of logging an error.
            gameobject_.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }

        // GameObject SendMessage (int)
        public void SendMessageInt(string message, int param)
        {
            if (gameobject_ == null)
            {
                return;
            }

            // The value reaches receivers as an int, whatever a generic object parameter would
            // have held.
            gameobject_.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }

        // GameObject SendMessage (float)
        public void SendMessageFloat(string message, float param)
        {
            if (gameobject_ == null)
            {
                return;
            }

            gameobject_.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }

        // 子供のGameObjectを取得
        public CpLuaGameObject GetChild(string name_path)
        {
            if (transform_ == null)
            {
                return null;
            }

            // name_path is looked up relative to this transform, so "a/b" finds grandchild b under
            // child a. No match gives null.
            Transform child = transform_.FindChild(name_path);
            if (child == null)
            {
                return null;
            }

            return new CpLuaGameObject(child.gameObject);
        }

        // 全ての子供を取得
        public CpLuaGameObject[] GetChildAll()
        {
            if (transform_ == null)
            {
                // A destroyed wrapper gives an empty array, so callers can loop over it without a
                // null check.
                return new CpLuaGameObject[0];
            }

            int child_count = transform_.childCount;
            CpLuaGameObject[] result = new CpLuaGameObject[child_count];
            for (int n = 0; n < child_count; ++n)
            {
                // Only the direct children are listed, in their sibling order; grandchildren are
                // not included.
                result[n] = new CpLuaGameObject(transform_.GetChild(n).gameObject);
            }

            return result;
        }

        // MonoBehaviour よりゲームオブジェクトを取得
        public static CpLuaGameObject GetGameObject(MonoBehaviour behaviour)
        {
            return (behaviour != null) ? new CpLuaGameObject(behaviour.gameObject) : null;
        }

        #endregion

        #region Transform

        // 移動 ( World )
        public void MoveWorld(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            // The offset is applied along the world axes, so the object's rotation does not change
            // the direction of the move.
            transform_.Translate(x, y, z, Space.World);
        }

        // 移動 ( Local )
        public void MoveLocal(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            // Space.Self applies the offset along the object's own rotated axes.
            transform_.Translate(x, y, z, Space.Self);
        }

        // 移動 ( Target )
        public void MoveTarget(CpLuaGameObject gameobject, float distance)
        {
            if (transform_ == null || gameobject == null || gameobject.transform_ == null)
            {
                return;
            }
            // The object moves a fixed distance toward the target. For example, from the origin
            // toward (3,4,0) with distance 2, the direction is (0.6,0.8,0) and the object ends at
            // (1.2,1.6,0). A distance larger than the gap carries it past the target, and
            // identical positions give a zero direction, so it does not move.
            Vector3 velocity = gameobject.transform_.position - transform_.position;
            Vector3 direct = velocity.normalized;
            transform_.Translate(direct * distance, Space.World);
        }

        // 座標指定 ( World )
        public void SetPositionWorld(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.position = new Vector3(x, y, z);
        }

        // 座標指定 ( Local )
        public void SetPositionLocal(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localPosition = new Vector3(x, y, z);
        }

        // 座標取得 ( World )
        [CpLuaMultiReturn]
        public float[] GetPositionWorld()
        {
            if (transform_ == null)
            {
                // A destroyed wrapper returns three zeros rather than null. The same holds for the
                // other getters of this kind.
                return new float[3];
            }
            Vector3 pos = transform_.position;
            return new float[3] { pos.x, pos.y, pos.z };
        }

        // 座標取得 ( Local )
        [CpLuaMultiReturn]
        public float[] GetPositionLocal()
        {
            if (transform_ == null)
            {
                return new float[3];
            }
            Vector3 pos = transform_.localPosition;
            return new float[3] { pos.x, pos.y, pos.z };
        }

        // 回転 ( World )
        public void RotateWorld(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.Rotate(x, y, z, Space.World);
        }

        // 回転 ( Local )
        public void RotateLocal(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.Rotate(x, y, z, Space.Self);
        }

        // 軸回転 ( World )
        public void RotateAxisWorld(float x, float y, float z, float angle)
        {
            if (transform_ == null)
            {
                return;
            }
            Vector3 axis = new Vector3(x, y, z);
            // The axis is normalized, so only its direction matters; (0,2,0) and (0,1,0) rotate
            // the same way.
            transform_.Rotate(axis.normalized, angle, Space.World);
        }

        // 軸回転 ( Local )
        public void RotateAxisLocal(float x, float y, float z, float angle)
        {
            if (transform_ == null)
            {
                return;
            }
            Vector3 axis = new Vector3(x, y, z);
            transform_.Rotate(axis.normalized, angle, Space.Self);
        }

        // 回転指定 ( World )
        public void SetAngleWorld(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            // This replaces the rotation, whereas RotateWorld adds to it.
            transform_.eulerAngles = new Vector3(x, y, z);
        }

        // 回転指定 ( Local )
        public void SetAngleLocal(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localEulerAngles = new Vector3(x, y, z);
        }

        // 軸回転指定 ( World )
        public void SetAngleAxisWorld(float x, float y, float z, float angle)
        {
            if (transform_ == null)
            {
                return;
            }
            Vector3 axis = new Vector3(x, y, z);
            // The rotation is replaced outright by angle degrees about the axis, dropping whatever
            // rotation the object had before.
            transform_.rotation = Quaternion.AngleAxis(angle, axis.normalized);
        }

        // 軸回転指定 ( Local )
        public void SetAngleAxisLocal(float x, float y, float z, float angle)
        {
            if (transform_ == null)
            {
                return;
            }
            Vector3 axis = new Vector3(x, y, z);
            transform_.localRotation = Quaternion.AngleAxis(angle, axis.normalized);
        }

        // 回転取得 ( World )
        [CpLuaMultiReturn]
        public float[] GetAngleWorld()
        {
            if (transform_ == null)
            {
                return new float[3];
            }
            // Unity returns Euler angles from 0 to 360 degrees, so an angle set as -90 reads back
            // as 270.
            Vector3 rot = transform_.eulerAngles;
            return new float[3] { rot.x, rot.y, rot.z };
        }

        // 回転取得 ( Local )
        [CpLuaMultiReturn]
        public float[] GetAngleLocal()
        {
            if (transform_ == null)
            {
                return new float[3];
            }
            Vector3 rot = transform_.localEulerAngles;
            return new float[3] { rot.x, rot.y, rot.z };
        }

        // スケール
        public void Scaling(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            // The values are added, not multiplied. For example, a local scale of (1,1,1) with
            // (0.5,0,0) becomes (1.5,1,1).
            transform_.localScale += new Vector3(x, y, z);
        }

        // スケール指定
        public void SetScale(float x, float y, float z)
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localScale = new Vector3(x, y, z);
        }

        // スケール取得 ( World )
        [CpLuaMultiReturn]
        public float[] GetScaleWorld()
        {
            if (transform_ == null)
            {
                return new float[3];
            }
            // lossyScale folds in every parent's scale, and it is only approximate when the
            // hierarchy contains rotation combined with skew.
            Vector3 scale = transform_.lossyScale;
            return new float[3] { scale.x, scale.y, scale.z };
        }

        // スケール取得 ( Local )
        [CpLuaMultiReturn]
        public float[] GetScaleLocal()
        {
            if (transform_ == null)
            {
                return new float[3];
            }
            Vector3 scale = transform_.localScale;
            return new float[3] { scale.x, scale.y, scale.z };
        }

        // リセット ( World )
        public void ResetTransformWorld()
        {
            // The position, rotation and scale are each reset to world-space identity, one after
            // another.
            ResetPositionWorld();
            ResetAngleWorld();
            ResetScaleWorld();
        }

        // 座標リセット ( World )
        public void ResetPositionWorld()
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.position = new Vector3(0, 0, 0);
        }

        // 回転リセット ( World )
        public void ResetAngleWorld()
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.eulerAngles = new Vector3(0, 0, 0);
        }

        // スケールリセット ( World )
        public void ResetScaleWorld()
        {
            if (transform_ == null)
            {
                return;
            }
            // A root object has no parent scale, so it divides by one and ends up with a local
            // scale of one.
            Vector3 scale = transform_.parent != null ? transform_.parent.lossyScale : new Vector3(1, 1, 1);
            Vector3 one = new Vector3(1, 1, 1);
            // Each axis becomes 1 divided by the parent's world scale, so the world scale becomes 1,
            // e.g. a parent of (2,4,1) gives (0.5,0.25,1). A zero axis gives infinity.
            one.x /= scale.x;
            one.y /= scale.y;
            one.z /= scale.z;
            transform_.localScale = one;
        }

        // リセット ( Local )
        public void ResetTransformLocal()
        {
            // The local counterpart of ResetTransformWorld resets the position, rotation and scale
            // relative to the parent.
            ResetPositionLocal();
            ResetAngleLocal();
            ResetScaleLocal();
        }

        // 座標リセット ( Local )
        public void ResetPositionLocal()
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localPosition = new Vector3(0, 0, 0);
        }

        // 回転リセット ( Local )
        public void ResetAngleLocal()
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localEulerAngles = new Vector3(0, 0, 0);
        }

        // スケールリセット ( Local )
        public void ResetScaleLocal()
        {
            if (transform_ == null)
            {
                return;
            }
            transform_.localScale = new Vector3(1, 1, 1);
        }

        // コライダを有効にする
        public void SetColliderEnabled(bool active)
        {
            // The 3D and 2D colliders are switched separately, and each property gives only one
            // collider of its kind. Unlike the transform members, this reads gameobject_ without a
            // null check.
            if (gameobject_.collider != null)
            {
                gameobject_.collider.enabled = active;
            }
            if (gameobject_.collider2D != null)
            {
                gameobject_.collider2D.enabled = active;
            }
        }

        // コライダの範囲を設定
        public void SetBoxColliderBounds(Vector3 center, Vector3 size)
        {
            // Only the first match is changed, checked in the order box, 2D box, sphere, then
            // capsule. An object with none of these is left as it is.
            BoxCollider boxCollider = gameobject_.GetComponent<BoxCollider>();
            if (boxCollider != null)
            {
                boxCollider.center = center;
                boxCollider.size = size;
                return;
            }

            BoxCollider2D boxCollider2D = gameobject_.GetComponent<BoxCollider2D>();
            if (boxCollider2D != null)
            {
                // Vector3 converts to Vector2 by dropping z, so the 2D box uses only the x and y
                // of center and size.
                boxCollider2D.center = center;
                boxCollider2D.size = size;
                return;
            }

            SphereCollider sphereCollider = gameobject_.GetComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                sphereCollider.center = center;
                // A sphere has no size, so size.x is taken as its radius and the other components
                // are ignored.
                sphereCollider.radius = size.x;
                return;
            }

            CapsuleCollider capsuleCollider = gameobject_.GetComponent<CapsuleCollider>();
            if (capsuleCollider != null)
            {
                capsuleCollider.center = center;
                // For a capsule, size.x becomes the radius and size.y the height, while size.z is
                // ignored.
                capsuleCollider.radius = size.x;
                capsuleCollider.height = size.y;
                return;
            }
        }

        // 指定した座標がこのオブジェクトの 2D コライダ上にあるかどうか調べる
        public bool Collider2DOverlapPoint(Vector2 touchPos)
        {
            // OverlapPoint reports one collider at the point. This returns true only when that
            // reported collider is this object's own 2D collider, so the result depends on which
            // collider Unity reports where several overlap.
            Collider2D r = Physics2D.OverlapPoint(touchPos);
            if (gameobject_.collider2D != null && gameobject_.collider2D == r)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
