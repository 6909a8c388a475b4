/*
 * Compares one relationship of the XML model with one of the code model, by name and by its two
 * ends. Both one-sided constructors run through the three-argument one, which builds a
 * RelationPropertyComparison for each end that either side has. HasChanges and Status combine the
 * relationship's own name change with the changes of those ends. ShouldSynchronize passes the
 * relationship's choice down to the ends.
 */
using System;
using System.Collections.Generic;

namespace Blueprint41.Modeller.Compare
{
    public class RelationshipComparison
    {
        bool shouldSynchronize = true;

        internal RelationshipComparison(ModelComparison parent, Schemas.relationship left) : this(parent, left, null)
        {
        }

        internal RelationshipComparison(ModelComparison parent, Relationship right) : this(parent, null, right)
        {
        }

        /// <summary>
        /// The in property pairs the XML source reference with the code property that holds the in
        /// entity, the out property the target reference with the one that holds the out entity. A
        /// side that neither model has stays null.
        /// </summary>
        internal RelationshipComparison(ModelComparison parent, Schemas.relationship left, Relationship right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;

            // For a relationship found only in the XML model, right is null, so each end is built
            // with a null code property and reports itself as added.
            if (left?.source != null || right?.InProperty != null)
                InProperty = new RelationPropertyComparison(this, left?.source, right?.InProperty);
            if (left?.target != null || right?.OutProperty != null)
                OutProperty = new RelationPropertyComparison(this, left?.target, right?.OutProperty);
        }

        internal ModelComparison Parent { get; private set; }

        public Relationship Previous { get; private set; }
        public Schemas.relationship ChangedTo { get; private set; }

        public RelationPropertyComparison InProperty { get; private set; }
        public RelationPropertyComparison OutProperty { get; private set; }

        public bool IsAdded => Previous == null && ChangedTo != null;
        public bool IsRemoved => Previous != null && ChangedTo == null;
        public bool NameChanged => Previous != null && ChangedTo != null && Previous.Name != ChangedTo.name;
        /// <summary>
        /// A missing end adds no change. E.g. a relationship whose only difference is the entity
        /// its out end points at reads "Changed (properties)".
        /// </summary>
        public bool PropertiesChanged => (InProperty?.HasChanges ?? false) || (OutProperty?.HasChanges ?? false);

        public bool HasChanges => IsAdded || IsRemoved || NameChanged || PropertiesChanged;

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
            internal set
            {
                // The value is passed on only when it changes, so setting the current value again
                // leaves choices made on the ends alone.
                if (shouldSynchronize != value)
                {
                    shouldSynchronize = value;
                    if (InProperty != null)
                        InProperty.ShouldSynchronize = shouldSynchronize;
                    if (OutProperty != null)
                        OutProperty.ShouldSynchronize = shouldSynchronize;
                }
            }
        }

        internal bool IsExpanded { get; set; }
    }
}
