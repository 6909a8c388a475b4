/*
 * Reads and edits an XML model file through typed wrappers over LINQ to XML elements.
 * modeller.Load parses the file and wraps its root. Each property wraps child elements or reads
 * attributes on demand, so every change made through a wrapper goes straight into the loaded
 * XDocument, which Save writes back. Mapping GUIDs link XML entities, primitives, relationships
 * and records to their code counterparts, and the Update and Remove methods set or clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Blueprint41.Modeller.Schemas
{
    /// <summary>
    /// Typed views over the elements of an XML model file. Each element gets one view, kept as an
    /// annotation on it, so the same element always yields the same object.
    /// </summary>
    public abstract class SchemaElement
    {
        public XElement Untyped { get; private set; }

        protected static T Wrap<T>(XElement element) where T : SchemaElement, new()
        {
            if (element == null)
                return null;

            // This cache lets comparisons match schema views by reference: wrapping the same
            // element again returns the object created the first time.
            T item = element.Annotation<T>();
            if (item == null)
            {
                item = new T { Untyped = element };
                element.AddAnnotation(item);
            }
            return item;
        }

        protected static List<T> WrapAll<T>(XElement parent, string name) where T : SchemaElement, new()
        {
            // Each call builds a new list, so adding to it or removing from it leaves the XML
            // unchanged; a null parent gives an empty list.
            return parent?.Elements(name).Select(Wrap<T>).ToList() ?? new List<T>();
        }

        protected string Get(string name)
        {
            // A missing attribute reads as null.
            return (string)Untyped.Attribute(name);
        }

        protected void Set(string name, object value)
        {
            // A null value removes the attribute; this is how the Remove methods and a false
            // isStaticData clear theirs.
            Untyped.SetAttributeValue(name, value);
        }

        protected T Child<T>(string name) where T : SchemaElement, new()
        {
            return Wrap<T>(Untyped.Element(name));
        }

        protected T GetOrAddChild<T>(string name) where T : SchemaElement, new()
        {
            // Reading entities or relationships on a file that lacks them adds an empty element,
            // and a later Save writes it out.
            if (Untyped.Element(name) == null)
                Untyped.Add(new XElement(name));

            return Child<T>(name);
        }
    }

    public class modeller : SchemaElement
    {
        public static modeller Load(string path)
        {
            // XDocument.Load throws when the file is missing or is not well-formed XML.
            return Wrap<modeller>(XDocument.Load(path).Root);
        }

        public void Save(string path)
        {
            // Saves the whole document the root belongs to, with every change made through any
            // wrapper.
            Untyped.Document.Save(path);
        }

        public entities entities => GetOrAddChild<entities>("entities");
        public relationships relationships => GetOrAddChild<relationships>("relationships");

        public void UpdateEntityMappingGuid(entity entity, Guid guid)
        {
            // Stored in Guid's default hyphenated text form, which the Guid constructor in the
            // comparers parses back.
            entity.mappingGuid = guid.ToString();
        }

        public void RemoveEntityMapping(entity entity)
        {
            entity.mappingGuid = null;
        }

        public void UpdateRelationshipMappingGuid(relationship relationship, Guid guid)
        {
            relationship.mappingGuid = guid.ToString();
        }

        public void RemoveRelationshipMapping(relationship relationship)
        {
            relationship.mappingGuid = null;
        }

        public void UpdatePrimitiveMappingGuid(primitive primitive, Guid guid)
        {
            primitive.mappingGuid = guid.ToString();
        }

        public void RemoveMapping(primitive primitive)
        {
            primitive.mappingGuid = null;
        }

        public void UpdateRecordMappingGuid(record record, Guid guid)
        {
            record.mappingGuid = guid.ToString();
        }

        public void RemoveRecordMapping(record record)
        {
            record.mappingGuid = null;
        }

        /// <summary>
        /// Drops the record data held by entities that are not static data; nothing compares those
        /// records, and the records of static data entities keep their values and mappings.
        /// </summary>
        public void ClearStaticData()
        {
            // entities.entity is a list built before the loop starts, so removing child elements
            // during the loop does not disturb the enumeration.
            foreach (entity item in entities.entity.Where(item => !item.isStaticData))
                item.Untyped.Element("staticData")?.Remove();
        }
    }

    public class entities : SchemaElement
    {
        public List<entity> entity => WrapAll<entity>(Untyped, "entity");
    }

    public class relationships : SchemaElement
    {
        public List<relationship> relationship => WrapAll<relationship>(Untyped, "relationship");
    }

    public class entity : SchemaElement
    {
        public string guid => Get("guid");
        public string name { get => Get("name"); set => Set("name", value); }
        public string label { get => Get("label"); set => Set("label", value); }
        public string mappingGuid { get => Get("mappingGuid"); set => Set("mappingGuid", value); }
        /// <summary>
        /// Writing false removes the attribute instead of storing "false"; a missing attribute
        /// already reads as false.
        /// </summary>
        public bool isStaticData { get => (bool?)Untyped.Attribute("isStaticData") ?? false; set => Set("isStaticData", value ? (object)true : null); }

        public List<primitive> primitive => WrapAll<primitive>(Untyped, "primitive");
        public staticData staticData => Child<staticData>("staticData");
    }

    public class primitive : SchemaElement
    {
        public string guid => Get("guid");
        public string name { get => Get("name"); set => Set("name", value); }
        public string type { get => Get("type"); set => Set("type", value); }
        /// <summary>
        /// Unlike isStaticData, a missing nullable attribute reads as true, and false is written
        /// out as an attribute.
        /// </summary>
        public bool nullable { get => (bool?)Untyped.Attribute("nullable") ?? true; set => Set("nullable", value); }
        public bool isKey => (bool?)Untyped.Attribute("isKey") ?? false;
        public string mappingGuid { get => Get("mappingGuid"); set => Set("mappingGuid", value); }
    }

    public class staticData : SchemaElement
    {
        public records records => Child<records>("records");
    }

    public class records : SchemaElement
    {
        public List<record> @record => WrapAll<record>(Untyped, "record");
    }

    public class record : SchemaElement
    {
        public string guid => Get("guid");
        public string mappingGuid { get => Get("mappingGuid"); set => Set("mappingGuid", value); }

        public List<property> property => WrapAll<property>(Untyped, "property");

        /// <summary>
        /// The field that holds the value of the entity's key primitive, or null.
        /// </summary>
        public property Key => property.FirstOrDefault(item => item.Primitive?.isKey == true);
    }

    public class property : SchemaElement
    {
        /// <summary>
        /// Primitive matches this value against the guid attribute of the primitives on the nearest
        /// entity element above the field; a field whose value matches none of them resolves to
        /// null.
        /// </summary>
        public string propertyGuid => Get("propertyGuid");
        public string value { get => Get("value"); set => Set("value", value); }

        /// <summary>
        /// The primitive of the record's entity that this field gives a value for.
        /// </summary>
        public primitive Primitive => Untyped.Ancestors("entity").Select(Wrap<entity>).FirstOrDefault()?.primitive.FirstOrDefault(item => item.guid == propertyGuid);
    }

    public class relationship : SchemaElement
    {
        public string guid => Get("guid");
        public string name { get => Get("name"); set => Set("name", value); }
        public string mappingGuid { get => Get("mappingGuid"); set => Set("mappingGuid", value); }

        /// <summary>
        /// The reference to the source node: its label, the name of the property that holds it and
        /// whether that is a Lookup or a Collection.
        /// </summary>
        public nodeReference source => Child<nodeReference>("source");
        public nodeReference target => Child<nodeReference>("target");
    }

    public class nodeReference : SchemaElement
    {
        /// <summary>
        /// The label of the node's entity; a relationship end compares it with the code entity's
        /// label after that label is renamed.
        /// </summary>
        public string label => Get("label");
        public string name => Get("name");
        public string type => Get("type");
    }
}
