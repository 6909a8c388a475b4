/*
 * Compares one XML primitive with one code property and reports whether it was added, removed or
 * changed in name, type or nullability. A side that is absent stays null, and that decides IsAdded
 * and IsRemoved. The type check maps the code property's .NET type to the spelling the XML model
 * uses, through GetTypeName.
 */
using System;
using System.Collections.Generic;

namespace Blueprint41.Modeller.Compare
{
    public class PrimitivePropertyComparison
    {
        internal PrimitivePropertyComparison(EntityComparison parent, Schemas.primitive left)
        {
            Parent = parent;
            ChangedTo = left;
        }

        internal PrimitivePropertyComparison(EntityComparison parent, Property right)
        {
            Parent = parent;
            Previous = right;
        }

        internal PrimitivePropertyComparison(EntityComparison parent, Schemas.primitive left, Property right)
        {
            Parent = parent;
            Previous = right;
            ChangedTo = left;
        }

        internal EntityComparison Parent { get; private set; }

        public Property Previous { get; private set; }
        public Schemas.primitive ChangedTo { get; private set; }

        public bool IsAdded => Previous == null && ChangedTo != null;
        public bool IsRemoved => Previous != null && ChangedTo == null;
        public bool NameChanged => Previous != null && ChangedTo != null && Previous.Name != ChangedTo.name;
        /// <summary>
        /// E.g. a code property of Int32 against an XML type of "int" is unchanged, while Int32
        /// against "long" is changed.
        /// </summary>
        public bool TypeChanged => Previous != null && ChangedTo != null && GetTypeName(Previous.SystemReturnType) != ChangedTo.type;
        /// <summary>
        /// A primitive without a nullable attribute reads as nullable, so a non-nullable code
        /// property against it counts as changed.
        /// </summary>
        public bool NullableChanged => Previous != null && ChangedTo != null && Previous.Nullable != ChangedTo.nullable;

        public bool HasChanges => IsAdded || IsRemoved || NameChanged || TypeChanged || NullableChanged;

        /// <summary>
        /// Flags are listed in the order name, type, nullable, e.g. "Changed (type, nullable)".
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
                if (TypeChanged)
                    changes.Add("type");
                if (NullableChanged)
                    changes.Add("nullable");
                return "Changed (" + string.Join(", ", changes) + ")";
            }
        }

        /// <summary>
        /// Written by the owning entity's ShouldSynchronize, which passes its choice down only when
        /// that choice changes.
        /// </summary>
        public bool ShouldSynchronize { get; internal set; } = true;

        static readonly Dictionary<Type, string> typeNames = new Dictionary<Type, string>
        {
            { typeof(string), "string" },
            { typeof(bool), "bool" },
            { typeof(int), "int" },
            { typeof(long), "long" },
            { typeof(decimal), "decimal" },
            { typeof(double), "double" },
        };

        /// <summary>
        /// The name the XML model writes for a code type, e.g. "int" for Int32 and "DateTime" for
        /// DateTime.
        /// </summary>
        internal static string GetTypeName(Type type)
        {
            // Types outside the table fall back to their short name without namespace, so Guid
            // gives "Guid".
            return typeNames.TryGetValue(type, out string name) ? name : type.Name;
        }
    }
}
