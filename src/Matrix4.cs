/*
 * Holds a 4×4 float matrix indexed [row, col] and provides the pieces needed to build and apply 3D
 * transforms: identity, transpose, axis-angle rotation (set directly or folded into an existing
 * matrix from either side), product, general inverse and point transformation. Rotations touch
 * only the upper-left 3×3 block, and the remaining row or column of the other matrix is carried
 * through unchanged. The product and inverse return new matrices, while setIdentity, transpose,
 * SetRotate and the two rotate methods overwrite this instance. Points are treated as having a
 * fourth coordinate of 1 and are divided by the resulting w when it is not 1.
 */
using System;

namespace Volume_Visualization
{
    /// <summary>
    /// Simple 4x4 Matrix
    /// </summary>
    public class Matrix4
    {
        /// <summary>
        /// A newly allocated float array is all zero, which is what the parameterless constructor
        /// relies on to give a zero matrix.
        /// </summary>
        private float[,] elements = new float[4, 4];

        /// <summary>
        /// Returns the value in row and column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public float this[int row, int col]
        {
            // Indices outside 0–3 make the array throw IndexOutOfRangeException.
            get { return elements[row, col]; }
            set { elements[row, col] = value; }
        }

        /// <summary>
        /// Creates a matrix with all elements set to zero
        /// </summary>
        public Matrix4()
        {
        }

        /// <summary>
        /// Creates a new matrix and copies the values of m into the newly created one
        /// </summary>
        /// <param name="m"></param>
        public Matrix4(Matrix4 m)
        {
            // Copies every entry into this matrix's own array, so later changes to either matrix
            // do not show up in the other.
            elements[0, 0] = m.elements[0, 0];
            elements[0, 1] = m.elements[0, 1];
            elements[0, 2] = m.elements[0, 2];
            elements[0, 3] = m.elements[0, 3];
            elements[1, 0] = m.elements[1, 0];
            elements[1, 1] = m.elements[1, 1];
            elements[1, 2] = m.elements[1, 2];
            elements[1, 3] = m.elements[1, 3];
            elements[2, 0] = m.elements[2, 0];
            elements[2, 1] = m.elements[2, 1];
            elements[2, 2] = m.elements[2, 2];
            elements[2, 3] = m.elements[2, 3];
            elements[3, 0] = m.elements[3, 0];
            elements[3, 1] = m.elements[3, 1];
            elements[3, 2] = m.elements[3, 2];
            elements[3, 3] = m.elements[3, 3];
        }

        /// <summary>
        /// Sets this matrix to an identity matrix
        /// </summary>
        public void setIdentity()
        {
            // After this call, inverse yields the identity again and transforming a point returns
            // it unchanged, since div in the vector product is then exactly 1.
            elements[0, 0] = 1;
            elements[0, 1] = 0;
            elements[0, 2] = 0;
            elements[0, 3] = 0;
            elements[1, 0] = 0;
            elements[1, 1] = 1;
            elements[1, 2] = 0;
            elements[1, 3] = 0;
            elements[2, 0] = 0;
            elements[2, 1] = 0;
            elements[2, 2] = 1;
            elements[2, 3] = 0;
            elements[3, 0] = 0;
            elements[3, 1] = 0;
            elements[3, 2] = 0;
            elements[3, 3] = 1;
        }

        /// <summary>
        /// Transposes this matrix
        /// </summary>
        public void transpose()
        {
            // The six entries above the diagonal are saved first because each is overwritten by
            // its mirror before being written into the lower half. Diagonal entries never move.
            float f1, f2, f3, f4, f5, f6;
            f1 = elements[0, 1];
            f2 = elements[0, 2];
            f3 = elements[0, 3];
            f4 = elements[1, 2];
            f5 = elements[1, 3];
            f6 = elements[2, 3];
            elements[0, 1] = elements[1, 0];
            elements[0, 2] = elements[2, 0];
            elements[0, 3] = elements[3, 0];
            elements[1, 2] = elements[2, 1];
            elements[1, 3] = elements[3, 1];
            elements[2, 3] = elements[3, 2];
            elements[1, 0] = f1;
            elements[2, 0] = f2;
            elements[3, 0] = f3;
            elements[2, 1] = f4;
            elements[3, 1] = f5;
            elements[3, 2] = f6;
        }

