// Stand-in for Unity's Transform (UnityEngine): local pose under a parent, world pose through the
// parents' position, rotation and scale (a negative scale mirrors the children).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Cannot be walked with foreach in this stub, whereas Unity's Transform enumerates its
    /// children. Use childCount and GetChild instead.
    /// </summary>
    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Read-only in this stub, whereas Unity's parent also has a setter, which acts like
        /// SetParent.
        /// </summary>
        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        // Columns of the local-to-world matrix: the three scaled axes and the origin.
        (Vector3 x, Vector3 y, Vector3 z, Vector3 origin) Matrix
        {
            get
            {
                Vector3 x = localRotation * Vector3.right * localScale.x;
                Vector3 y = localRotation * Vector3.up * localScale.y;
                Vector3 z = localRotation * Vector3.forward * localScale.z;
                if (parent == null)
                {
                    return (x, y, z, localPosition);
                }
                var m = parent.Matrix;
                return (Apply(m, x), Apply(m, y), Apply(m, z), Apply(m, localPosition) + m.origin);
            }
        }

        static Vector3 Apply((Vector3 x, Vector3 y, Vector3 z, Vector3 origin) m, Vector3 v) => m.x * v.x + m.y * v.y + m.z * v.z;

        internal Vector3 TransformPoint(Vector3 point)
        {
            var m = Matrix;
            return Apply(m, point) + m.origin;
        }

        internal Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - Matrix.origin);

        public Vector3 TransformVector(Vector3 vector) => Apply(Matrix, vector);

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            var m = Matrix;
            float determinant = Vector3.Dot(m.x, Vector3.Cross(m.y, m.z));
            if (determinant == 0)
            {
                return Vector3.zero;
            }
            return new Vector3(Vector3.Dot(Vector3.Cross(m.y, m.z), vector), Vector3.Dot(Vector3.Cross(m.z, m.x), vector),
                Vector3.Dot(Vector3.Cross(m.x, m.y), vector)) / determinant;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Keeps the world pose, as Unity's SetParent does by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Place(newParent, localPosition, localRotation, localScale);
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
        }

        static float Divide(float a, float b) => b == 0 ? a : a / b;

        internal void Place(Transform newParent, Vector3 localPos, Quaternion localRot, Vector3 scale)
        {
            Detach();
            parent = newParent;
            newParent?.children.Add(this);
            localPosition = localPos;
            localRotation = localRot;
            localScale = scale;
        }

        internal void Detach()
        {
            parent?.children.Remove(this);
            parent = null;
        }

        public void SetLocalPositionAndRotation(Vector3 localPos, Quaternion localRot)
        {
            localPosition = localPos;
            localRotation = localRot;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }
    }
}
