/*
 * Compares one end of a relationship: an XML node reference against the code property that holds
 * that end. It checks the name, the kind of property and the entity the end points at. Either side
 * may be null, which marks the end as added or removed.
 */
using System;
using System.Collections.Generic;

namespace Blueprint41.Modeller.Compare
{
    public class RelationPropertyComparison
    {
        internal RelationPropertyComparison(RelationshipComparison parent, Schemas.nodeReference left, Property right)
        {
            Parent = parent;
            PreviousProperty = right;
            ChangedTo = left;
        }

        internal RelationshipComparison Parent { get; private set; }

        public Property PreviousProperty { get; private set; }
        public Schemas.nodeReference ChangedTo { get; private set; }

        public bool IsAdded => PreviousProperty == null && ChangedTo != null;
        public bool IsRemoved => PreviousProperty != null && ChangedTo == null;
        public bool NameChanged => PreviousProperty != null && ChangedTo != null && PreviousProperty.Name != ChangedTo.name;
        /// <summary>
        /// The code property's PropertyType is compared by its ToString text with the reference's
        /// type attribute, so the spellings must match exactly.
        /// </summary>
        public bool TypeChanged => PreviousProperty != null && ChangedTo != null && PreviousProperty.PropertyType.ToString() != ChangedTo.type;

        /// <summary>
        /// The entity counts as the same when the code entity's label, renamed as the changed
        /// entities say, is the label the XML reference gives.
        /// </summary>
        public bool EntityChanged => PreviousProperty != null && ChangedTo != null && Parent.Parent.TranslateOldToNewLabel(PreviousProperty.EntityReturnType.Label.Name) != ChangedTo.label;

        public bool HasChanges => IsAdded || IsRemoved || NameChanged || TypeChanged || EntityChanged;

        /// <summary>
        /// Changes are listed in the order name, type, entity; e.g. an end that was renamed and now
        /// points at another entity reads "Changed (name, entity)".
        /// </summary>
        public string Status
        {
            get
            {
                if (PreviousProperty == null && ChangedTo == null)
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
                if (TypeChanged)
                    changes.Add("type");
                if (EntityChanged)
                    changes.Add("entity");
                return "Changed (" + string.Join(", ", changes) + ")";
            }
        }

        /// <summary>
        /// Written by the owning RelationshipComparison when its own choice changes.
        /// </summary>
        public bool ShouldSynchronize { get; internal set; } = true;
    }
}
