/*
 * Presents a group definition from the document layout properties through the QE.Group interface,
 * built around one DocLayoutAllPropertiesGroupProperties object handed to CacheBase.
 */
using QE = Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal class CacheGroup : CacheBase<Definitions.DocLayoutAllPropertiesGroupProperties>, QE.Group
    {
        public CacheGroup(Definitions.DocLayoutAllPropertiesGroupProperties properties)
            : base(properties)
        {
        }

        void QE.Group.AddField(string _Name)
        {
            throw new System.NotImplementedException();
        }

        void QE.Group.Cycle(int _steps)
        {
            throw new System.NotImplementedException();
        }

        void QE.Group.DrillUp()
        {
            throw new System.NotImplementedException();
        }

        QE.Field QE.Group.GetActiveField()
        {
            throw new System.NotImplementedException();
        }

        QE.IGroupDescription QE.Group.GetDescription()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns that same properties object as QE.IGroupProperties without copying it, so
        /// changes made through it show in this group.
        /// </summary>
        QE.IGroupProperties QE.Group.GetProperties()
        {
            return properties;
        }

        void QE.Group.RemoveField(int _index)
        {
            throw new System.NotImplementedException();
        }

        void QE.Group.SetProperties(QE.IGroupProperties _Properties)
        {
            throw new System.NotImplementedException();
        }
    }
}
