/*
 * Pairs one static data record of the XML model with one record of the code model and sorts their
 * fields into four lists: added (XML only), removed (code only), and changed or unchanged (on both
 * sides, split by HasChanges). Three constructors cover an XML-only record, a code-only record and
 * a matched pair. In a matched pair, fields are matched by name through RecordPropertyComparer.
 * MapRecordProperty and UnmapRecordProperty later move fields between the lists by hand. Status,
 * HasChanges and the other flags are read from these lists and from which side is null.
 */
using Blueprint41.Dynamic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// One static data record, compared field by field: the XML record's fields against the dynamic
    /// entity's values, matched by field name.
    /// </summary>
    public class StaticDataComparison
    {
        /// <summary>
        /// XML-only record: every XML field goes to the added list and Previous stays null, so
        /// IsAdded is true.
        /// </summary>
        internal StaticDataComparison(StaticDataEntityComparison parent, Schemas.record left)
        {
            Parent = parent;
            ChangedTo = left;
            AddedRecordProperty = left.property.Select(item => new RecordPropertyComparison(this, item)).ToList();
            ChangedRecordProperty = new List<RecordPropertyComparison>();
            UnchangedRecordProperty = new List<RecordPropertyComparison>();
            RemovedRecordProperty = new List<RecordPropertyComparison>();
        }

        /// <summary>
        /// Code-only record: every code value that is not null goes to the removed list and
        /// ChangedTo stays null, so IsRemoved is true.
        /// </summary>
        internal StaticDataComparison(StaticDataEntityComparison parent, DynamicEntity right)
        {
            Parent = parent;
            Previous = right;
            AddedRecordProperty = new List<RecordPropertyComparison>();
            ChangedRecordProperty = new List<RecordPropertyComparison>();
            UnchangedRecordProperty = new List<RecordPropertyComparison>();
            RemovedRecordProperty = GetValues(right).Select(item => new RecordPropertyComparison(this, item)).ToList();
        }

        internal StaticDataComparison(StaticDataEntityComparison parent, Schemas.record left, DynamicEntity right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;

            // Both gives the pairs that become two-sided comparisons. LeftOnly XML fields become
            // added and RightOnly code values become removed.
            RecordPropertyComparer comparer = RecordPropertyComparer.Compare(left.property, GetValues(right));
            List<RecordPropertyComparison> comparisons = comparer.Both.Select(item => new RecordPropertyComparison(this, item.Left, item.Right)).ToList();

            AddedRecordProperty = comparer.LeftOnly.Select(item => new RecordPropertyComparison(this, item)).ToList();
            // Both lists filter the same comparisons with opposite tests, so each paired field
            // lands in one of the two.
            ChangedRecordProperty = comparisons.Where(item => item.HasChanges).ToList();
            UnchangedRecordProperty = comparisons.Where(item => !item.HasChanges).ToList();
            RemovedRecordProperty = comparer.RightOnly.Select(item => new RecordPropertyComparison(this, item)).ToList();
        }

        /// <summary>
        /// The record's values as field name and value text; fields without a value are left out.
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> GetValues(DynamicEntity record)
        {
            // Null values are dropped here, so an empty code field counts as missing rather than
            // as an empty value. The rest are formatted with the invariant culture, so a value of
            // 1.5 gives "1.5" on any machine.
            return record.GetDynamicEntityValues().Where(item => item.Value != null).Select(item => new KeyValuePair<string, string>(item.Key, Convert.ToString(item.Value, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Pairs by hand an XML field and a code value that the name match left apart. Nothing
        /// changes unless `to` is still in the added list (matched by reference) and `from` is
        /// still in the removed list.
        /// </summary>
        public void MapRecordProperty(KeyValuePair<string, string> from, Schemas.property to)
        {
            RecordPropertyComparison add = AddedRecordProperty.FirstOrDefault(item => item.ChangedTo == to);
            // KeyValuePair equality compares both key and value, so `from` must carry the exact
            // text held in the removed list.
            RecordPropertyComparison remove = RemovedRecordProperty.FirstOrDefault(item => item.Previous.Equals(from));
            // The casts hold because the constructors always assign List instances; if an internal
            // setter assigns another IReadOnlyList type, the cast throws InvalidCastException.
            if (add != null && remove != null)
            {
                ((List<RecordPropertyComparison>)AddedRecordProperty).Remove(add);
                ((List<RecordPropertyComparison>)RemovedRecordProperty).Remove(remove);

                // The XML property comes first and the code value second, the same order the
                // paired constructor uses.
                RecordPropertyComparison merged = new RecordPropertyComparison(this, to, from);
                if (merged.HasChanges)
                    ((List<RecordPropertyComparison>)ChangedRecordProperty).Add(merged);
                else
                    ((List<RecordPropertyComparison>)UnchangedRecordProperty).Add(merged);
            }
        }

        /// <summary>
        /// Undoes a pairing: the pair is split back into a removed code value and an added XML
        /// field. A pair that is in neither the changed nor the unchanged list is ignored.
        /// </summary>
        public void UnmapRecordProperty(RecordPropertyComparison pair)
        {
            if (ChangedRecordProperty.Contains(pair) || UnchangedRecordProperty.Contains(pair))
            {
                ((List<RecordPropertyComparison>)ChangedRecordProperty).Remove(pair);
                ((List<RecordPropertyComparison>)UnchangedRecordProperty).Remove(pair);

                ((List<RecordPropertyComparison>)RemovedRecordProperty).Add(new RecordPropertyComparison(this, pair.Previous));
                ((List<RecordPropertyComparison>)AddedRecordProperty).Add(new RecordPropertyComparison(this, pair.ChangedTo));
            }
        }

        internal StaticDataEntityComparison Parent { get; private set; }

        public DynamicEntity Previous { get; private set; }
        public Schemas.record ChangedTo { get; private set; }

        public IReadOnlyList<RecordPropertyComparison> AddedRecordProperty { get; internal set; }
        public IReadOnlyList<RecordPropertyComparison> ChangedRecordProperty { get; internal set; }
        public IReadOnlyList<RecordPropertyComparison> UnchangedRecordProperty { get; internal set; }
        public IReadOnlyList<RecordPropertyComparison> RemovedRecordProperty { get; internal set; }

        public bool IsAdded => Previous == null && ChangedTo != null;
        public bool IsRemoved => Previous != null && ChangedTo == null;
        /// <summary>
        /// The unchanged list plays no part, so a pair whose fields all match gives false.
        /// </summary>
        public bool FieldsChanged => AddedRecordProperty.Count > 0 || ChangedRecordProperty.Count > 0 || RemovedRecordProperty.Count > 0;

        public bool HasChanges => IsAdded || IsRemoved || FieldsChanged;

        /// <summary>
        /// The checks run in order. For example, a paired record with one removed field is neither
        /// added nor removed, so it gives "Changed (fields)".
        /// </summary>
        public string Status
        {
            get
            {
                if (Previous == null && ChangedTo == null)
                    throw new InvalidOperationException("Invalid object state.");
                else if (IsAdded)
                    return "Newly Added";
                else if (IsRemoved)
                    return "Removed";
                if (!HasChanges)
                    return "Unchanged";
                return "Changed (fields)";
            }
        }

        /// <summary>
        /// Starts true, so every record is synchronized unless a caller clears it.
        /// </summary>
        public bool ShouldSynchronize { get; internal set; } = true;

        internal class RecordPropertyComparer : Comparer<RecordPropertyComparer, Schemas.property, KeyValuePair<string, string>>
        {
            protected override IComparable GetLeftKey(Schemas.property item)
            {
                // A property with no Primitive gives a null key.
                return item.Primitive?.name;
            }

            protected override IComparable GetRightKey(KeyValuePair<string, string> item)
            {
                return item.Key;
            }

            // Fields carry no GUID of their own, so they pair by name alone.
            protected override IComparable GetLeftGuid(Schemas.property item)
            {
                return null;
            }

            protected override IComparable GetRightGuid(KeyValuePair<string, string> item)
            {
                return null;
            }
        }
    }
}
