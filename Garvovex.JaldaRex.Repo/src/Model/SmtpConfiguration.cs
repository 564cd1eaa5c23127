/*
 * An entity holding SMTP server settings, TLS and SSL flags, and a default sender. The password is
 * kept only in encrypted form, and SetPassword and GetPassword take the IStringCipher from the
 * caller. The same cipher must therefore be used for both calls, or the stored value cannot be
 * read back.
 */
using System;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class SmtpConfiguration : EqualityAndHashCodeProvider<SmtpConfiguration, Guid>
  {
    public override Guid Id { get; set; }
    public virtual string Name { get; set; }
    public virtual string Description { get; set; }
    public virtual string Host { get; set; }
    public virtual int Port { get; set; }
    public virtual string Username { get; set; }
    public virtual string EncryptedPassword { get; set; }
    public virtual bool ChangePassword { get; set; }
    public virtual bool EnableSsl { get; set; }
    public virtual bool EnableTls { get; set; }
    public virtual EmailAddress DefaultSender { get; set; }
    public virtual string TestEmailTo { get; set; }

    public virtual void SetPassword(string password, IStringCipher stringCipher)
    {
      // A null or empty password clears the stored value to null instead of being encrypted, so
      // GetPassword then returns null.
      EncryptedPassword = String.IsNullOrEmpty(password) ? null : stringCipher.Encrypt(password);
    }

    public virtual string GetPassword(IStringCipher stringCipher)
    {
      // A null stored value short-circuits to null without calling the cipher.
      return EncryptedPassword == null ? null : stringCipher.Decrypt(EncryptedPassword);
    }
  }
}
