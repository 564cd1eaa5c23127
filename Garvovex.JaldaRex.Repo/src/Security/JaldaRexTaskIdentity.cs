/*
 * An IIdentity that always reports itself as authenticated and is backed by one static admin User.
 * Every instance exposes that same User, and Name reads the user's name.
 */
using System;
using System.Security.Principal;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Security
{
  public class JaldaRexTaskIdentity : IIdentity
  {
    private readonly bool _isAuthenticated = true;
    /// <summary>
    /// Created once per process and shared by all instances, so any change to its properties is
    /// seen through every identity.
    /// </summary>
    private static readonly User _user = new User()
    {
      Id = new Guid(),
      Name = "Jaldarex Task Identity",
      IsAdmin = true,
      Enabled = true
    };

    public JaldaRexTaskIdentity()
    {
    }

    public static User User
    {
      get
      {
        return JaldaRexTaskIdentity._user;
      }
    }

    public string Name
    {
      get
      {
        if (JaldaRexTaskIdentity._user != null)
        {
          return JaldaRexTaskIdentity._user.Name;
        }
        else
        {
          return String.Empty;
        }
      }
    }

    public string AuthenticationType
    {
      get { return "Jaldarex Task Authentication"; }
    }

    public bool IsAuthenticated
    {
      get { return _isAuthenticated; }
    }
  }
}
