/*
 * Checks dictionary keys and values against length and type rules before ValidatingHashtable
 * stores them; Native relies on these rules when it casts and copies entries into unmanaged
 * memory.
 */
namespace IBM.Taltavel.TTAPI.Impl
{
	using System;

	/// <summary>
	/// Validates privately constructed data types according to IGC spec.
	/// </summary>
	internal class Validator
	{
		/// <summary>
		/// Upper bound on a value's length, the largest ushort.
		/// </summary>
		static private int USHORT_MAX = 65535;

        /// <summary>
        /// A key must be a non-null String or byte array of length 1 to 255; a String is measured
        /// in characters, a byte array in bytes.
        /// </summary>
        internal static void ValidateKey(object key_)
        { 
            if (key_ == null)
                throw new ArgumentException("key == null");

            if (key_ is String)
            {
                String key = (String)key_;
                if (key.Length == 0)
                    throw new ArgumentOutOfRangeException("key.Length == 0");
                if (key.Length > Byte.MaxValue)
                    throw new ArgumentOutOfRangeException("key.Length > 255");
            }
            else if (key_ is Byte[])
            {
                Byte[] key = (Byte[])key_;
                if (key.Length == 0)
                    throw new ArgumentOutOfRangeException("key.length == 0");
                if (key.Length > Byte.MaxValue)
                    throw new ArgumentOutOfRangeException("key.length > 255");
            }
            else
            {
                throw new ArgumentException("key is neither a String nor a byte array");
            }
        }

        /// <summary>
        /// A null value passes; a String or byte array passes up to 65535 in length, empty
        /// included; any other type throws.
        /// </summary>
        internal static void ValidateValue(object value_)
        {
            if (value_ == null)
                // Values of null (treated as empty constants) are valid
                //
                return;

            if (value_ is String)
            {
                String value = (String)value_;
                if (value.Length > USHORT_MAX)
                    throw new ArgumentOutOfRangeException("value.Length > " + USHORT_MAX);
            }
            else if (value_ is Byte[])
            {
                Byte[] value = (Byte[])value_;
                if (value.Length > USHORT_MAX)
                {
                    throw new ArgumentOutOfRangeException("value.Length > " + USHORT_MAX);
                }
            }
            else
            {
                throw new ArgumentException("value is neither a String nor a byte array");
            }
        }
    }
}
