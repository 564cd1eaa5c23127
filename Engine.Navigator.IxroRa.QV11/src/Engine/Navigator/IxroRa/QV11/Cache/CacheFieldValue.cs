/*
 * Wraps a text expression as a QE.IFieldValue that reads as non-numeric text. As a
 * MarshalByRefObject, it is passed across application-domain boundaries by reference rather than
 * copied.
 */
using System;
using System.Xml.Serialization;
using QE = Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal class CacheFieldValue : MarshalByRefObject, QE.IFieldValue
    {
        /// <summary>
        /// The text that Text returns; it is set once in the constructor and never changed.
        /// </summary>
        string expression;

        public CacheFieldValue(string expression)
        {
            this.expression = expression;
        }

        void QE.IFieldValue.CopyFrom(QE.IFieldValue _From)
        {
            throw new System.NotImplementedException();
        }

        object QE.IFieldValue.Default
        {
            get { throw new System.NotImplementedException(); }
        }

        bool QE.IFieldValue.IsNumeric
        {
            get
            {
                // Reports the value as non-numeric so callers read Text; Number returns 0 to
                // match.
                return false;
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        double QE.IFieldValue.Number
        {
            get
            {
                return 0D;
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        string QE.IFieldValue.Text
        {
            get
            {
                return expression;
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
