using System;

namespace Volume_Visualization
{
    /// <summary>
    /// Simple 3D vector. A struct, so an assignment copies it and the copy can be changed alone.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float length()
        {
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Normalises this vector and returns the length it had. A zero vector stays zero and
        /// returns 0.
        /// </summary>
        public float normLength()
        {
            float len = length();
            if (len > 0) scale(1.0f / len);
            return len;
        }

        public void normalize()
        {
            normLength();
        }

        public void scale(float s)
        {
            x *= s;
            y *= s;
            z *= s;
        }

        public void add(Vector3 v)
        {
            x += v.x;
            y += v.y;
            z += v.z;
        }

        /// <summary>
        /// Adds the value to each component.
        /// </summary>
        public void add(float s)
        {
            x += s;
            y += s;
            z += s;
        }

        public float dot(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Vector3 cross(Vector3 v)
        {
            return new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return v * s;
        }
    }
}
