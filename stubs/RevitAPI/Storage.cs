// Stand-in for Revit's API (RevitAPI.dll): extensible storage. Schemas live for the session and
// entities are kept on their elements and in the model file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Field
    {
        public string FieldName { get; internal set; }
        public Type ValueType { get; internal set; }
        public bool IsArray { get; internal set; }
    }

    public class FieldBuilder { }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();
        public Guid GUID { get; internal set; }
        public string SchemaName { get; internal set; }
        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out Schema s) ? s : null;
        public Field GetField(string name) => Fields.FirstOrDefault(f => f.FieldName == name);
        public IList<Field> ListFields() => Fields.ToList();
        internal static Schema Register(Schema s)
        {
            if (registry.ContainsKey(s.GUID)) throw new Autodesk.Revit.Exceptions.ArgumentException("A schema with this GUID already exists.");
            return registry[s.GUID] = s;
        }
    }

    public class SchemaBuilder
    {
        readonly Schema schema;
        public SchemaBuilder(Guid guid) { schema = new Schema { GUID = guid }; }
        /// <summary>
        /// The read and write access levels and the vendor id are dropped here, so Get and Set
        /// never check them. Revit refuses reads and writes that the schema's access level forbids.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public SchemaBuilder SetSchemaName(string name) { schema.SchemaName = name; return this; }
        public FieldBuilder AddSimpleField(string name, Type type) { schema.Fields.Add(new Field { FieldName = name, ValueType = type }); return new FieldBuilder(); }
        public FieldBuilder AddArrayField(string name, Type type) { schema.Fields.Add(new Field { FieldName = name, ValueType = type, IsArray = true }); return new FieldBuilder(); }
        public Schema Finish() => Schema.Register(schema);
    }

    /// <summary>Values of a schema's fields; elements keep copies, so a change counts only once set on the element.</summary>
    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            Field f = Schema?.GetField(fieldName) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No field " + fieldName + " in the schema.");
            if (values.TryGetValue(fieldName, out object v)) return (T)v;
            if (f.IsArray) return (T)(object)new List<string>();
            return default(T);
        }

        public void Set<T>(string fieldName, T value)
        {
            // Only the field name is checked here, not the value type; Revit also rejects a value
            // whose type doesn't match the field.
            if (Schema?.GetField(fieldName) == null) throw new Autodesk.Revit.Exceptions.ArgumentException("No field " + fieldName + " in the schema.");
            values[fieldName] = value is IList<string> l ? new List<string>(l) : (object)value;
        }

        internal Entity Copy()
        {
            Entity e = new Entity(Schema);
            foreach (var kv in values) e.values[kv.Key] = kv.Value is IList<string> l ? new List<string>(l) : kv.Value;
            return e;
        }

        /// <summary>Writes the set fields, and unset array fields empty, so the schema read back keeps them.</summary>
        internal XElement Write() => new XElement("entity",
            new XAttribute("schema", Schema.GUID), new XAttribute("name", Schema.SchemaName ?? ""),
            Schema.Fields.Where(f => f.IsArray || values.ContainsKey(f.FieldName)).Select(f => new XElement("f", new XAttribute("n", f.FieldName),
                !values.TryGetValue(f.FieldName, out object v) ? null : v is IList<string> l ? l.Select(s => new XElement("v", s)) : (object)new XElement("v", v))));

        /// <summary>Reads an entity; a schema the session doesn't know yet is made from what the file holds.</summary>
        internal static Entity Read(XElement x)
        {
            Guid guid = (Guid)x.Attribute("schema");
            Schema s = Schema.Lookup(guid);
            if (s == null)
            {
                SchemaBuilder b = new SchemaBuilder(guid).SetSchemaName((string)x.Attribute("name"));
                foreach (XElement f in x.Elements("f")) b.AddArrayField((string)f.Attribute("n"), typeof(string));
                s = b.Finish();
            }
            Entity e = new Entity(s);
            foreach (XElement f in x.Elements("f"))
                e.values[(string)f.Attribute("n")] = s.GetField((string)f.Attribute("n"))?.IsArray != false
                    ? (object)f.Elements("v").Select(v => v.Value).ToList() : f.Element("v")?.Value;
            return e;
        }
    }
}
