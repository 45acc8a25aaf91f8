// Stand-in for the Unity engine: a transform's parent, children, position, rotation and scale, in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public class Transform : Component
    {
        private Transform parent_ = null;
        private List<Transform> children_ = new List<Transform>();
        private Vector3 local_position_ = Vector3.zero;
        private Quaternion local_rotation_ = Quaternion.identity;
        private Vector3 local_scale_ = Vector3.one;

        // Keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return parent_; }
            set
            {
                Vector3 world_position = position;
                Quaternion world_rotation = rotation;
                Vector3 world_scale = lossyScale;
                if (parent_ != null) { parent_.children_.Remove(this); }
                parent_ = value;
                if (parent_ != null) { parent_.children_.Add(this); }
                position = world_position;
                rotation = world_rotation;
                local_scale_ = parent_ == null ? world_scale : Divide(world_scale, parent_.lossyScale);
            }
        }

        public int childCount
        {
            get { return children_.Count; }
        }

        public Transform GetChild(int index)
        {
            return children_[index];
        }

        // A path of names below this transform, such as "Arm/Hand".
        public Transform FindChild(string name)
        {
            Transform found = this;
            foreach (string child_name in name.Split('/'))
            {
                found = found.children_.Find(child => child.gameObject.name == child_name);
                if (found == null) { return null; }
            }
            return found;
        }

        public Vector3 localPosition
        {
            get { return local_position_; }
            set { local_position_ = value; }
        }

        public Vector3 position
        {
            get { return parent_ == null ? local_position_ : parent_.position + parent_.rotation * Vector3.Scale(parent_.lossyScale, local_position_); }
            set { local_position_ = parent_ == null ? value : Divide(Quaternion.Inverse(parent_.rotation) * (value - parent_.position), parent_.lossyScale); }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? local_rotation_ : parent_.rotation * local_rotation_; }
            set { local_rotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localEulerAngles
        {
            get { return local_rotation_.eulerAngles; }
            set { local_rotation_ = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localScale
        {
            get { return local_scale_; }
            set { local_scale_ = value; }
        }

        // Each parent's scale along its own axes, as Unity gives it without skew.
        public Vector3 lossyScale
        {
            get { return parent_ == null ? local_scale_ : Vector3.Scale(parent_.lossyScale, local_scale_); }
        }

        public Quaternion localRotation
        {
            get { return local_rotation_; }
            set { local_rotation_ = value; }
        }

        /// <summary>
        /// Unity lets relativeTo be left out here and in Rotate, and then uses Space.Self, but
        /// every overload in this stub needs it.
        /// </summary>
        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.World ? translation : rotation * translation);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(Quaternion.Euler(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);
        }

        private void Rotate(Quaternion turn, Space relativeTo)
        {
            if (relativeTo == Space.Self) { local_rotation_ = local_rotation_ * turn; }
            else { rotation = turn * rotation; }
        }

        internal void CopyFrom(Transform original, Transform parent)
        {
            local_position_ = original.local_position_;
            local_rotation_ = original.local_rotation_;
            local_scale_ = original.local_scale_;
            parent_ = parent;
            if (parent_ != null) { parent_.children_.Add(this); }
        }

        // Whether the names of this transform and its parents end with the path.
        internal bool HasPath(string path)
        {
            string[] names = path.Split('/');
            Transform transform = this;
            for (int n = names.Length - 1; n >= 0; --n)
            {
                if (n == 0 && names[n].Length == 0) { return transform == null; }
                if (transform == null || transform.gameObject.name != names[n]) { return false; }
                transform = transform.parent_;
            }
            return true;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }
    }
}
