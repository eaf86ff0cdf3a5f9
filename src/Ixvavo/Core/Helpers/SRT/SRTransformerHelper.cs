/*
 * Converts between Euler angles in degrees and 3x3 rotation matrices held as float[,] arrays, and
 * applies those matrices to Unity objects and points. composeMatrix builds per-axis matrices and
 * chains them through multiplyMatrix, then optionally rounds entries via roundMatrixFloat and
 * roundFloat. decomposeMatrix and inverseMatrix3x3 both copy the 3x3 array into a Unity Matrix4x4
 * so that Unity's quaternion and inverse routines can do the work. All members are static, and the
 * public precision field is the only shared state, read by rotate3DObjectUsingRotationMatrix.
 */
using System;

using UnityEngine;

namespace Ixvavo.Core.Helpers.SRT
{
    public class SRTransformerHelper
    {
        /// <summary>
        /// Decimal places used when rotating objects; being public and static, a change here
        /// affects every caller.
        /// </summary>
        public static int precision = 4;

        public static void rotate3DObjectUsingRotationMatrix(GameObject _3DObject, float[,] _rotationMatrix)
        {
            // Transform.Rotate is relative to the current orientation, so the rotation is cleared
            // first to make the result depend only on the matrix.
            _3DObject.transform.eulerAngles = Vector3.zero;
            Vector3 angles = decomposeMatrix(_rotationMatrix, precision);
            _3DObject.transform.Rotate(angles);
        }

        public static Vector3 rotate3DPointUsingRorationMatrix(Vector3 point, float[,] _rotationMatrix)
        {
            // Treats point as a column vector (matrix times point); a matrix that is not 3x3
            // yields Vector3.zero.
            return multiplyMatrix_3x3_byVector(_rotationMatrix, point);
        }

        /// <summary>
        /// Builds the product Z*Y*X, so for a column vector the X rotation applies first, then Y,
        /// then Z. For example, (0,0,90) gives cos about -4.4e-8 and sin 1, and rounding to 4
        /// places turns this into [[0,-1,0],[1,0,0],[0,0,1]].
        /// </summary>
        public static float[,] composeMatrix(Vector3 degreeAngles, int precisionApproximation)
        {
            Vector3 angles = new Vector3(toRadians(degreeAngles[0]), toRadians(degreeAngles[1]), toRadians(degreeAngles[2]));
            
            float[,] xMatrix = new float[3, 3];
            xMatrix[0, 0] = 1;      xMatrix[0, 1] = 0;                      xMatrix[0, 2] = 0;
            xMatrix[1, 0] = 0;      xMatrix[1, 1] = Mathf.Cos(angles[0]);   xMatrix[1, 2] = -Mathf.Sin(angles[0]);
            xMatrix[2, 0] = 0;      xMatrix[2, 1] = Mathf.Sin(angles[0]);   xMatrix[2, 2] = Mathf.Cos(angles[0]);
            
            float[,] yMatrix = new float[3, 3];
            yMatrix[0, 0] = Mathf.Cos(angles[1]);   yMatrix[0, 1] = 0;      yMatrix[0, 2] = Mathf.Sin(angles[1]);
            yMatrix[1, 0] = 0;                      yMatrix[1, 1] = 1;      yMatrix[1, 2] = 0;
            yMatrix[2, 0] = -Mathf.Sin(angles[1]);   yMatrix[2, 1] = 0;      yMatrix[2, 2] = Mathf.Cos(angles[1]);
           
            float[,] zMatrix = new float[3, 3];
            zMatrix[0, 0] = Mathf.Cos(angles[2]);   zMatrix[0, 1] = -Mathf.Sin(angles[2]);   zMatrix[0, 2] = 0;
            zMatrix[1, 0] = Mathf.Sin(angles[2]);   zMatrix[1, 1] = Mathf.Cos(angles[2]);    zMatrix[1, 2] = 0;
            zMatrix[2, 0] = 0;                      zMatrix[2, 1] = 0;                       zMatrix[2, 2] = 1;
            
            
            float[,] rotationMatrix = multiplyMatrix(zMatrix, yMatrix);
            rotationMatrix = multiplyMatrix(rotationMatrix, xMatrix);
           
            // A value of zero or less skips rounding and keeps full float results;
            // roundMatrixFloat works in place, so its return value is not needed.
            if (precisionApproximation > 0)
            {
                roundMatrixFloat(rotationMatrix, precisionApproximation);
            }
            
            return rotationMatrix;
            
        }

