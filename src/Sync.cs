/*
 * Writes the chosen differences into the XML model so that it matches the code model, then saves
 * it once all edits are made. PerformSync runs the ModelComparison lists in a fixed order:
 * entities and their primitives, then relationships and their source and target references, then
 * static data. For each item, the XML-only side is removed, the code-only side is added as a new
 * element with a fresh guid, and changed items get the code's name, label, type or value. Changed
 * entities, relationships and static data entities are visited whether or not they are marked,
 * because their properties, references and records carry their own marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// Rolls the XML model back: for every changed item marked Synchronize the XML model takes the
    /// code model's side, and is then saved to StoragePath. Items the code adds are mapped to the
    /// code item's GUID.
    /// </summary>
    public class Sync
    {
        /// <summary>
        /// Must be set before PerformSync, since Xml and every step read through it.
        /// </summary>
        public ModelComparison ModelComparison { get; set; }
        public string StoragePath { get; set; }

        Schemas.modeller Xml => ModelComparison.XmlModel;

        public void PerformSync()
        {
            // These are XML-only entities; removing the element detaches it from the XML tree.
            // XNode.Remove throws when the node has no parent, so running PerformSync twice on the
            // same comparison fails here.
            foreach (EntityComparison item in ModelComparison.AddedEntities.Where(x => x.ShouldSynchronize))
                item.ChangedTo.Untyped.Remove();

            foreach (EntityComparison item in ModelComparison.RemovedEntities.Where(x => x.ShouldSynchronize))
            {
                // Only removed properties marked Synchronize become primitive children of the new
                // entity element.
                Xml.entities.Untyped.Add(new XElement("entity", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", item.Previous.Name), new XAttribute("label", item.Previous.Label.Name), new XAttribute("mappingGuid", item.Previous.Guid),
                    item.RemovedProperties.Where(x => x.ShouldSynchronize).Select(x => NewPrimitive(x.Previous))));
            }

            foreach (EntityComparison item in ModelComparison.ChangedEntities)
            {
                if (item.ShouldSynchronize)
                {
                    item.ChangedTo.name = item.Previous.Name;
                    item.ChangedTo.label = item.Previous.Label.Name;
                    // Guid.ToString gives the same text that SyncStaticData compares mappingGuid
                    // against when it looks up an entity.
                    item.ChangedTo.mappingGuid = item.Previous.Guid.ToString();
                }

                foreach (PrimitivePropertyComparison property in item.AddedProperties.Where(x => x.ShouldSynchronize))
                    property.ChangedTo.Untyped.Remove();

                foreach (PrimitivePropertyComparison property in item.ChangedProperties.Where(x => x.ShouldSynchronize))
                {
                    property.ChangedTo.name = property.Previous.Name;
                    property.ChangedTo.type = PrimitivePropertyComparison.GetTypeName(property.Previous.SystemReturnType);
                    property.ChangedTo.nullable = property.Previous.Nullable;
                    property.ChangedTo.mappingGuid = property.Previous.Guid.ToString();
                }

                foreach (PrimitivePropertyComparison property in item.RemovedProperties.Where(x => x.ShouldSynchronize))
                    item.ChangedTo.Untyped.Add(NewPrimitive(property.Previous));
            }

            foreach (RelationshipComparison item in ModelComparison.AddedRelationships.Where(x => x.ShouldSynchronize))
                item.ChangedTo.Untyped.Remove();

            foreach (RelationshipComparison item in ModelComparison.RemovedRelationships.Where(x => x.ShouldSynchronize))
            {
                // The in property becomes "source" and the out property becomes "target"; a null
                // from NewReference is ignored as XElement content, so that side is omitted.
                Xml.relationships.Untyped.Add(new XElement("relationship", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", item.Previous.Name), new XAttribute("mappingGuid", item.Previous.Guid),
                    NewReference("source", item.InProperty), NewReference("target", item.OutProperty)));
            }

            // References are checked even when the relationship itself is not marked.
            foreach (RelationshipComparison item in ModelComparison.ChangedRelationships)
            {
                if (item.ShouldSynchronize)
                {
                    item.ChangedTo.name = item.Previous.Name;
                    item.ChangedTo.mappingGuid = item.Previous.Guid.ToString();
                }

                SyncReference(item.ChangedTo, "source", item.InProperty);
                SyncReference(item.ChangedTo, "target", item.OutProperty);
            }

            // Union drops duplicates and keeps the order added, changed, removed. Every changed
            // entry is passed in, because record marks decide inside SyncStaticData.
            foreach (StaticDataEntityComparison item in ModelComparison.AddedStaticData.Where(x => x.ShouldSynchronize).Union(ModelComparison.ChangedStaticData).Union(ModelComparison.RemovedStaticData.Where(x => x.ShouldSynchronize)))
                SyncStaticData(item);

            ModelComparison.XmlModel.Save(StoragePath);
        }

        static XElement NewPrimitive(Property property)
        {
            return new XElement("primitive", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", property.Name), new XAttribute("type", PrimitivePropertyComparison.GetTypeName(property.SystemReturnType)),
                new XAttribute("nullable", property.Nullable), property.Parent.Key == property ? new XAttribute("isKey", true) : null, new XAttribute("mappingGuid", property.Guid));
        }

        /// <summary>
        /// The label is the one the entity has in the XML model, where the entity is paired.
        /// </summary>
        XElement NewReference(string name, RelationPropertyComparison property)
        {
            if (property?.PreviousProperty == null || !property.ShouldSynchronize)
                return null;

            Property previous = property.PreviousProperty;
            // The entity steps have already run by now, so a marked changed entity already carries
            // the code label here. An entity that is not paired falls back to the code label.
            string label = ModelComparison.ChangedEntities.Concat(ModelComparison.UnchangedEntities).FirstOrDefault(x => x.Previous == previous.EntityReturnType)?.ChangedTo.label ?? previous.EntityReturnType.Label.Name;
            // The enum value is written by name, e.g. "Collection", which Diff2CSharp reads back
            // from the type attribute.
            return new XElement(name, new XAttribute("label", label), new XAttribute("name", previous.Name), new XAttribute("type", previous.PropertyType));
        }

        void SyncReference(Schemas.relationship relationship, string name, RelationPropertyComparison property)
        {
            // Only a marked reference that differs is rewritten.
            if (property == null || !property.ShouldSynchronize || !property.HasChanges)
                return;

            // Element returns the first child with that name; a missing child is skipped.
            relationship.Untyped.Element(name)?.Remove();
            // When the code side has no property, NewReference returns null and nothing is added,
            // so the old reference is simply removed.
            relationship.Untyped.Add(NewReference(name, property));
        }

        /// <summary>
        /// Records are written into the XML entity that the code entity is mapped to, which an
        /// earlier step of the sync may have added.
        /// </summary>
        void SyncStaticData(StaticDataEntityComparison item)
        {
            // Lookup order: the paired XML entity, then a mapping GUID equal to the code entity's
            // GUID, then an equal name.
            Schemas.entity entity = item.ChangedTo ?? Xml.entities.entity.FirstOrDefault(x => x.mappingGuid == item.Previous.Guid.ToString()) ?? Xml.entities.entity.FirstOrDefault(x => x.name == item.Previous.Name);
            // With no XML entity to write into, nothing is done for this entity's records.
            if (entity == null)
                return;

            foreach (StaticDataComparison record in item.AddedStaticData.Where(x => x.ShouldSynchronize))
                record.ChangedTo.Untyped.Remove();
            // The code model has no static data for this entity, so the flag is cleared.
            if (item.Previous == null)
                entity.isStaticData = false;

            foreach (StaticDataComparison record in item.ChangedStaticData.Where(x => x.ShouldSynchronize))
            {
                // Marked changed records are mapped to the code record's GUID, and their marked
                // fields are then made to match the code side.
                record.ChangedTo.mappingGuid = record.Previous.Guid.ToString();
                foreach (RecordPropertyComparison field in record.AddedRecordProperty.Where(x => x.ShouldSynchronize))
                    field.ChangedTo.Untyped.Remove();
                foreach (RecordPropertyComparison field in record.ChangedRecordProperty.Where(x => x.ShouldSynchronize))
                    field.ChangedTo.value = field.Previous.Value;
                foreach (RecordPropertyComparison field in record.RemovedRecordProperty.Where(x => x.ShouldSynchronize))
                    record.ChangedTo.Untyped.Add(NewField(entity, field.Previous));
            }

            List<StaticDataComparison> removed = item.RemovedStaticData.Where(x => x.ShouldSynchronize).ToList();
            // With no code-only record to write, isStaticData is not set to true.
            if (removed.Count == 0)
                return;

            entity.isStaticData = true;
            // The containers are created when missing so the loop below has a records element to
            // add to.
            if (entity.staticData?.records == null)
                entity.Untyped.Add(new XElement("staticData", new XElement("records")));

            foreach (StaticDataComparison record in removed)
            {
                entity.staticData.records.Untyped.Add(new XElement("record", new XAttribute("guid", Guid.NewGuid()), new XAttribute("mappingGuid", record.Previous.Guid),
                    record.RemovedRecordProperty.Where(x => x.ShouldSynchronize).Select(x => NewField(entity, x.Previous))));
            }
        }

        static XElement NewField(Schemas.entity entity, KeyValuePair<string, string> value)
        {
            // The field is tied to the XML primitive of the same name; with no such primitive,
            // propertyGuid is an empty string. For example, the code field "Code" gets the guid of
            // the primitive named "Code".
            return new XElement("property", new XAttribute("propertyGuid", entity.primitive.FirstOrDefault(x => x.name == value.Key)?.guid ?? ""), new XAttribute("value", value.Value));
        }
    }
}
