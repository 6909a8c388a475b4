// Stand-in for the datastore library that the compare tool reads models from (no registry here serves it).
// Only the members the tool, its sample model and its generated upgrade scripts call: a model class derives
// from DatastoreModel<TSelf>, and Execute runs its [Version] methods in version order, which builds its
// entities, relationships and static data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Blueprint41.Dynamic;

namespace Blueprint41
{
    public abstract class DatastoreModel
    {
        readonly List<Entity> entities = new List<Entity>();
        readonly List<Relationship> relations = new List<Relationship>();

        public IReadOnlyList<Entity> Entities => entities;
        public IReadOnlyList<Relationship> Relations => relations;

        public void Execute()
        {
            var scripts = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(method => (method, version: method.GetCustomAttribute<VersionAttribute>()))
                .Where(item => item.version != null)
                .OrderBy(item => item.version);

            foreach (var (method, version) in scripts)
                method.Invoke(this, null);
        }

        protected Entity AddEntity(string name, string label, string guid)
        {
            Entity entity = new Entity(name, label, new Guid(guid));
            entities.Add(entity);
            return entity;
        }

        protected Entity GetEntity(string name)
        {
            return entities.FirstOrDefault(item => item.Name == name) ?? throw new ArgumentException($"Entity '{name}' not found.");
        }

        protected void RemoveEntity(string name)
        {
            Entity entity = GetEntity(name);
            if (relations.Any(item => item.InEntity == entity || item.OutEntity == entity))
                throw new InvalidOperationException($"Entity '{name}' is still used by a relationship.");

            entities.Remove(entity);
        }

        /// <summary>
        /// The in property is the one whose value is the in entity, the out property the one whose value is
        /// the out entity; a null name leaves that side without a property.
        /// </summary>
        protected Relationship AddRelationship(string name, string guid, string inEntity, string inPropertyName, PropertyType inType, string outEntity, string outPropertyName, PropertyType outType)
        {
            Relationship relationship = new Relationship(name, new Guid(guid), GetEntity(inEntity), GetEntity(outEntity));
            relationship.SetInProperty(inPropertyName, inType);
            relationship.SetOutProperty(outPropertyName, outType);
            relations.Add(relationship);
            return relationship;
        }

        protected Relationship GetRelationship(string name)
        {
            return relations.FirstOrDefault(item => item.Name == name) ?? throw new ArgumentException($"Relationship '{name}' not found.");
        }

        protected void RemoveRelationship(string name)
        {
            relations.Remove(GetRelationship(name));
        }
    }

    public abstract class DatastoreModel<TSelf> : DatastoreModel
        where TSelf : DatastoreModel<TSelf>, new()
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class VersionAttribute : Attribute, IComparable
    {
        public VersionAttribute()
        {
        }

        public VersionAttribute(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }

        public int CompareTo(object obj)
        {
            VersionAttribute other = (VersionAttribute)obj;
            if (Major != other.Major)
                return Major.CompareTo(other.Major);
            if (Minor != other.Minor)
                return Minor.CompareTo(other.Minor);
            return Patch.CompareTo(other.Patch);
        }

        public override string ToString()
        {
            return $"Script_{Major}_{Minor}_{Patch}";
        }
    }

    public class EntityLabel
    {
        internal EntityLabel(string name)
        {
            Name = name;
        }

        public string Name { get; internal set; }
    }

    public class Entity
    {
        readonly List<Property> properties = new List<Property>();
        readonly List<DynamicEntity> staticData = new List<DynamicEntity>();

        internal Entity(string name, string label, Guid guid)
        {
            Name = name;
            Label = new EntityLabel(label);
            Guid = guid;
        }

        public string Name { get; private set; }
        public Guid Guid { get; private set; }
        public EntityLabel Label { get; private set; }
        public Property Key { get; private set; }
        public bool ContainsStaticData => staticData.Count > 0;
        public IReadOnlyList<DynamicEntity> StaticData => staticData;

        public IEnumerable<Property> GetPropertiesOfBaseTypesAndSelf()
        {
            // This stub has no entity inheritance, so only the entity's own properties are
            // returned. In Blueprint41, inherited properties of base entities are included as
            // well.
            return properties;
        }

        public Property GetProperty(string name)
        {
            return properties.FirstOrDefault(item => item.Name == name) ?? throw new ArgumentException($"Property '{name}' not found on '{Name}'.");
        }

        public Entity Rename(string name)
        {
            Name = name;
            return this;
        }

        public Entity SetLabel(string label)
        {
            Label.Name = label;
            return this;
        }

        public Entity AddProperty(string name, Type type, bool nullable, string guid)
        {
            properties.Add(new Property(this, name, type, nullable, new Guid(guid)));
            return this;
        }

        public Entity RemoveProperty(string name)
        {
            Property property = GetProperty(name);
            if (property == Key)
                throw new InvalidOperationException($"Property '{name}' is the key of '{Name}'.");

            properties.Remove(property);
            foreach (DynamicEntity record in staticData)
                record.Values.Remove(name);
            return this;
        }

        public Entity SetKey(string name)
        {
            Key = GetProperty(name);
            return this;
        }

