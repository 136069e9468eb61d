/*
 * Stores a list of strings on a single Revit element using Extensible Storage. The constructor
 * saves the element and obtains the schema, either by looking it up or by building it from a fixed
 * GUID with one public string-array field. GetEntity returns the element's entity for that schema
 * and attaches a new empty entity when none exists, so even GetElementIdList can change the
 * element. The get and set methods read and write that one field, and DeleteEntity removes the
 * element's entity for the schema.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace MelmeTra.MileTec
{
    public class RmeElementIdListSchema
    {
        Element _element = null;
        Schema _schema = null;

        private Element RmeElement
        {
            get { return _element; }
            set { _element = value; }
        }

        private Schema RmeSchema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        /// <summary>
        ///  每次都能形成相同的GUID，这里有一定规则
        /// </summary>
        private string GuidString
        {
            get { return "62059E2A-CB2F-82AD-08B2-A68C156883B8"; }
        }

        private string RmeSchemaName
        {
            get { return "RmeElementIdListSchema"; }
        }

        private string RmeSchemaFieldName
        {
            get { return "RmeElementIdListSchema_ElementIdListField"; }
        }

        private void GetSchema()
        {
            string guidStr = this.GuidString;
            if (!string.IsNullOrEmpty(guidStr))
            {
                Guid id = new Guid(guidStr);
                // Looking the schema up first lets every instance and every call share the one
                // schema registered under this GUID.
                Schema schema = Schema.Lookup(id);
                if (schema == null)
                {
                    SchemaBuilder sb = new SchemaBuilder(id);
                    sb.SetReadAccessLevel(AccessLevel.Public);
                    sb.SetWriteAccessLevel(AccessLevel.Public);
                    sb.SetSchemaName(this.RmeSchemaName);
                    // Because this is an array field of string, the Get and Set calls below must
                    // use IList<string> as their type argument.
                    sb.AddArrayField(this.RmeSchemaFieldName, typeof(string));
                    this.RmeSchema = sb.Finish();
                }
                else
                {
                    this.RmeSchema = schema;
                }
            }
        }

        private Entity GetEntity()
        {
            Entity entity = null;

            if (this.RmeElement != null && this.RmeSchema != null)
            {
                entity = this.RmeElement.GetEntity(this.RmeSchema);
                // An element without data for this schema returns an entity that is not valid. A
                // fresh entity is attached in that case, so callers always get a usable entity
                // when both the element and the schema are set.
                if (!entity.IsValid())
                {
                    entity = new Entity(this.RmeSchema);
                    this.RmeElement.SetEntity(entity);
                }
            }

            return entity;
        }

        public RmeElementIdListSchema(Element element)
        {
            RmeElement = element;
            GetSchema();
        }

        public IList<string> GetElementIdList()
        {
            IList<string> value = null;

            Entity entity = this.GetEntity();
            if (entity != null && entity.IsValid())
            {
                value = entity.Get<IList<string>>(this.RmeSchemaFieldName);
            }

            return value;
        }

        public void SetElementIdList(List<string> elementIdList)
        {
            Entity entity = this.GetEntity();
            if (entity != null && entity.IsValid())
            {
                // Set changes only this Entity object. SetEntity is what writes the new list back
                // onto the element.
                entity.Set<IList<string>>(this.RmeSchemaFieldName, elementIdList);
                if (this.RmeElement != null)
                {
                    this.RmeElement.SetEntity(entity);
                }
            }
        }

        public void DeleteEntity()
        {
            if (this.RmeElement != null && this.RmeSchema != null)
            {
                // This removes only this element's stored data. The schema itself stays available
                // for later Lookup calls.
                this.RmeElement.DeleteEntity(this.RmeSchema);
            }
        }
    }
}