        /// <summary>
        /// Embeds the 3x3 block in a 4x4 with no translation, then rebuilds the rotation from
        /// column 2 as forward and column 1 as up; column 0 is never read. The returned Unity Euler
        /// angles are in degrees, each in the range 0 to 360.
        /// </summary>
        public static Vector3 decomposeMatrix(float[,] _matrix, int precisionApproximation)
        {
            Matrix4x4 tempMat = new Matrix4x4();
            tempMat[0, 0] = _matrix[0, 0]; tempMat[0, 1] = _matrix[0, 1]; tempMat[0, 2] = _matrix[0, 2]; tempMat[0, 3] = 0;
            tempMat[1, 0] = _matrix[1, 0]; tempMat[1, 1] = _matrix[1, 1]; tempMat[1, 2] = _matrix[1, 2]; tempMat[1, 3] = 0;
            tempMat[2, 0] = _matrix[2, 0]; tempMat[2, 1] = _matrix[2, 1]; tempMat[2, 2] = _matrix[2, 2]; tempMat[2, 3] = 0;
                                                                                  tempMat[3, 0] = 0; tempMat[3, 1] = 0; tempMat[3, 2] = 0; tempMat[3, 3] = 1;  
                                                                                  

            // GetColumn returns a Vector4 whose w is 0, and it converts implicitly to the Vector3
            // that LookRotation takes.
            return Quaternion.LookRotation(tempMat.GetColumn(2), tempMat.GetColumn(1)).eulerAngles;

        }

        /// <summary>
        /// Converts and then rounds, so for example PI/2 with 4 places gives 90.
        /// </summary>
        public static float toDegrees(float _radians, int precisionApproximation)
        {
            return roundFloat(_radians * Mathf.Rad2Deg, precisionApproximation);
        }

        public static Vector3 toDegrees(Vector3 _radians, int precisionApproximation)
        {
            return new Vector3(toDegrees(_radians[0], precisionApproximation),
                toDegrees(_radians[1], precisionApproximation), toDegrees(_radians[2], precisionApproximation));
        }

        /// <summary>
        /// Unlike toDegrees, this applies no rounding.
        /// </summary>
        public static float toRadians(float _degrees)
        {
            return _degrees * Mathf.PI / (180f);
        }

        public static Vector3 toRadians(Vector3 _degrees)
        {
            return new Vector3(toRadians(_degrees[0]), toRadians(_degrees[1]), toRadians(_degrees[2]));
        }

        /// <summary>
        /// Multiplies an m x n matrix by an n x p matrix into a new m x p array; if the inner sizes
        /// differ, it returns null instead of throwing.
        /// </summary>
        public static float[,] multiplyMatrix(float[,] A, float[,] B)
        {
            if (A.GetLength(1) != B.GetLength(0))
            {
                return null;
            }

            int rowsA = A.GetLength(0);
            int colsA = A.GetLength(1);
            int rowsB = B.GetLength(0);
            int colsB = B.GetLength(1);

            float[,] C = new float[rowsA, colsB];

            // Accumulates one row-by-column dot product and is reset after each element is stored,
            // so sums do not carry over between cells.
            float temp = 0;

            for (int k_1 = 0; k_1 < rowsA; k_1++)
            {
                for (int k_2 = 0; k_2 < colsB; k_2++)
                {
                    for (int k_3 = 0; k_3 < colsA; k_3++)
                    {
                        temp += A[k_1, k_3] * B[k_3, k_2];
                    }

                    C[k_1, k_2] = temp;

                    temp = 0;
                }
            }

            return C;
        }
        
