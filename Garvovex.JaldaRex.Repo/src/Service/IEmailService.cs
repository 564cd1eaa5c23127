/*
 * Looks up an EmailAddress by string, with a variant that creates one when none is found.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IEmailService
    {
        EmailAddress FindByEmail(String email);
        EmailAddress FindByEmailOrNew(String email);
    }
}
