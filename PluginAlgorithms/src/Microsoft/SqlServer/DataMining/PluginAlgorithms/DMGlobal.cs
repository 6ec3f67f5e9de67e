/*
 * Custom attributes for marking up a plug-in. One names the algorithm class on a class. One marks
 * a method as a mining function with an optional description, help file and help context. Three
 * parameterless ones tag method parameters as scalar column references, table column references or
 * flags.
 */
using System;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{    
    [AttributeUsage (AttributeTargets.Class)]
    public sealed class MiningAlgorithmClassAttribute : Attribute
    {
#region Interface
        private System.Type algorithmClass;

        public MiningAlgorithmClassAttribute(Type algorithmClass)
        {
            // A null type is rejected with a plain Exception when the attribute is instantiated.
            if (algorithmClass == null)
            {
                throw new Exception("MiningAlgorithmClassAttribute -- the algorithm class is invalid");
            }

            this.algorithmClass = algorithmClass;
        }

        public Type AlgorithmClass
        {
            get { return algorithmClass; }
        }
#endregion
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MiningFunctionAttribute : Attribute
    {
        public MiningFunctionAttribute()
        {
            // Help context starts at -1 and help file and description at null; only the help
            // values can be set later.
            m_helpContext = -1;
            m_helpFile = null;
            m_description = null;
        }

        public MiningFunctionAttribute(String description)
        {
            m_helpContext = -1;
            m_helpFile = null;
            m_description = description;
        }

        private String m_description;
        public String Description
        {
            get 
            {
                return m_description; 
            }
        }

        private String m_helpFile;
        public String HelpFile
        {
            get 
            {
                return m_helpFile; 
            }
            set 
            {
                m_helpFile = value; 
            }
        }

        private int m_helpContext;
        public int HelpContext
        {
            get 
            {
                return m_helpContext; 
            }
            set 
            {
                m_helpContext = value; 
            }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class MiningScalarColumnRefAttribute : Attribute
    {
        public MiningScalarColumnRefAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class MiningTableColumnRefAttribute : Attribute
    {
        public MiningTableColumnRefAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class FlagAttribute : Attribute
    {
        public FlagAttribute()
        {
        }
    }
}