        /// <summary>
        /// Sets this matrix to a rotation matrix about the vector (x,y,z) with angle
        /// </summary>
        /// <param name="angle">Angle</param>
        /// <param name="x">dir x</param>
        /// <param name="y">dir y</param>
        /// <param name="z">dir z</param>
        public void SetRotate(float angle, float x, float y, float z)
        {
            // Axis-angle rotation: angle is in radians because Math.Cos and Math.Sin take radians,
            // and the result is a pure rotation only when (x, y, z) has unit length. For angle π/2
            // about (0,0,1), the upper-left block becomes [[0,-1,0],[1,0,0],[0,0,1]], which turns
            // (1,0,0) into (0,1,0).
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            // mc is 1 − cos, the factor shared by the axis outer-product terms. xymc, zxmc and
            // zymc are the off-diagonal products, and xs, ys and zs are the sine terms added to or
            // subtracted from them.
            float mc = 1 - cos;
            float xmc = x * mc;
            float ymc = y * mc;
            float xymc = y * xmc;
            float zxmc = z * xmc;
            float zymc = z * ymc;
            float zs = z * sin;
            float xs = x * sin;
            float ys = y * sin;

            elements[0, 0] = x * xmc + cos;
            elements[0, 1] = xymc - zs;
            elements[0, 2] = zxmc + ys;
            elements[0, 3] = 0;
            elements[1, 0] = xymc + zs;
            elements[1, 1] = y * ymc + cos;
            elements[1, 2] = zymc - xs;
            elements[1, 3] = 0;
            elements[2, 0] = zxmc - ys;
            elements[2, 1] = zymc + xs;
            elements[2, 2] = z * z * mc + cos;
            elements[2, 3] = 0;
            // The last row and column are those of the identity, so this matrix neither translates
            // nor applies a projective divide.
            elements[3, 0] = 0;
            elements[3, 1] = 0;
            elements[3, 2] = 0;
            elements[3, 3] = 1;
        }

        /// <summary>
        /// Rotates the matrix m about vector (x,y,z) with angle from the right side 
        /// and writes the result in this matrix //(m * rotation) 
        /// </summary>
        /// <param name="m">Matrix</param>
        /// <param name="angle">Angle</param>
        /// <param name="x">dir x</param>
        /// <param name="y">dir y</param>
        /// <param name="z">dir z</param>
        public void rotateDotRight(Matrix4 m, float angle, float x, float y, float z)
        {
            // Builds the same 3×3 rotation block as SetRotate in local variables, so no temporary
            // Matrix4 is allocated. The result is m times that rotation, meaning a point is
            // rotated first and then transformed by m.
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            float mc = 1 - cos;
            float xmc = x * mc;
            float ymc = y * mc;
            float xymc = y * xmc;
            float zxmc = z * xmc;
            float zymc = z * ymc;
            float zs = z * sin;
            float xs = x * sin;
            float ys = y * sin;

            float op00, op01, op02, op10, op11, op12, op20, op21, op22;
            op00 = x * xmc + cos;
            op01 = xymc - zs;
            op02 = zxmc + ys;
            op10 = xymc + zs;
            op11 = y * ymc + cos;
            op12 = zymc - xs;
            op20 = zxmc - ys;
            op21 = zymc + xs;
            op22 = z * z * mc + cos;

            // Each row of m is multiplied by the rotation block. Since the rotation's fourth row
            // and column are (0,0,0,1), only the first three columns of m mix, and column 3 of m
            // (its translation part) is copied as is.
            elements[0, 0] = m.elements[0, 0] * op00 + m.elements[0, 1] * op10 + m.elements[0, 2] * op20;
            elements[0, 1] = m.elements[0, 0] * op01 + m.elements[0, 1] * op11 + m.elements[0, 2] * op21;
            elements[0, 2] = m.elements[0, 0] * op02 + m.elements[0, 1] * op12 + m.elements[0, 2] * op22;
            elements[0, 3] = m.elements[0, 3];
            elements[1, 0] = m.elements[1, 0] * op00 + m.elements[1, 1] * op10 + m.elements[1, 2] * op20;
            elements[1, 1] = m.elements[1, 0] * op01 + m.elements[1, 1] * op11 + m.elements[1, 2] * op21;
            elements[1, 2] = m.elements[1, 0] * op02 + m.elements[1, 1] * op12 + m.elements[1, 2] * op22;
            elements[1, 3] = m.elements[1, 3];
            elements[2, 0] = m.elements[2, 0] * op00 + m.elements[2, 1] * op10 + m.elements[2, 2] * op20;
            elements[2, 1] = m.elements[2, 0] * op01 + m.elements[2, 1] * op11 + m.elements[2, 2] * op21;
            elements[2, 2] = m.elements[2, 0] * op02 + m.elements[2, 1] * op12 + m.elements[2, 2] * op22;
            elements[2, 3] = m.elements[2, 3];
            elements[3, 0] = m.elements[3, 0] * op00 + m.elements[3, 1] * op10 + m.elements[3, 2] * op20;
            elements[3, 1] = m.elements[3, 0] * op01 + m.elements[3, 1] * op11 + m.elements[3, 2] * op21;
            elements[3, 2] = m.elements[3, 0] * op02 + m.elements[3, 1] * op12 + m.elements[3, 2] * op22;
            elements[3, 3] = m.elements[3, 3];
        }

