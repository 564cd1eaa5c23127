/*
 * Base class for entities that compare by Id. Two entities are equal when their Ids match, but two
 * unsaved entities, whose Ids are still the default, are equal only when they are the same
 * instance. The hash code follows the same split.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
  public abstract class EqualityAndHashCodeProvider<T, TKey>
    where T : EqualityAndHashCodeProvider<T, TKey>
  {
    /// <summary>
    /// Caches the reference-based hash taken while the entity was unsaved, so the hash does not
    /// change after the Id is assigned and the object can still be found in hash-based sets.
    /// </summary>
    private int? oldHashCode;

    public abstract TKey Id { get; set; }

    public override bool Equals(object obj)
    {
      T that = obj as T;

      if (that == null) return false;

      var isObjNew = object.Equals(that.Id, default(TKey));
      var isThisNew = object.Equals(Id, default(TKey));

      if (isObjNew && isThisNew)
        return ReferenceEquals(that, this);

      // When only one side is unsaved, this compares a default Id against a real one and returns
      // false.
      return that.Id.Equals(Id);
    }

    public override int GetHashCode()
    {
      if (oldHashCode.HasValue)
        return oldHashCode.Value;

      bool isNew = Equals(Id, default(TKey));
      if (isNew)
      {
        oldHashCode = base.GetHashCode();
        return oldHashCode.Value;
      }

      return Id.GetHashCode();
    }

    /// <summary>
    /// Goes through object.Equals, so two nulls are equal, null against an entity is not, and
    /// otherwise the overridden Equals decides.
    /// </summary>
    public static bool operator ==(EqualityAndHashCodeProvider<T, TKey> x, EqualityAndHashCodeProvider<T, TKey> y)
    {
      return Equals(x, y);
    }

    public static bool operator !=(EqualityAndHashCodeProvider<T, TKey> x, EqualityAndHashCodeProvider<T, TKey> y)
    {
      return !(x == y);
    }
  }
}
