/*
 * Declares a fixed set of named constants, each a TempConstant built once when the class is first
 * used and holding the text of its own field name. Resolve hands that text back unchanged. Callers
 * such as the grammar tests build their expected strings from Resolve() results rather than from
 * literal text, so those expectations follow whatever Resolve returns. There are thirty constants,
 * and no two share a token because field identifiers are unique.
 */
namespace QrDisplayFree
{
    /// <summary>
    /// Holder of hidden strings. Each constant resolves to a stable token made from its own name;
    /// the strings themselves are not held here.
    /// </summary>
    public static class ConstantsVB
    {
        /// <summary>
        /// Sealed wrapper around one string. It has no setter, so a constant's value is fixed once
        /// it is constructed.
        /// </summary>
        public sealed class TempConstant
        {
            /// <summary>
            /// Readonly, so every call to Resolve returns the same text for a given instance.
            /// </summary>
            private readonly string name;

            /// <summary>
            /// Stores the text exactly as given. A null name would be kept and later returned as
            /// null, but every field below passes a nameof value.
            /// </summary>
            public TempConstant(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Returns the stored text with no lookup or change. For example,
            /// TempConstant_19546.Resolve() gives "TempConstant_19546".
            /// </summary>
            public string Resolve()
            {
                return name;
            }
        }

        /// <summary>
        /// Each field passes nameof of its own identifier, so its token always matches the field
        /// name, and a refactoring rename updates both together.
        /// </summary>
        public static readonly TempConstant TempConstant_19540 = new TempConstant(nameof(TempConstant_19540));
        public static readonly TempConstant TempConstant_19546 = new TempConstant(nameof(TempConstant_19546));
        public static readonly TempConstant TempConstant_19552 = new TempConstant(nameof(TempConstant_19552));
        public static readonly TempConstant TempConstant_19558 = new TempConstant(nameof(TempConstant_19558));
        public static readonly TempConstant TempConstant_19564 = new TempConstant(nameof(TempConstant_19564));
        public static readonly TempConstant TempConstant_19570 = new TempConstant(nameof(TempConstant_19570));
        public static readonly TempConstant TempConstant_19594 = new TempConstant(nameof(TempConstant_19594));
        public static readonly TempConstant TempConstant_19630 = new TempConstant(nameof(TempConstant_19630));
        public static readonly TempConstant TempConstant_19644 = new TempConstant(nameof(TempConstant_19644));
        public static readonly TempConstant TempConstant_19670 = new TempConstant(nameof(TempConstant_19670));
        public static readonly TempConstant TempConstant_19684 = new TempConstant(nameof(TempConstant_19684));
        public static readonly TempConstant TempConstant_19710 = new TempConstant(nameof(TempConstant_19710));
        public static readonly TempConstant TempConstant_19726 = new TempConstant(nameof(TempConstant_19726));
        public static readonly TempConstant TempConstant_19780 = new TempConstant(nameof(TempConstant_19780));
        public static readonly TempConstant TempConstant_19802 = new TempConstant(nameof(TempConstant_19802));
        public static readonly TempConstant TempConstant_19814 = new TempConstant(nameof(TempConstant_19814));
        public static readonly TempConstant TempConstant_19838 = new TempConstant(nameof(TempConstant_19838));
        public static readonly TempConstant TempConstant_19898 = new TempConstant(nameof(TempConstant_19898));
        public static readonly TempConstant TempConstant_19924 = new TempConstant(nameof(TempConstant_19924));
        public static readonly TempConstant TempConstant_19984 = new TempConstant(nameof(TempConstant_19984));
        public static readonly TempConstant TempConstant_20016 = new TempConstant(nameof(TempConstant_20016));
        public static readonly TempConstant TempConstant_20090 = new TempConstant(nameof(TempConstant_20090));
        public static readonly TempConstant TempConstant_20110 = new TempConstant(nameof(TempConstant_20110));
        public static readonly TempConstant TempConstant_20164 = new TempConstant(nameof(TempConstant_20164));
        /// <summary>
        /// TempConstant_20182 and TempConstant_20194 also appear literally as regex group names in
        /// the grammar tests, so those matches depend on the identifier text itself.
        /// </summary>
        public static readonly TempConstant TempConstant_20182 = new TempConstant(nameof(TempConstant_20182));
        public static readonly TempConstant TempConstant_20194 = new TempConstant(nameof(TempConstant_20194));
        public static readonly TempConstant TempConstant_20214 = new TempConstant(nameof(TempConstant_20214));
        public static readonly TempConstant TempConstant_20224 = new TempConstant(nameof(TempConstant_20224));
        public static readonly TempConstant TempConstant_20234 = new TempConstant(nameof(TempConstant_20234));
        public static readonly TempConstant TempConstant_20254 = new TempConstant(nameof(TempConstant_20254));
    }
}
