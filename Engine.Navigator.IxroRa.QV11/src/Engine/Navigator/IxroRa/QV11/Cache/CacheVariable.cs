using System;
using Engine.Navigator.IxroRa.QV11.Cache.Definitions;
using QE = Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    /// <summary>
    /// A variable of the cached layout. The snapshot keeps its properties but not its content, so
    /// content reads and all writes throw NotImplementedException.
    /// </summary>
    internal class CacheVariable : CacheBase<DocLayoutAllPropertiesVariableProperties>, QE.Variable
    {
        public CacheVariable(DocLayoutAllPropertiesVariableProperties properties)
            : base(properties)
        {
        }

        QE.IVariableValue QE.Variable.GetContent()
        {
            throw new NotImplementedException();
        }

        string QE.Variable.GetRawContent()
        {
            throw new NotImplementedException();
        }

        void QE.Variable.SetContent(string _Content, bool _Recalculate)
        {
            throw new NotImplementedException();
        }

        QE.IVariableProperties QE.Variable.GetProperties()
        {
            return properties;
        }

        void QE.Variable.SetProperties(QE.IVariableProperties _Properties)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A text value of the cached layout.
    /// </summary>
    internal class CacheStringValue : MarshalByRefObject, QE.IStringValue
    {
        public CacheStringValue(string value)
        {
            v = value;
        }

        public string v { get; set; }
    }
}