        /// <summary>
        /// Rotates the matrix m about vector (x,y,z) with angle from the left side 
        /// and writes the result in this matrix //(rotation * m) 
        /// </summary>
        /// <param name="m"></param>
        /// <param name="angle"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void rotateDotLeft(Matrix4 m, float angle, float x, float y, float z)
        {
            // Same rotation block as in rotateDotRight, but the product is rotation times m, so a
            // point is transformed by m first and then rotated.
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            float mc = 1 - cos;
            float xmc = x * mc;
            float ymc = y * mc;
            float xymc = y * xmc;
            float zxmc = z * xmc;
            float zymc = z * ymc;
            float zs = z * sin;
            float xs = x * sin;
            float ys = y * sin;

            float op00, op01, op02, op10, op11, op12, op20, op21, op22;
            op00 = x * xmc + cos;
            op01 = xymc - zs;
            op02 = zxmc + ys;
            op10 = xymc + zs;
            op11 = y * ymc + cos;
            op12 = zymc - xs;
            op20 = zxmc - ys;
            op21 = zymc + xs;
            op22 = z * z * mc + cos;

            // The rotation block is multiplied by each column of m, mixing only the first three
            // rows. Row 3 of m is copied unchanged below because the rotation's last row is
            // (0,0,0,1).
            elements[0, 0] = op00 * m.elements[0, 0] + op01 * m.elements[1, 0] + op02 * m.elements[2, 0];
            elements[0, 1] = op00 * m.elements[0, 1] + op01 * m.elements[1, 1] + op02 * m.elements[2, 1];
            elements[0, 2] = op00 * m.elements[0, 2] + op01 * m.elements[1, 2] + op02 * m.elements[2, 2];
            elements[0, 3] = op00 * m.elements[0, 3] + op01 * m.elements[1, 3] + op02 * m.elements[2, 3];
            elements[1, 0] = op10 * m.elements[0, 0] + op11 * m.elements[1, 0] + op12 * m.elements[2, 0];
            elements[1, 1] = op10 * m.elements[0, 1] + op11 * m.elements[1, 1] + op12 * m.elements[2, 1];
            elements[1, 2] = op10 * m.elements[0, 2] + op11 * m.elements[1, 2] + op12 * m.elements[2, 2];
            elements[1, 3] = op10 * m.elements[0, 3] + op11 * m.elements[1, 3] + op12 * m.elements[2, 3];
            elements[2, 0] = op20 * m.elements[0, 0] + op21 * m.elements[1, 0] + op22 * m.elements[2, 0];
            elements[2, 1] = op20 * m.elements[0, 1] + op21 * m.elements[1, 1] + op22 * m.elements[2, 1];
            elements[2, 2] = op20 * m.elements[0, 2] + op21 * m.elements[1, 2] + op22 * m.elements[2, 2];
            elements[2, 3] = op20 * m.elements[0, 3] + op21 * m.elements[1, 3] + op22 * m.elements[2, 3];
            elements[3, 0] = m.elements[3, 0];
            elements[3, 1] = m.elements[3, 1];
            elements[3, 2] = m.elements[3, 2];
            elements[3, 3] = m.elements[3, 3];
        }

