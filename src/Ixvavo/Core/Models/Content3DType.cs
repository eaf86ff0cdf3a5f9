/*
 * Classifies 3D content by its type string. Two named type strings are exposed as static values,
 * and helpers test a type against them.
 */
namespace Ixvavo.Core.Models
{
    public class Content3DType
    {
        public static string BATHYMETRY = "bathymetry";
        public static string HYPOTHESIS = "hypothesis";
        public int id;
        public string type;

        public Content3DType()
        {
            id = -1;
            type = "";
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive compare, so "Bathymetry" with a capital letter does not
        /// match.
        /// </summary>
        public bool isBathymetry()
        {
            return this.type.Equals(BATHYMETRY);
        }

        public bool isHypothesis()
        {
            return this.type.Equals(HYPOTHESIS);
        }

        /// <summary>
        /// Equality and the hash code look only at type.
        /// </summary>
        public override bool Equals(object obj)
        {
            Content3DType c3D = obj as Content3DType;
            if (c3D == null)
            {
                return false;
            }

            return this.type == c3D.type;
        }

        /// <summary>
        /// A null type hashes to the constant alone. This stays consistent with Equals, which
        /// treats two null types as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return 1877310944 + (this.type == null ? 0 : this.type.GetHashCode());
        }
    }
}
