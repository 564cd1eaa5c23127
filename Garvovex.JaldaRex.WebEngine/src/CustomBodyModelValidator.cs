/*
 * Turns off body validation for NodaTime LocalDateTime values and leaves every other type to the
 * default Web API validator.
 */
using NodaTime;
using System;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using System.Web.Http.Validation;

namespace Garvovex.JaldaRex.WebEngine
{
    public class CustomBodyModelValidator : DefaultBodyModelValidator
    {
        public override bool ShouldValidateType(Type type)
        {
            if (type == typeof(LocalDateTime))
            {
                return false;
            }

            return base.ShouldValidateType(type);
        }
    }
}
