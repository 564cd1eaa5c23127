/*
 * Defines the DataConnectionField entity and its Fluent NHibernate mapping. A field belongs to one
 * DataConnection and owns a bag of DataConnectionFieldValue rows. That collection is mapped
 * inverse, so the link is saved from each value's DataConnectionField reference, not from this
 * list. This is why Add sets the back-reference before appending. Deleting a field cascades the
 * delete to its values.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class DataConnectionField
  {
    /// <summary>
    /// Starts as an empty list so Add works on a new field; NHibernate can replace it through the
    /// Values setter when it loads the entity.
    /// </summary>
    IList<DataConnectionFieldValue> _values;

    public DataConnectionField()
    {
      _values = new List<DataConnectionFieldValue>();
    }

    public virtual Guid Id { get; set; }
    public virtual string QvId { get; set; }
    public virtual string QvName { get; set; }
    public virtual bool IsSystem { get; set; }
    public virtual int? ValuesCount { get; set; }
    public virtual bool IsFullyCached { get; set; }
    public virtual DataConnection DataConnection { get; set; }
    public virtual IList<DataConnectionFieldValue> Values
    {
      get { return _values; }
      set { _values = value; }
    }

    /// <summary>
    /// Sets both sides of the link because the inverse mapping ignores the list side when saving; a
    /// null value fails on the first assignment.
    /// </summary>
    public virtual void Add(DataConnectionFieldValue value)
    {
      value.DataConnectionField = this;
      Values.Add(value);
    }
  }

  internal class DataConnectionFieldMap : ClassMap<DataConnectionField>
  {
    public DataConnectionFieldMap()
    {
      Id(x => x.Id).GeneratedBy.Guid();
      Map(x => x.QvId).CustomSqlType("text").Not.Nullable();
      Map(x => x.QvName).CustomSqlType("text").Not.Nullable();
      Map(x => x.IsSystem).Not.Nullable();
      Map(x => x.ValuesCount).Nullable();
      Map(x => x.IsFullyCached).Not.Nullable();

      References(x => x.DataConnection).Not.Nullable();
      HasMany(x => x.Values).AsBag().Inverse().Cascade.Delete();
    }
  }
}