        /// <summary>
        /// Multiply two matrices together
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static Matrix4 operator *(Matrix4 first, Matrix4 second)
        {
            // A plain row-by-column product into a new matrix, leaving both operands unchanged.
            // With the column-vector point product below, (first * second) * p applies second
            // before first.
            Matrix4 ret = new Matrix4();
            ret.elements[0, 0] = first.elements[0, 0] * second.elements[0, 0] + first.elements[0, 1] * second.elements[1, 0] + first.elements[0, 2] * second.elements[2, 0] + first.elements[0, 3] * second.elements[3, 0];
            ret.elements[0, 1] = first.elements[0, 0] * second.elements[0, 1] + first.elements[0, 1] * second.elements[1, 1] + first.elements[0, 2] * second.elements[2, 1] + first.elements[0, 3] * second.elements[3, 1];
            ret.elements[0, 2] = first.elements[0, 0] * second.elements[0, 2] + first.elements[0, 1] * second.elements[1, 2] + first.elements[0, 2] * second.elements[2, 2] + first.elements[0, 3] * second.elements[3, 2];
            ret.elements[0, 3] = first.elements[0, 0] * second.elements[0, 3] + first.elements[0, 1] * second.elements[1, 3] + first.elements[0, 2] * second.elements[2, 3] + first.elements[0, 3] * second.elements[3, 3];
            ret.elements[1, 0] = first.elements[1, 0] * second.elements[0, 0] + first.elements[1, 1] * second.elements[1, 0] + first.elements[1, 2] * second.elements[2, 0] + first.elements[1, 3] * second.elements[3, 0];
            ret.elements[1, 1] = first.elements[1, 0] * second.elements[0, 1] + first.elements[1, 1] * second.elements[1, 1] + first.elements[1, 2] * second.elements[2, 1] + first.elements[1, 3] * second.elements[3, 1];
            ret.elements[1, 2] = first.elements[1, 0] * second.elements[0, 2] + first.elements[1, 1] * second.elements[1, 2] + first.elements[1, 2] * second.elements[2, 2] + first.elements[1, 3] * second.elements[3, 2];
            ret.elements[1, 3] = first.elements[1, 0] * second.elements[0, 3] + first.elements[1, 1] * second.elements[1, 3] + first.elements[1, 2] * second.elements[2, 3] + first.elements[1, 3] * second.elements[3, 3];
            ret.elements[2, 0] = first.elements[2, 0] * second.elements[0, 0] + first.elements[2, 1] * second.elements[1, 0] + first.elements[2, 2] * second.elements[2, 0] + first.elements[2, 3] * second.elements[3, 0];
            ret.elements[2, 1] = first.elements[2, 0] * second.elements[0, 1] + first.elements[2, 1] * second.elements[1, 1] + first.elements[2, 2] * second.elements[2, 1] + first.elements[2, 3] * second.elements[3, 1];
            ret.elements[2, 2] = first.elements[2, 0] * second.elements[0, 2] + first.elements[2, 1] * second.elements[1, 2] + first.elements[2, 2] * second.elements[2, 2] + first.elements[2, 3] * second.elements[3, 2];
            ret.elements[2, 3] = first.elements[2, 0] * second.elements[0, 3] + first.elements[2, 1] * second.elements[1, 3] + first.elements[2, 2] * second.elements[2, 3] + first.elements[2, 3] * second.elements[3, 3];
            ret.elements[3, 0] = first.elements[3, 0] * second.elements[0, 0] + first.elements[3, 1] * second.elements[1, 0] + first.elements[3, 2] * second.elements[2, 0] + first.elements[3, 3] * second.elements[3, 0];
            ret.elements[3, 1] = first.elements[3, 0] * second.elements[0, 1] + first.elements[3, 1] * second.elements[1, 1] + first.elements[3, 2] * second.elements[2, 1] + first.elements[3, 3] * second.elements[3, 1];
            ret.elements[3, 2] = first.elements[3, 0] * second.elements[0, 2] + first.elements[3, 1] * second.elements[1, 2] + first.elements[3, 2] * second.elements[2, 2] + first.elements[3, 3] * second.elements[3, 2];
            ret.elements[3, 3] = first.elements[3, 0] * second.elements[0, 3] + first.elements[3, 1] * second.elements[1, 3] + first.elements[3, 2] * second.elements[2, 3] + first.elements[3, 3] * second.elements[3, 3];
            return ret;
        }

