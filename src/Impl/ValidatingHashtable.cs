/*
 * A Hashtable whose Add and indexer setter run the Validator checks before storing, so every entry
 * added through them meets its key and value rules.
 */
namespace IBM.Taltavel.TTAPI.Impl
{
	using System;
    using System.Collections;

	/// <summary>
	/// Hashtable that validates its keys and values before storing them.
	/// </summary>
	[Serializable]
	public class ValidatingHashtable : Hashtable
	{
        public ValidatingHashtable()
        {
        }

        public override void Add(object key, object value)
        {
            Validator.ValidateKey(key);
            Validator.ValidateValue(value);
            // Stored through the indexer, so Add on an existing key replaces its value instead of
            // throwing.
            base[key] = value;
        }

        public override object this[object key]
        {
            get { return base[key]; }
            set
            {
                Validator.ValidateKey(key);
                Validator.ValidateValue(value);
                base[key] = value;
            }
        }
    }
}
