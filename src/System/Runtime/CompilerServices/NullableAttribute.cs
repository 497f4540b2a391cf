/*
 * Declares the attribute that records nullability annotations, as one flag byte or an array of
 * them.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices {
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single flag in a one-element array.
        /// </summary>
        public NullableAttribute(byte c)
            => this.NullableFlags = new byte[1] { c };

        /// <summary>
        /// Stores the given array as is.
        /// </summary>
        public NullableAttribute(byte[] c)
            => this.NullableFlags = c;
    }
}
