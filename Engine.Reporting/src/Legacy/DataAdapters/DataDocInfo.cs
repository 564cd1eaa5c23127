/*
 * Implements IDataDocInfo and IEntity explicitly for the legacy data adapters, and every member,
 * whether method, getter or setter, throws NotImplementedException. The type therefore satisfies
 * both interface contracts so it can be referenced where they are expected, but any caller that
 * reads a property or invokes a method on it gets an exception rather than a value. DataApps
 * obtains doc infos from IDataApp.OpenDocInfo and does not construct this type.
 */
using System;
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Legacy.DataAdapters
{
    using global::JaldaRex.Reporting.Interfaces;

    using System;

    internal class DataDocInfo : IDataDocInfo, IEntity
    {
        #region --- IDataDocInfo

        bool IDataDocInfo.CanConvertEntityNameToID(Guid IID)
        {
            throw new NotImplementedException();

        }

        string IDataDocInfo.ConvertEntityNameToID(Guid IID, string EntityName)
        {
            throw new NotImplementedException();
        }

        bool IDataDocInfo.DocSupports(Guid IID)
        {
            throw new NotImplementedException();
        }

        string IDataDocInfo.Filename
        {
            get { throw new NotImplementedException(); }
        }

        IDataFilterValueValidator IDataDocInfo.GetFilterValueValidator(string EntityID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// IDataDocInfo.ID here and IEntity.ID further down are separate explicit implementations,
        /// so code holding either interface reaches a different accessor, and both throw on get and
        /// on set.
        /// </summary>
        string IDataDocInfo.ID
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        string IDataDocInfo.Label_
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        string IDataDocInfo.Password
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Declared with no interface prefix and no access modifier, so it is a private member of
        /// the class, and its getter throws like every other member.
        /// </summary>
        IPropertyValueList Properties
        {
            get { throw new NotImplementedException(); }
        }

        string IDataDocInfo.Username
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region --- IEntity

        string IEntity.ID
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        #endregion

        DateTime IDataDocInfo.CurrentCacheDate
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// IsValid throws instead of returning false, so callers cannot use it to probe whether a
        /// doc info is usable.
        /// </summary>
        bool IDataDocInfo.IsValid()
        {
            throw new NotImplementedException();
        }

        void IDataDocInfo.SetCacheFile(string CacheFile, DateTime CacheDate)
        {
            throw new NotImplementedException();
        }
    }
}
