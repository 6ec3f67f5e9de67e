/*
 * Describes one algorithm parameter: its name, description, default, allowed values, flags and
 * current value, plus the OLE DB type name derived from its .NET type. Every constructor and the
 * Type setter run SetDbTypeNameFromType. That method clears Value, and for an unsupported type it
 * rewrites the name and description into error text and sets an error flag. Once the flag is set,
 * Name, Description and DefaultValue ignore writes, while the other setters still work.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    public sealed class MiningParameter
    {
        private Boolean m_isExposed;
        private Boolean m_isRequired;
        private String m_name;
        private String m_typeName;
        private Type m_type;
        private String m_description;
        private String m_defaultValue;
        private String m_valueEnumeration;
        private Object m_value;
        private Int32 m_flags;

        /// <summary>
        /// Set only by SetDbTypeNameFromType and never cleared, even if Type is later set to a
        /// supported type.
        /// </summary>
        private Boolean m_fHasError;

        public MiningParameter(String name, String description, String defaultValue, String valueEnumeration, Boolean isRequired, Boolean isExposed, Type type)
        {
            m_fHasError = false;
            this.m_isExposed = isExposed;
            this.m_isRequired = isRequired;
            this.m_name = name;
            this.m_type = type;
            this.m_description = description;
            this.m_defaultValue = defaultValue;
            this.m_valueEnumeration = valueEnumeration;
            this.m_value = null;
            // Name and description are stored before this call because an unsupported type
            // replaces both with error text built from the name.
            this.SetDbTypeNameFromType();
            this.m_flags = 0;
        }

        public MiningParameter(String name, String description, String defaultValue, Boolean isRequired, Boolean isExposed, Type type)
        {
            m_fHasError = false;
            this.m_isExposed = isExposed;
            this.m_isRequired = isRequired;
            this.m_name = name;
            this.m_type = type;
            this.m_description = description;
            this.m_defaultValue = defaultValue;
            this.m_valueEnumeration = "";
            this.m_value = null;
            this.SetDbTypeNameFromType();
            this.m_flags = 0;
        }

        public MiningParameter(String name, Type type)
        {
            m_fHasError = false;
            // default member values
            this.m_isExposed = true;
            this.m_isRequired = false;
            this.m_name = name;
            // type-dependent member values
            this.m_type = type;
            this.m_description = "";
            this.m_defaultValue = "";
            this.m_valueEnumeration = "";
            this.m_value = null;

            this.SetDbTypeNameFromType();
            this.m_flags = 0;
        }

        public String Name
        {
            get { return m_name; }

            // Ignored once the type has been refused, so the "ERROR: " name stays.
            set
            {
                if (!m_fHasError)
                {
                    m_name = value;
                }
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1706:ShortAcronymsShouldBeUppercase")]
        public String DbTypeName
        {
            get { return m_typeName; }
        }

        public String Description
        {
            get { return m_description; }

            set
            {
                if (!m_fHasError)
                {
                    m_description = value;
                }
            }
        }

        public String DefaultValue
        {
            get { return m_defaultValue; }

            set
            {
                if (!m_fHasError)
                {
                    m_defaultValue = value;
                }
            }
        }

        /// <summary>
        /// Not guarded by the error flag, unlike Name, Description and DefaultValue.
        /// </summary>
        public String ValueEnumeration
        {
            get { return m_valueEnumeration; }
            set { m_valueEnumeration = value; }
        }

        public Boolean IsExposed
        {
            get { return m_isExposed; }
            set { m_isExposed = value; }
        }

        public Boolean IsRequired
        {
            get { return m_isRequired; }
            set { m_isRequired = value; }
        }

        public Type Type
        {
            get { return m_type; }
            // Changing the type clears Value; for example, Value 5 followed by Type =
            // typeof(Int64) leaves Value null. Each refused type adds another "ERROR: " prefix, so
            // two refused types give "ERROR: ERROR: name".
            set
            {
                m_type = value;
                this.SetDbTypeNameFromType();
            }
        }

        /// <summary>
        /// Starts at 0 and has no setter.
        /// </summary>
        public Int32 Flags
        {
            get { return m_flags; }
        }

        public Object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Maps a .NET type to a DBTYPE name. For example, Int32 gives "DBTYPE_I4", and DBNull
        /// gives "DBTYPE_NULL" without an error.
        /// </summary>
        private void SetDbTypeNameFromType()
        {
            m_value = null;
            m_typeName = null;

            if (m_type == typeof(System.DBNull))
            {
                m_typeName = "DBTYPE_NULL";
            }
            else if (m_type == typeof(System.String))
            {
                m_typeName = "DBTYPE_WSTR";
            }
            else if (m_type == typeof(System.Byte))
            {
                m_typeName = "DBTYPE_UI1";
            }
            else if (m_type == typeof(System.Int16))
            {
                m_typeName = "DBTYPE_I2";
            }
            else if (m_type == typeof(System.Int32))
            {
                m_typeName = "DBTYPE_I4";
            }
            else if (m_type == typeof(System.Int64))
            {
                m_typeName = "DBTYPE_I8";
            }
            else if (m_type == typeof(System.UInt16))
            {
                m_typeName = "DBTYPE_UI2";
            }
            else if (m_type == typeof(System.UInt32))
            {
                m_typeName = "DBTYPE_UI4";
            }
            else if (m_type == typeof(System.UInt64))
            {
                m_typeName = "DBTYPE_UI8";
            }
            else if (m_type == typeof(System.Single))
            {
                m_typeName = "DBTYPE_R4";
            }
            else if (m_type == typeof(System.Double))
            {
                m_typeName = "DBTYPE_R8";
            }
            else if (m_type == typeof(System.DateTime))
            {
                m_typeName = "DBTYPE_DATE";
            }
            else if (m_type == typeof(System.Boolean))
            {
                m_typeName = "DBTYPE_BOOL";
            }
            else
            {
                // Any other type, such as Decimal, is refused: the description becomes the error
                // text, the type name falls back to DBTYPE_NULL and the name gets the "ERROR: "
                // prefix.
                m_description = "ERROR: Parameter " + this.m_name + " has an invalid type: " + m_type.ToString();
                m_typeName = "DBTYPE_NULL";
                m_fHasError = true;
                m_name = "ERROR: " + m_name;
            }
        }

        /// <summary>
        /// Same effect as the Value setter; the value is not checked against Type.
        /// </summary>
        internal void SetParameterValue(Object value)
        {
            m_value = value;
        }
    }
}