        /// <summary>
        /// Returns the inverse of this matrix
        /// </summary>
        /// <returns></returns>
        public Matrix4 inverse()
        {
            // a0–a11 are products of one entry from row 0 and one from row 1, and a12–a23 are
            // products from rows 2 and 3. Differences such as a3 − a0 = e00·e11 − e01·e10 are the
            // 2×2 minors that the determinant and cofactors reuse.
            float a0 = elements[0, 1] * elements[1, 0];
            float a1 = elements[0, 2] * elements[1, 0];
            float a2 = elements[0, 3] * elements[1, 0];
            float a3 = elements[0, 0] * elements[1, 1];
            float a4 = elements[0, 2] * elements[1, 1];
            float a5 = elements[0, 3] * elements[1, 1];
            float a6 = elements[0, 0] * elements[1, 2];
            float a7 = elements[0, 1] * elements[1, 2];
            float a8 = elements[0, 3] * elements[1, 2];
            float a9 = elements[0, 0] * elements[1, 3];
            float a10 = elements[0, 1] * elements[1, 3];
            float a11 = elements[0, 2] * elements[1, 3];
            float a12 = elements[2, 1] * elements[3, 0];
            float a13 = elements[2, 2] * elements[3, 0];
            float a14 = elements[2, 3] * elements[3, 0];
            float a15 = elements[2, 0] * elements[3, 1];
            float a16 = elements[2, 2] * elements[3, 1];
            float a17 = elements[2, 3] * elements[3, 1];
            float a18 = elements[2, 0] * elements[3, 2];
            float a19 = elements[2, 1] * elements[3, 2];
            float a20 = elements[2, 3] * elements[3, 2];
            float a21 = elements[2, 0] * elements[3, 3];
            float a22 = elements[2, 1] * elements[3, 3];
            float a23 = elements[2, 2] * elements[3, 3];

            // a is the reciprocal of the determinant, expanded as sums of products of minors from
            // rows 0–1 and rows 2–3. For the identity only a3·a23 is nonzero, so a is 1. A
            // singular matrix gives a zero denominator, and float division then makes a infinite
            // and the entries infinite or NaN instead of throwing.
            float a = 1.0f / (a8 * a12 - a11 * a12 - a5 * a13 + a10 * a13 + a4 * a14 - a7 * a14 - a8 * a15 + a11 * a15 + a2 * a16 - a9 * a16 - a1 * a17 + a6 * a17 + a5 * a18 - a10 * a18 - a2 * a19 + a9 * a19 + a0 * a20 - a3 * a20 - a4 * a21 + a7 * a21 + a1 * a22 - a6 * a22 - a0 * a23 + a3 * a23);
            // The inverse goes into a new matrix, and this instance keeps its values.
            Matrix4 mat = new Matrix4();
         
            // Each entry is the cofactor of the mirrored position (the adjugate) multiplied by a.
            // For the identity, −e11·a20 + e11·a23 reduces to 1, so the diagonal stays 1.
            mat.elements[0, 0] = (-elements[1, 1] * a20 + elements[1, 1] * a23 + elements[1, 2] * a17 -
                elements[1, 3] * a16 - elements[1, 2] * a22 + elements[1, 3] * a19) * a;
            
            mat.elements[0, 1] = (elements[0, 1] * a20 - elements[0, 1] * a23 - elements[0, 2] * a17 +
                elements[0, 3] * a16 + elements[0, 2] * a22 - elements[0, 3] * a19) * a;
            
            // The third and fourth columns reuse the row-0/row-1 products a0–a11 against rows 2
            // and 3, while the first two columns reuse a12–a23 against rows 0 and 1.
            mat.elements[0, 2] = (-a4 * elements[3, 3] + a5 * elements[3, 2] + a7 * elements[3, 3] - a8 *
                elements[3, 1] - a10 * elements[3, 2] + a11 * elements[3, 1]) * a;

            mat.elements[0, 3] = (a4 * elements[2, 3] - a5 * elements[2, 2] - a7 * elements[2, 3] +
                a10 * elements[2, 2] + a8 * elements[2, 1] - a11 * elements[2, 1]) * a;
            
            mat.elements[1, 0] = (elements[1, 0] * a20 - elements[1, 0] * a23 - elements[1, 2] * a14 +
                elements[1, 3] * a13 + elements[1, 2] * a21 - elements[1, 3] * a18) * a;
            
            mat.elements[1, 1] = (-elements[0, 0] * a20 + elements[0, 0] * a23 + elements[0, 2] * a14 -
                elements[0, 3] * a13 - elements[0, 2] * a21 + elements[0, 3] * a18) * a;
            
            mat.elements[1, 2] = (a1 * elements[3, 3] - a2 * elements[3, 2] - a6 * elements[3, 3] + a8 *
                elements[3, 0] + a9 * elements[3, 2] - a11 * elements[3, 0]) * a;

            mat.elements[1, 3] = (-a1 * elements[2, 3] + a2 * elements[2, 2] + a6 * elements[2, 3] -
                a9 * elements[2, 2] - a8 * elements[2, 0] + a11 * elements[2, 0]) * a;
            
            mat.elements[2, 0] = (-elements[1, 0] * a17 + elements[1, 1] * a14 - elements[1, 1] *
                a21 + elements[1, 3] * a15 + elements[1, 0] * a22 - elements[1, 3] * a12) * a;
            
            mat.elements[2, 1] = (-elements[0, 1] * a14 + elements[0, 0] * a17 + elements[0, 1] *
                a21 - elements[0, 3] * a15 - elements[0, 0] * a22 + elements[0, 3] * a12) * a;
            
            mat.elements[2, 2] = (-a0 * elements[3, 3] + a2 * elements[3, 1] + a3 * elements[3, 3] -
                a5 * elements[3, 0] + a10 * elements[3, 0] - a9 * elements[3, 1]) * a;

            mat.elements[2, 3] = (a0 * elements[2, 3] - a3 * elements[2, 3] + a5 * elements[2, 0] -
                a10 * elements[2, 0] - a2 * elements[2, 1] + a9 * elements[2, 1]) * a;
            
            mat.elements[3, 0] = (elements[1, 0] * a16 - elements[1, 1] * a13 + elements[1, 1] *
                a18 - elements[1, 2] * a15 - elements[1, 0] * a19 + elements[1, 2] * a12) * a;
            
            mat.elements[3, 1] = (elements[0, 1] * a13 - elements[0, 0] * a16 - elements[0, 1] *
                a18 + elements[0, 2] * a15 + elements[0, 0] * a19 - elements[0, 2] * a12) * a;
            
            mat.elements[3, 2] = (a0 * elements[3, 2] - a1 * elements[3, 1] - a3 * elements[3, 2] +
                a4 * elements[3, 0] - a7 * elements[3, 0] + a6 * elements[3, 1]) * a;

            mat.elements[3, 3] = (-a0 * elements[2, 2] + a3 * elements[2, 2] - a4 * elements[2, 0] +
                a7 * elements[2, 0] + a1 * elements[2, 1] - a6 * elements[2, 1]) * a;
            return mat;
        }

