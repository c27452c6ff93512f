/*
 * Routes model binding for DateTime and nullable DateTime parameters to DateTimeModelBinder and
 * leaves other types to the other providers.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Galdevex.Binders
{
    // https://stackoverflow.com/a/56415156
    public class DateTimeModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Metadata.ModelType != typeof(DateTime) && context.Metadata.ModelType != typeof(DateTime?))
            {
                // Returning null lets MVC try the next registered provider.
                return null;
            }

            // The wrapper creates DateTimeModelBinder per binding, filling its constructor from
            // dependency injection.
            return new Microsoft.AspNetCore.Mvc.ModelBinding.Binders.BinderTypeModelBinder(typeof(DateTimeModelBinder));
        }
    }
}
