/*
 * Compares one field of a static data record. The code side is a pair of name and value text, and
 * the XML side is a property element that gets its name from the primitive its propertyGuid points
 * at.
 */
using System;
using System.Collections.Generic;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// One field of a static data record: the XML record's field against the code record's field
    /// name and value text.
    /// </summary>
    public class RecordPropertyComparison
    {
        internal RecordPropertyComparison(StaticDataComparison parent, Schemas.property left)
        {
            Parent = parent;
            ChangedTo = left;
        }

        internal RecordPropertyComparison(StaticDataComparison parent, KeyValuePair<string, string> right)
        {
            Parent = parent;
            Previous = right;
        }

        internal RecordPropertyComparison(StaticDataComparison parent, Schemas.property left, KeyValuePair<string, string> right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;
        }

        internal StaticDataComparison Parent { get; private set; }

        public KeyValuePair<string, string> Previous { get; private set; }
        public Schemas.property ChangedTo { get; private set; }

        /// <summary>
        /// A default pair, whose Key is null, stands for a missing code field.
        /// </summary>
        public bool IsAdded => Previous.Key == null && ChangedTo != null;
        public bool IsRemoved => Previous.Key != null && ChangedTo == null;
        /// <summary>
        /// When no primitive matches the field's propertyGuid, its name is null and the field
        /// counts as changed. E.g. code ("Color", "Red") against an XML Color field with value
        /// "Blue" has changes.
        /// </summary>
        public bool HasChanges => IsAdded || IsRemoved || Previous.Key != ChangedTo.Primitive?.name || Previous.Value != ChangedTo.value;

        public string Status
        {
            get
            {
                if (Previous.Key == null && ChangedTo == null)
                    throw new InvalidOperationException("Invalid object state.");
                else if (IsAdded)
                    return "Newly Added";
                else if (IsRemoved)
                    return "Removed";
                if (!HasChanges)
                    return "Unchanged";
                // Any difference, whether in name or in value, reads "Changed (value)".
                return "Changed (value)";
            }
        }

        /// <summary>
        /// Unlike the other comparisons, this setter is public, so a single field can be toggled
        /// from outside the assembly.
        /// </summary>
        public bool ShouldSynchronize { get; set; } = true;
    }
}