        /// <summary>
        /// Multiplies a Vector3 with a matrix
        /// </summary>
        /// <param name="m">Matrix</param>
        /// <param name="vect">Vector</param>
        /// <returns></returns>
        public static Vector3 operator *(Matrix4 m, Vector3 vect)
        {
            // div is the fourth coordinate of the product with (x, y, z, 1), the dot of row 3 with
            // that point.
            float div = vect.x * m.elements[3, 0] + vect.y * m.elements[3, 1] + vect.z* m.elements[3, 2] + m.elements[3, 3];
            // With a last row of (0,0,0,1), div comes out as exactly 1 and the division is
            // skipped. The exact float comparison only chooses the cheaper path, because dividing
            // by 1 would give the same values.
            if (div == 1)
            {
                return new Vector3(vect.x * m.elements[0, 0] + vect.y * m.elements[0, 1] + vect.z * m.elements[0, 2] + m.elements[0, 3],
                    vect.x * m.elements[1, 0] + vect.y * m.elements[1, 1] + vect.z * m.elements[1, 2] + m.elements[1, 3],
                    vect.x * m.elements[2, 0] + vect.y * m.elements[2, 1] + vect.z * m.elements[2, 2] + m.elements[2, 3]);
            }
            else
            {
                // Otherwise every coordinate is divided by div, so a last row of (0,0,0,2) halves
                // the point. A div of 0 makes the factor infinite and the coordinates infinite or
                // NaN.
                float factor = 1 / div;
                return new Vector3(factor*(vect.x * m.elements[0, 0] + vect.y * m.elements[0, 1] + vect.z * m.elements[0, 2] + m.elements[0, 3]),
                    factor*(vect.x * m.elements[1, 0] + vect.y * m.elements[1, 1] + vect.z * m.elements[1, 2] + m.elements[1, 3]),
                    factor* (vect.x * m.elements[2, 0] + vect.y * m.elements[2, 1] + vect.z * m.elements[2, 2] + m.elements[2, 3]));
            }
        }
    }
}
