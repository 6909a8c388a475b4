/*
 * Compares one entity of the XML model with one entity of the code model and sorts their primitive
 * properties into added, changed, unchanged and removed lists. Each constructor fills all four
 * lists. The paired constructor uses PrimitivePropertyComparer, which matches primitives to code
 * properties first by mapping GUID and then by name. After construction, MapProperties and
 * UnmapProperties move single properties between the lists, and ShouldSynchronize passes the
 * entity's choice down to its property comparisons. HasChanges and Status read the lists as they
 * are now, so they reflect any mapping made since.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blueprint41.Modeller.Compare
{
    public class EntityComparison
    {
        /// <summary>
        /// Backing field for ShouldSynchronize; every entity comparison starts selected.
        /// </summary>
        bool shouldSynchronize = true;

        /// <summary>
        /// Constructor for an entity that exists only in the XML model. Every property counts as added.
        /// </summary>
        internal EntityComparison(ModelComparison parent, Schemas.entity left)
        {
            Parent = parent;
            ChangedTo = left;
            AddedProperties = left.primitive.Select(item => new PrimitivePropertyComparison(this, item)).ToList();
            ChangedProperties = new List<PrimitivePropertyComparison>();
            UnchangedProperties = new List<PrimitivePropertyComparison>();
            RemovedProperties = new List<PrimitivePropertyComparison>();
        }

        /// <summary>
        /// Constructor for an entity that exists only in the code model. Every property counts as removed.
        /// </summary>
        internal EntityComparison(ModelComparison parent, Entity right)
        {
            Parent = parent;
            Previous = right;
            AddedProperties = new List<PrimitivePropertyComparison>();
            ChangedProperties = new List<PrimitivePropertyComparison>();
            UnchangedProperties = new List<PrimitivePropertyComparison>();
            RemovedProperties = right.GetPropertiesOfBaseTypesAndSelf().Select(item => new PrimitivePropertyComparison(this, item)).ToList();
        }

        internal EntityComparison(ModelComparison parent, Schemas.entity left, Entity right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;

            // A primitive whose mappingGuid equals a property's Guid is paired first; the rest
            // pair by equal name. A malformed mappingGuid makes the Guid constructor throw here.
            PrimitivePropertyComparer comparer = PrimitivePropertyComparer.Compare(left.primitive, right.GetPropertiesOfBaseTypesAndSelf());
            // Each pair becomes one comparison, and its HasChanges decides the list; e.g. a pair
            // alike in name and type but not in nullability goes to ChangedProperties.
            List<PrimitivePropertyComparison> comparisons = comparer.Both.Select(item => new PrimitivePropertyComparison(this, item.Left, item.Right)).ToList();

            // Primitives left unpaired count as added; code properties left unpaired count as
            // removed.
            AddedProperties = comparer.LeftOnly.Select(item => new PrimitivePropertyComparison(this, item)).ToList();
            ChangedProperties = comparisons.Where(item => item.HasChanges).ToList();
            UnchangedProperties = comparisons.Where(item => !item.HasChanges).ToList();
            RemovedProperties = comparer.RightOnly.Select(item => new PrimitivePropertyComparison(this, item)).ToList();
        }

        /// <summary>
        /// Pairs what the automatic passes left apart, e.g. a property renamed from Title to
        /// Caption; the merged pair has a name change, so it lands in ChangedProperties.
        /// </summary>
        public void MapProperties(Property from, Schemas.primitive to)
        {
            // Only a property still in the added list and one still in the removed list are paired.
            PrimitivePropertyComparison add = AddedProperties.FirstOrDefault(item => item.ChangedTo == to);
            PrimitivePropertyComparison remove = RemovedProperties.FirstOrDefault(item => item.Previous == from);
            // Wrap keeps one view per XML element, so a primitive found again through
            // entity.primitive is the same object held in AddedProperties.
            if (add != null && remove != null)
            {
                ((List<PrimitivePropertyComparison>)AddedProperties).Remove(add);
                ((List<PrimitivePropertyComparison>)RemovedProperties).Remove(remove);

                // The merged comparison is new, so its ShouldSynchronize starts true whatever the
                // two unpaired ones held.
                PrimitivePropertyComparison merged = new PrimitivePropertyComparison(this, to, from);
                if (merged.HasChanges)
                    ((List<PrimitivePropertyComparison>)ChangedProperties).Add(merged);
                else
                    ((List<PrimitivePropertyComparison>)UnchangedProperties).Add(merged);
            }
        }

        /// <summary>
        /// Undoes any pairing, manual or automatic: the pair splits into a new removed comparison
        /// for its code property and a new added one for its primitive. An added or removed
        /// comparison is in neither list and is ignored.
        /// </summary>
        public void UnmapProperties(PrimitivePropertyComparison pair)
        {
            // Contains matches by reference, as PrimitivePropertyComparison does not override
            // Equals.
            if (ChangedProperties.Contains(pair) || UnchangedProperties.Contains(pair))
            {
                ((List<PrimitivePropertyComparison>)ChangedProperties).Remove(pair);
                ((List<PrimitivePropertyComparison>)UnchangedProperties).Remove(pair);

                ((List<PrimitivePropertyComparison>)RemovedProperties).Add(new PrimitivePropertyComparison(this, pair.Previous));
                ((List<PrimitivePropertyComparison>)AddedProperties).Add(new PrimitivePropertyComparison(this, pair.ChangedTo));
            }
        }

        internal ModelComparison Parent { get; private set; }

        public Entity Previous { get; private set; }
        public Schemas.entity ChangedTo { get; private set; }

        public IReadOnlyList<PrimitivePropertyComparison> AddedProperties { get; internal set; }
        public IReadOnlyList<PrimitivePropertyComparison> ChangedProperties { get; internal set; }
        public IReadOnlyList<PrimitivePropertyComparison> UnchangedProperties { get; internal set; }
        public IReadOnlyList<PrimitivePropertyComparison> RemovedProperties { get; internal set; }

        public bool IsAdded => Previous == null && ChangedTo != null;
        public bool IsRemoved => Previous != null && ChangedTo == null;
        public bool NameChanged => Previous != null && ChangedTo != null && Previous.Name != ChangedTo.name;
        public bool LabelChanged => Previous != null && ChangedTo != null && Previous.Label.Name != ChangedTo.label;
        /// <summary>
        /// Unchanged properties do not count, so an entity whose properties all pair without
        /// differences shows no property change.
        /// </summary>
        public bool PropertiesChanged => AddedProperties.Count > 0 || ChangedProperties.Count > 0 || RemovedProperties.Count > 0;

        public bool HasChanges => IsAdded || IsRemoved || NameChanged || LabelChanged || PropertiesChanged;

        /// <summary>
        /// Added and removed come before any other flag. Otherwise the changed parts are listed in
        /// a fixed order; e.g. a renamed entity with one new property reads "Changed (name,
        /// properties)".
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

                List<string> changes = new List<string>();
                if (NameChanged)
                    changes.Add("name");
                if (LabelChanged)
                    changes.Add("label");
                if (PropertiesChanged)
                    changes.Add("properties");
                return "Changed (" + string.Join(", ", changes) + ")";
            }
        }

        public bool ShouldSynchronize
        {
            get
            {
                return shouldSynchronize;
            }
            // Unchanged properties keep their own flag. Setting the current value again does
            // nothing, so choices made on single properties are not overwritten.
            internal set
            {
                // Like static data, the choice reaches the added, changed and removed properties.
                if (shouldSynchronize != value)
                {
                    shouldSynchronize = value;
                    foreach (PrimitivePropertyComparison item in AddedProperties.Union(ChangedProperties).Union(RemovedProperties))
                        item.ShouldSynchronize = shouldSynchronize;
                }
            }
        }

        internal bool IsExpanded { get; set; }
        /// <summary>
        /// Unlike PropertiesChanged, this counts unchanged properties too, so an entity whose
        /// properties all match still has properties to show.
        /// </summary>
        internal bool HasProperties => AddedProperties.Count + ChangedProperties.Count + UnchangedProperties.Count + RemovedProperties.Count > 0;

        internal class PrimitivePropertyComparer : Comparer<PrimitivePropertyComparer, Schemas.primitive, Property>
        {
            protected override IComparable GetLeftKey(Schemas.primitive item)
            {
                // Names pair only when equal by exact string comparison, so Title does not pair
                // with title.
                return item.name;
            }

            protected override IComparable GetRightKey(Property item)
            {
                return item.Name;
            }

            protected override IComparable GetLeftGuid(Schemas.primitive item)
            {
                // A missing mappingGuid yields null, which makes the GUID pass skip this
                // primitive, so only its name can pair it.
                return item.mappingGuid != null ? (Guid?)new Guid(item.mappingGuid) : null;
            }

            protected override IComparable GetRightGuid(Property item)
            {
                return item.Guid;
            }
        }
    }
}
