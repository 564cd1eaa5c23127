/*
 * An email address entity whose equality comes from its Guid Id.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class EmailAddress : EqualityAndHashCodeProvider<EmailAddress, Guid>
  {
    public override Guid Id { get; set; }
    public virtual string Email { get; set; }
  }
}
