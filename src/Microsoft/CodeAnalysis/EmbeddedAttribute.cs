/*
 * Declares a sealed, internal marker attribute with no members.
 */
#pragma warning disable

using System;

namespace Microsoft.CodeAnalysis {
    internal sealed class EmbeddedAttribute : Attribute {
        public EmbeddedAttribute() { }
    }
}