        /// <summary>
        /// Values are given as name, value pairs; the key property must have a value.
        /// </summary>
        public Entity AddStaticData(string guid, params object[] nameValuePairs)
        {
            if (Key == null)
                throw new InvalidOperationException($"Entity '{Name}' has no key.");

            DynamicEntity record = new DynamicEntity(this, new Guid(guid));
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                record.Values[GetProperty((string)nameValuePairs[i]).Name] = Convert(nameValuePairs[i + 1], GetProperty((string)nameValuePairs[i]).SystemReturnType);

            if (record.GetKey() == null)
                throw new ArgumentException($"A record of '{Name}' needs a value for '{Key.Name}'.");
            if (staticData.Any(item => Equals(item.GetKey(), record.GetKey())))
                throw new ArgumentException($"'{Name}' already has a record with key '{record.GetKey()}'.");

            staticData.Add(record);
            return this;
        }

        public Entity UpdateStaticData(object key, string propertyName, object value)
        {
            FindRecord(key).Values[GetProperty(propertyName).Name] = Convert(value, GetProperty(propertyName).SystemReturnType);
            return this;
        }

        public Entity RemoveStaticData(object key)
        {
            staticData.Remove(FindRecord(key));
            return this;
        }

        DynamicEntity FindRecord(object key)
        {
            object typedKey = Convert(key, Key.SystemReturnType);
            return staticData.FirstOrDefault(item => Equals(item.GetKey(), typedKey)) ?? throw new ArgumentException($"'{Name}' has no record with key '{key}'.");
        }

        static object Convert(object value, Type type)
        {
            return value == null ? null : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public enum PropertyType
    {
        Attribute,
        Lookup,
        Collection
    }

    public class Property
    {
        internal Property(Entity parent, string name, Type type, bool nullable, Guid guid)
        {
            Parent = parent;
            Name = name;
            SystemReturnType = type;
            Nullable = nullable;
            Guid = guid;
            PropertyType = PropertyType.Attribute;
        }

        internal Property(Relationship relationship, Entity parent, string name, PropertyType propertyType, Entity returnType)
        {
            Relationship = relationship;
            Parent = parent;
            Name = name;
            PropertyType = propertyType;
            EntityReturnType = returnType;
            Guid = relationship.Guid;
        }

        public Entity Parent { get; private set; }
        public string Name { get; private set; }
        public Guid Guid { get; private set; }
        public Relationship Relationship { get; private set; }
        public PropertyType PropertyType { get; private set; }
        public Entity EntityReturnType { get; private set; }
        public Type SystemReturnType { get; private set; }
        public bool Nullable { get; private set; }

        /// <summary>
        /// The type as declared, e.g. "System.String", "System.Int32?" or "System.Collections.Generic.IEnumerable&lt;Person&gt;".
        /// </summary>
        public string OuterReturnTypeReadOnly
        {
            get
            {
                if (Relationship != null)
                    return PropertyType == PropertyType.Collection ? $"System.Collections.Generic.IEnumerable<{EntityReturnType.Name}>" : EntityReturnType.Name;

                return SystemReturnType.FullName + (Nullable && SystemReturnType.IsValueType ? "?" : "");
            }
        }

        public Property Rename(string name)
        {
            foreach (DynamicEntity record in Parent.StaticData.Where(item => item.Values.ContainsKey(Name)))
            {
                record.Values[name] = record.Values[Name];
                record.Values.Remove(Name);
            }
            Name = name;
            return this;
        }

        public Property SetType(Type type, bool nullable)
        {
            SystemReturnType = type;
            Nullable = nullable;
            foreach (DynamicEntity record in Parent.StaticData.Where(item => item.Values.ContainsKey(Name) && item.Values[Name] != null))
                record.Values[Name] = System.Convert.ChangeType(record.Values[Name], type, CultureInfo.InvariantCulture);
            return this;
        }
    }

    public class Relationship
    {
        internal Relationship(string name, Guid guid, Entity inEntity, Entity outEntity)
        {
            Name = name;
            Guid = guid;
            InEntity = inEntity;
            OutEntity = outEntity;
        }

        public string Name { get; private set; }
        public Guid Guid { get; private set; }
        public Entity InEntity { get; private set; }
        public Entity OutEntity { get; private set; }
        public Property InProperty { get; private set; }
        public Property OutProperty { get; private set; }

        public Relationship Rename(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// The in property lives on the out entity and holds the in entity; a null name removes it.
        /// </summary>
        public Relationship SetInProperty(string name, PropertyType type)
        {
            InProperty = name == null ? null : new Property(this, OutEntity, name, type, InEntity);
            return this;
        }

        /// <summary>
        /// The out property lives on the in entity and holds the out entity; a null name removes it.
        /// </summary>
        public Relationship SetOutProperty(string name, PropertyType type)
        {
            OutProperty = name == null ? null : new Property(this, InEntity, name, type, OutEntity);
            return this;
        }
    }
}

namespace Blueprint41.Dynamic
{
    public class DynamicEntity
    {
        internal DynamicEntity(Entity entity, Guid guid)
        {
            Entity = entity;
            Guid = guid;
        }

        internal Entity Entity { get; private set; }
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public Guid Guid { get; private set; }

        public object GetKey()
        {
            Values.TryGetValue(Entity.Key.Name, out object key);
            return key;
        }

        public Entity GetEntity()
        {
            return Entity;
        }

        public IReadOnlyDictionary<string, object> GetDynamicEntityValues()
        {
            return Entity.GetPropertiesOfBaseTypesAndSelf().ToDictionary(item => item.Name, item => Values.TryGetValue(item.Name, out object value) ? value : null);
        }
    }
}