        public static Vector3 multiplyMatrix_3x3_byVector(float[,] matrix, Vector3 vec)
        {
            if(matrix.GetLength(0) != 3 || matrix.GetLength(1)!= 3)
                return Vector3.zero;
            
            Vector3 temp = new Vector3();
            temp[0] = matrix[0,0]*vec[0] + matrix[0,1]*vec[1] + matrix[0,2]*vec[2];
            temp[1] = matrix[1,0]*vec[0] + matrix[1,1]*vec[1] + matrix[1,2]*vec[2];
            temp[2] = matrix[2,0]*vec[0] + matrix[2,1]*vec[1] + matrix[2,2]*vec[2];
            
            return temp;
        }
        
        public static void printMatrix(float[,] matrix)
        {
            int rows = matrix.GetLength(0);
            int columns = matrix.GetLength(1);
            
            String output = "";
            
            for (int k_1 = 0 ; k_1 < rows ; k_1++)
            {
                for (int k_2 = 0 ; k_2 < columns ; k_2++)
                {
                    output += matrix[k_1, k_2] + "\t";
                }

                output += "\n";
            }
        }
        
        public static void printVector(Vector3 vect)
        {
        }
        
        /// <summary>
        /// Scales by 10^places, rounds to an integer and scales back: 1.23456 with 4 places becomes
        /// 12345.6, which rounds to 12346 and then gives 1.2346. Mathf.Round sends exact halves to
        /// the even integer.
        /// </summary>
        public static float roundFloat(float num, int places)
        {
            int mult = (int)Mathf.Pow(10, places);
            float intNum = Mathf.Round(num * mult);
            return intNum / mult;
            
        }
        
        /// <summary>
        /// Double version of roundFloat; Math.Round also rounds exact halves to even.
        /// </summary>
        public static double roundDouble(double num, int places)
        {
            int mult = (int)Mathf.Pow(10, places);
            double intNum = Math.Round(num * mult);
            return intNum / mult;
        }

        /// <summary>
        /// Rounds every entry in place and returns the same array, not a copy.
        /// </summary>
        public static float[,] roundMatrixFloat(float[,] matrix, int places)
        {
            int rows = matrix.GetLength(0);
            int columns = matrix.GetLength(1);

            for (int k_1 = 0 ; k_1 < rows ; k_1++)
            {
                for (int k_2 = 0; k_2 < columns; k_2++)
                    matrix[k_1, k_2] = roundFloat(matrix[k_1, k_2], places);
            }
            return matrix;
        }

        /// <summary>
        /// Inverts through Matrix4x4; with the fourth row and column set to identity, the
        /// upper-left 3x3 of the inverse is the inverse of the input.
        /// </summary>
        public static float[,] inverseMatrix3x3(float[,] matrix3x3, int precisionApproximation)
        {
            try
            {
                Matrix4x4 matrix = new Matrix4x4();
                matrix[0, 0] = matrix3x3[0, 0]; matrix[0, 1] = matrix3x3[0, 1]; matrix[0, 2] = matrix3x3[0, 2]; matrix[0, 3] = 0;
                matrix[1, 0] = matrix3x3[1, 0]; matrix[1, 1] = matrix3x3[1, 1]; matrix[1, 2] = matrix3x3[1, 2]; matrix[1, 3] = 0;
                matrix[2, 0] = matrix3x3[2, 0]; matrix[2, 1] = matrix3x3[2, 1]; matrix[2, 2] = matrix3x3[2, 2]; matrix[2, 3] = 0;
                matrix[3, 0] = 0; matrix[3, 1] = 0; matrix[3, 2] = 0; matrix[3, 3] = 1;

                Matrix4x4 resultMatrix = matrix.inverse;
                float[,] result = new float[3, 3];

                for (int k_1 = 0; k_1 < 3; k_1++)
                {
                    for (int k_2 = 0; k_2 < 3; k_2++)
                        result[k_1, k_2] = resultMatrix[k_1, k_2];
                }

                if (precisionApproximation > 0) roundMatrixFloat(result, precisionApproximation);

                return result;
            } catch (Exception)
            {
                // Any exception, such as an input array smaller than 3x3, yields the identity
                // matrix rather than propagating.
                return new float[,] {{1,0,0},{0,1,0},{0,0,1}};
            }
        }
    }
}
