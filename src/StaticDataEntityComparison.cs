/*
 * Compares one entity's static data records between a schema entity (left, the target) and an
 * existing model entity (right, the current state), sorting per-record comparisons into added,
 * changed, unchanged and removed lists. Each constructor covers one case: the entity exists only
 * in the schema, only in the model, or in both. In the last case, StaticDataComparer pairs the
 * records. MapStaticData and UnmapStaticData let a caller pair or split records by hand, moving
 * items between the lists. Status, HasChanges and ShouldSynchronize are derived from which side is
 * null and from those lists.
 */
using Blueprint41.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blueprint41.Modeller.Compare
{
    public class StaticDataEntityComparison
    {
        /// <summary>
        /// Starts true. The setter below pushes a new value to the child comparisons only when the
        /// value actually changes.
        /// </summary>
        bool shouldSynchronize = true;
        /// <summary>
        /// The entity exists only in the schema, so every record becomes an added comparison. A
        /// missing staticData or records element gives an empty list.
        /// </summary>
        internal StaticDataEntityComparison(ModelComparison parent, Schemas.entity left)
        {
            Parent = parent;
            Previous = null;
            ChangedTo = left;
            AddedStaticData = left.staticData?.records?.@record.Select(item => new StaticDataComparison(this, item)).ToList() ?? new List<StaticDataComparison>();
            ChangedStaticData = new List<StaticDataComparison>();
            UnchangedStaticData = new List<StaticDataComparison>();
            RemovedStaticData = new List<StaticDataComparison>();
        }
        /// <summary>
        /// The entity exists only in the model, so every one of its records becomes a removed
        /// comparison.
        /// </summary>
        internal StaticDataEntityComparison(ModelComparison parent, Entity right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = null;
            AddedStaticData = new List<StaticDataComparison>();
            ChangedStaticData = new List<StaticDataComparison>();
            UnchangedStaticData = new List<StaticDataComparison>();
            RemovedStaticData = right.StaticData?.Select(item => new StaticDataComparison(this, item)).ToList() ?? new List<StaticDataComparison>();
        }
        internal StaticDataEntityComparison(ModelComparison parent, Schemas.entity left, Entity right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;

            // Pairs schema records with model entities through the key and guid selectors defined
            // in StaticDataComparer below.
            StaticDataComparer comparer = StaticDataComparer.Compare(left.staticData?.records?.@record, right.StaticData);

            // This is a lazy query. Each Where call below enumerates it again and builds new
            // StaticDataComparison objects, so the changed and unchanged lists come from separate
            // enumerations.
            IEnumerable<StaticDataComparison> comparisons =  comparer.Both.Select(item => new StaticDataComparison(this, item.Left, item.Right));

            AddedStaticData = comparer.LeftOnly.Select(item => new StaticDataComparison(this, item)).ToList();
            ChangedStaticData = comparisons.Where(item => item.HasChanges).ToList();
            UnchangedStaticData = comparisons.Where(item => !item.HasChanges).ToList();
            RemovedStaticData = comparer.RightOnly.Select(item => new StaticDataComparison(this, item)).ToList();
        }

        /// <summary>
        /// Manually pairs a removed model record with an added schema record. The lists are cast to
        /// List, so this relies on them still being the List instances the constructors create.
        /// </summary>
        public void MapStaticData(DynamicEntity from, Schemas.record to)
        {
            // Lookups use reference equality. If either item is not currently pending, nothing is
            // changed.
            StaticDataComparison existingAdd = AddedStaticData.FirstOrDefault(item => item.ChangedTo == to);
            StaticDataComparison existingRemove = RemovedStaticData.FirstOrDefault(item => item.Previous == from);
            if (existingAdd != null && existingRemove != null)
            {
                ((List<StaticDataComparison>)AddedStaticData).Remove(existingAdd);
                ((List<StaticDataComparison>)RemovedStaticData).Remove(existingRemove);

                // Arguments go in left-then-right order, as in the three-argument constructor.
                // Because of this, the HasChanges result decides whether the new pair is listed as
                // changed or unchanged.
                StaticDataComparison staticData = new StaticDataComparison(this, to, from);
                if (staticData.HasChanges)
                {
                    ((List<StaticDataComparison>)ChangedStaticData).Add(staticData);
                }
                else
                {
                    ((List<StaticDataComparison>)UnchangedStaticData).Add(staticData);
                }
            }
        }
        public void UnmapStaticData(StaticDataComparison pair)
        {
            // Acts only when the pair sits in the list that matches its current HasChanges value.
            // The pair is then split back into a separate removal of Previous and an addition of
            // ChangedTo.
            if ((pair.HasChanges && ChangedStaticData.Contains(pair)) || (!pair.HasChanges && UnchangedStaticData.Contains(pair)))
            {
                if (pair.HasChanges)
                    ((List<StaticDataComparison>)ChangedStaticData).Remove(pair);
                else
                    ((List<StaticDataComparison>)UnchangedStaticData).Remove(pair);

                ((List<StaticDataComparison>)RemovedStaticData).Add(new StaticDataComparison(this, pair.Previous));
                ((List<StaticDataComparison>)AddedStaticData).Add(new StaticDataComparison(this, pair.ChangedTo));
            }
        }


        internal ModelComparison Parent { get; private set; }

        public Entity Previous { get; private set; }
        public Schemas.entity ChangedTo { get; private set; }

        public IReadOnlyList<StaticDataComparison> AddedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataComparison> ChangedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataComparison> UnchangedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataComparison> RemovedStaticData { get; internal set; }

        public string SelectedOption { get; set; }
        public bool IsAdded
        {
            get
            {
                return Previous == null && ChangedTo != null;
            }
        }
        public bool IsRemoved
        {
            get
            {
                return Previous != null && ChangedTo == null;
            }
        }

        public bool StaticDataChanged
        {
            get
            {
                // Unchanged records do not count. An entity whose records all match reports false.
                return AddedStaticData.Count > 0 || ChangedStaticData.Count > 0 || RemovedStaticData.Count > 0;
            }
        }

        public bool HasChanges
        {
            get
            {
                return IsAdded || IsRemoved || StaticDataChanged;
            }
        }

        public string Status
        {
            get
            {
                // Example: both sides are present and one record differs, so
                // ChangedStaticData.Count is 1, StaticDataChanged is true, and the result is
                // "Changed (properties)".
                if (Previous == null && ChangedTo == null)
                    throw new InvalidOperationException("Invalid object state.");
                else if (Previous == null && ChangedTo != null)
                    return "Newly Added";
                else if (Previous != null && ChangedTo == null)
                    return "Removed";
                if (!HasChanges)
                    return "Unchanged";
                if (StaticDataChanged)
                    return "Changed (properties)";
                return "Changed";
            }
        }

        public bool ShouldSynchronize 
        { 
            get
            {
                return shouldSynchronize;
            }
            internal set
            {
                if (shouldSynchronize != value)
                {
                    shouldSynchronize = value;
                    // Unchanged records are not updated, so their flag stays as it was.
                    foreach (StaticDataComparison item in AddedStaticData)
                        item.ShouldSynchronize = shouldSynchronize;

                    foreach (StaticDataComparison item in ChangedStaticData)
                        item.ShouldSynchronize = shouldSynchronize;

                    foreach (StaticDataComparison item in RemovedStaticData)
                        item.ShouldSynchronize = shouldSynchronize;
                }
            }
        }

        internal bool IsExpanded { get; set; }
        internal bool HasProperties
        {
            get
            {
                // Unlike StaticDataChanged, this also counts unchanged records. An entity whose
                // records are all unchanged still has properties to show.
                return AddedStaticData.Count + ChangedStaticData.Count + UnchangedStaticData.Count + RemovedStaticData.Count > 0;
            }
        }

        /// <summary>
        /// Records are matched on two keys. The left key is the record's Key.value and the right
        /// key is the string form of GetKey(), so keys compare as text. The guids come from
        /// mappingGuid and the entity's Guid.
        /// </summary>
        internal class StaticDataComparer : Comparer<StaticDataComparer, Schemas.record, DynamicEntity>
        {
            protected override IComparable GetLeftKey(Schemas.record item)
            {
                return item.Key.value;
            }

            protected override IComparable GetRightKey(DynamicEntity item)
            {
                return item.GetKey().ToString();
            }

            protected override IComparable GetLeftGuid(Schemas.record item)
            {
                // A null mappingGuid gives a null guid. A malformed string makes the Guid
                // constructor throw a FormatException.
                return item.mappingGuid == null ? ((Guid?)null) : new Guid(item.mappingGuid);
            }

            protected override IComparable GetRightGuid(DynamicEntity item)
            {
                return item.Guid;
            }
        }
    }
}
