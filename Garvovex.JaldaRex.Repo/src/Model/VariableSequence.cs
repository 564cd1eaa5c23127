/*
 * Keeps an ordered list of OrderedVariable items, where an item's place in the list is its order,
 * and builds one path by joining the paths of the items' variables. Adding and removing keep each
 * item's VariableSequence back-reference in step with the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Linq;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class VariableSequence
    {
        #region DataModel
        
        private IList<OrderedVariable> _variables;

        
        public VariableSequence()
        {
            _variables = new List<OrderedVariable>();
        }

        #region Properties

        public virtual Guid Id { get; set; }

        public virtual IList<OrderedVariable> Variables
        {
            get { return _variables; }
            set { _variables = value; }
        }

        #endregion Properties

        #endregion Datamodel
        #region Methods

        public virtual int GetPositionOf(OrderedVariable item)
        {
            // Returns the zero-based position, or -1 when the item is not in the list.
            return _variables.IndexOf(item);
        }

        #region Operations
        /// <summary>
        /// Adds the ordered variable v.
        /// </summary>
        /// <param name="v">The v.</param>
        public virtual void AddOrderedVariable(OrderedVariable v)
        {
            v.VariableSequence = this;
            Variables.Add(v);
        }

        /// <summary>
        /// Removes the ordered variable v.
        /// </summary>
        /// <param name="v">The v.</param>
        public virtual void RemoveOrderedVariable(OrderedVariable v)
        {
            // Clears the back-reference even when v was not in the list, unlike
            // Variable.RemoveOrderedVariable.
            v.VariableSequence = null;
            Variables.Remove(v);
        }

        #endregion Operations

        public virtual string AsPath()
        {
            StringBuilder buf = new StringBuilder();
            Variables.ForEach(item =>
            {
                // Null items and items without a Variable are skipped. The paths are joined with
                // no separator, so paths a and b give ab.
                if (item != null && item.Variable != null)
                {
                    buf.Append(item.Variable.AsPath());
                }
            });

            return buf.ToString();
        }


        #endregion Methods
    }
}
