/*
 * Builds the source of a C# upgrade script in the shared StringBuilder `text`. Each call clears
 * it, then writes the header, one statement per marked difference, and the closing braces. The
 * statements run in this order: changed entities, added entities, removed relationships, added
 * relationships, changed relationships, static data, and removed entities last. This order writes
 * any relationship or static data statement for an entity after that entity is added and before it
 * is removed. Every name and value passes through Quote, and primitive types pass through TypeOf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Blueprint41.Modeller.Compare.Templates
{
    /// <summary>
    /// Writes one upgrade script: a partial class of the datastore model with one method, carrying
    /// the chosen version, whose statements make the code model take the XML model's side for every
    /// changed item marked Synchronize.
    /// </summary>
    public class Diff2CSharp
    {
        public ModelComparison ModelComparison { get; set; }
        public string DatastoreModelClassName { get; set; }
        public string DatastoreModelNamespace { get; set; }
        /// <summary>
        /// The three numbers go into both the attribute and the method name, e.g. 1, 2 and 0 give
        /// [Version(1, 2, 0)] and Script_1_2_0.
        /// </summary>
        public int ScriptVersionMajor { get; set; }
        public int ScriptVersionMinor { get; set; }
        public int ScriptVersionPatch { get; set; }

        /// <summary>
        /// Write and TransformText append to this one builder, so output from two calls cannot be
        /// kept apart.
        /// </summary>
        readonly StringBuilder text = new StringBuilder();

        public string TransformText()
        {
            text.Clear();
            text.AppendLine("using System;");
            text.AppendLine("using Blueprint41;");
            text.AppendLine();
            text.AppendLine($"namespace {DatastoreModelNamespace}");
            text.AppendLine("{");
            text.AppendLine($"    public partial class {DatastoreModelClassName}");
            text.AppendLine("    {");
            text.AppendLine($"        [Version({ScriptVersionMajor}, {ScriptVersionMinor}, {ScriptVersionPatch})]");
            text.AppendLine($"        public void Script_{ScriptVersionMajor}_{ScriptVersionMinor}_{ScriptVersionPatch}()");
            text.AppendLine("        {");

            // Changed entities are visited even when unmarked, because their properties carry
            // their own marks.
            foreach (EntityComparison item in ModelComparison.ChangedEntities)
                WriteChangedEntity(item);

            foreach (EntityComparison item in ModelComparison.AddedEntities.Where(x => x.ShouldSynchronize))
            {
                // Written as one chained statement: AddEntity on the first line, then one
                // .AddProperty line per property, then .SetKey.
                Write($"AddEntity({Quote(item.ChangedTo.name)}, {Quote(item.ChangedTo.label)}, {Quote(item.ChangedTo.guid)})");
                foreach (PrimitivePropertyComparison property in item.AddedProperties.Where(x => x.ShouldSynchronize))
                    Write($"    .AddProperty({Quote(property.ChangedTo.name)}, {TypeOf(property.ChangedTo)}, {Bool(property.ChangedTo.nullable)}, {Quote(property.ChangedTo.guid)})");
                // SetKey is written after every AddProperty, so the key property is already added.
                foreach (PrimitivePropertyComparison property in item.AddedProperties.Where(x => x.ShouldSynchronize && x.ChangedTo.isKey))
                    Write($"    .SetKey({Quote(property.ChangedTo.name)})");
                // Cuts the last newline that AppendLine wrote (Environment.NewLine) so that ";"
                // closes the last chained line. With no properties, it closes the AddEntity line
                // itself.
                text.Length -= Environment.NewLine.Length;
                text.AppendLine(";");
            }

            foreach (RelationshipComparison item in ModelComparison.RemovedRelationships.Where(x => x.ShouldSynchronize))
                Write($"RemoveRelationship({Quote(item.Previous.Name)});");

            foreach (RelationshipComparison item in ModelComparison.AddedRelationships.Where(x => x.ShouldSynchronize))
                Write($"AddRelationship({Quote(item.ChangedTo.name)}, {Quote(item.ChangedTo.guid)}, {Reference(item.ChangedTo.source)}, {Reference(item.ChangedTo.target)});");

            foreach (RelationshipComparison item in ModelComparison.ChangedRelationships)
                WriteChangedRelationship(item);

            foreach (StaticDataEntityComparison item in ModelComparison.AddedStaticData.Where(x => x.ShouldSynchronize).Union(ModelComparison.ChangedStaticData).Union(ModelComparison.RemovedStaticData.Where(x => x.ShouldSynchronize)))
                WriteStaticData(item);

            foreach (EntityComparison item in ModelComparison.RemovedEntities.Where(x => x.ShouldSynchronize))
                Write($"RemoveEntity({Quote(item.Previous.Name)});");

            text.AppendLine("        }");
            text.AppendLine("    }");
            text.AppendLine("}");
            return text.ToString();
        }

        /// <summary>
        /// The entity is renamed and relabelled when it is marked; its properties follow their own
        /// marks, under the name the entity has by then.
        /// </summary>
        void WriteChangedEntity(EntityComparison item)
        {
            string name = item.Previous.Name;
            if (item.ShouldSynchronize && item.NameChanged)
            {
                // After a rename, the statements below use the new name. For example, Person
                // renamed to Customer gives GetEntity("Customer").SetLabel(...).
                Write($"GetEntity({Quote(name)}).Rename({Quote(item.ChangedTo.name)});");
                name = item.ChangedTo.name;
            }
            if (item.ShouldSynchronize && item.LabelChanged)
                Write($"GetEntity({Quote(name)}).SetLabel({Quote(item.ChangedTo.label)});");

            foreach (PrimitivePropertyComparison property in item.AddedProperties.Where(x => x.ShouldSynchronize))
                Write($"GetEntity({Quote(name)}).AddProperty({Quote(property.ChangedTo.name)}, {TypeOf(property.ChangedTo)}, {Bool(property.ChangedTo.nullable)}, {Quote(property.ChangedTo.guid)});");

            foreach (PrimitivePropertyComparison property in item.ChangedProperties.Where(x => x.ShouldSynchronize))
            {
                if (property.NameChanged)
                    Write($"GetEntity({Quote(name)}).GetProperty({Quote(property.Previous.Name)}).Rename({Quote(property.ChangedTo.name)});");
                // The rename above comes first, so the new name is used here; without a rename, it
                // equals the old name.
                if (property.TypeChanged || property.NullableChanged)
                    Write($"GetEntity({Quote(name)}).GetProperty({Quote(property.ChangedTo.name)}).SetType({TypeOf(property.ChangedTo)}, {Bool(property.ChangedTo.nullable)});");
            }

            // Removed properties exist only in the code model, so they are named by their code
            // name.
            foreach (PrimitivePropertyComparison property in item.RemovedProperties.Where(x => x.ShouldSynchronize))
                Write($"GetEntity({Quote(name)}).RemoveProperty({Quote(property.Previous.Name)});");
        }

        void WriteChangedRelationship(RelationshipComparison item)
        {
            string name = item.Previous.Name;
            if (item.ShouldSynchronize && item.NameChanged)
            {
                Write($"GetRelationship({Quote(name)}).Rename({Quote(item.ChangedTo.name)});");
                name = item.ChangedTo.name;
            }
            // A missing XML-side property gives a null name (Quote writes "null") and
            // PropertyType.Lookup.
            if (item.InProperty != null && item.InProperty.ShouldSynchronize && item.InProperty.HasChanges)
                Write($"GetRelationship({Quote(name)}).SetInProperty({Quote(item.InProperty.ChangedTo?.name)}, {PropertyType(item.InProperty.ChangedTo)});");
            if (item.OutProperty != null && item.OutProperty.ShouldSynchronize && item.OutProperty.HasChanges)
                Write($"GetRelationship({Quote(name)}).SetOutProperty({Quote(item.OutProperty.ChangedTo?.name)}, {PropertyType(item.OutProperty.ChangedTo)});");
        }

        /// <summary>
        /// Records are found by their key in the code model, so a record's new key is written last;
        /// values are written as text, which the model converts to each property's type.
        /// </summary>
        void WriteStaticData(StaticDataEntityComparison item)
        {
            // Uses the code name, or the XML name when only the XML side has the entity.
            string entity = item.Previous?.Name ?? item.ChangedTo.name;
            // When this script renames the paired entity, its new name is used, since the entity
            // statements come earlier in the script.
            if (item.ChangedTo != null && item.Previous != null)
                entity = ModelComparison.ChangedEntities.Where(x => x.ShouldSynchronize && x.Previous == item.Previous).Select(x => x.ChangedTo.name).FirstOrDefault() ?? entity;

            foreach (StaticDataComparison record in item.AddedStaticData.Where(x => x.ShouldSynchronize))
            {
                // Each field becomes a quoted name and value pair after the guid, e.g.
                // AddStaticData("guid", "Code", "A").
                IEnumerable<string> values = record.AddedRecordProperty.Where(x => x.ShouldSynchronize).Select(x => Quote(x.ChangedTo.Primitive.name) + ", " + Quote(x.ChangedTo.value));
                Write($"GetEntity({Quote(entity)}).AddStaticData({string.Join(", ", new[] { Quote(record.ChangedTo.guid) }.Concat(values))});");
            }

            foreach (StaticDataComparison record in item.ChangedStaticData.Where(x => x.ShouldSynchronize))
            {
                // The code record's key is written as invariant text in quotes; Convert.ToString
                // gives "" for a null key.
                string key = Quote(Convert.ToString(record.Previous.GetKey(), System.Globalization.CultureInfo.InvariantCulture));
                // Fields missing on the XML side are set to null before the others are written.
                foreach (RecordPropertyComparison field in record.RemovedRecordProperty.Where(x => x.ShouldSynchronize))
                    Write($"GetEntity({Quote(entity)}).UpdateStaticData({key}, {Quote(field.Previous.Key)}, null);");
                // OrderBy is stable and false sorts before true, so non-key fields keep their
                // order and the key field comes after them.
                foreach (RecordPropertyComparison field in record.ChangedRecordProperty.Union(record.AddedRecordProperty).Where(x => x.ShouldSynchronize).OrderBy(x => x.ChangedTo.Primitive.isKey))
                    Write($"GetEntity({Quote(entity)}).UpdateStaticData({key}, {Quote(field.ChangedTo.Primitive.name)}, {Quote(field.ChangedTo.value)});");
            }

            foreach (StaticDataComparison record in item.RemovedStaticData.Where(x => x.ShouldSynchronize))
                Write($"GetEntity({Quote(entity)}).RemoveStaticData({Quote(Convert.ToString(record.Previous.GetKey(), System.Globalization.CultureInfo.InvariantCulture))});");
        }

        /// <summary>
        /// The entity name, property name and property type of one end of an XML relationship.
        /// </summary>
        string Reference(Schemas.nodeReference reference)
        {
            // The entity is found by label among the XML entities; when no label matches, the name
            // is written as null.
            string entity = ModelComparison.XmlModel.entities.entity.FirstOrDefault(x => x.label == reference?.label)?.name;
            return $"{Quote(entity)}, {Quote(reference?.name)}, {PropertyType(reference)}";
        }

        static string PropertyType(Schemas.nodeReference reference)
        {
            // Any type other than "Collection", and also a null reference, gives Lookup.
            return "PropertyType." + (reference?.type == "Collection" ? "Collection" : "Lookup");
        }

        static string TypeOf(Schemas.primitive primitive)
        {
            // The type text goes in unquoted, so it must already be a valid C# type name.
            return $"typeof({primitive.type})";
        }

        static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        static string Quote(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again: a"b\c becomes "a\"b\\c".
            return value == null ? "null" : "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        void Write(string statement)
        {
            // Twelve spaces match the indent of the method body written in TransformText.
            text.Append(' ', 12).AppendLine(statement);
        }
    }
}
