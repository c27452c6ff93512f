/*
 * Reads a request value into a DateTime in UTC for MVC model binding. A missing value leaves the
 * result unset. An empty value for DateTime? binds null. Text that parses under the invariant
 * culture binds the date, and anything else records a model-state error.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Galdevex.Binders
{
    /// <summary>
    /// Binds dates as UTC. An empty value gives null for a nullable date; a bad one is a model error.
    /// </summary>
    public class DateTimeModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueProviderResult == ValueProviderResult.None)
            {
                return Task.CompletedTask;
            }

            // Recording the raw value first keeps what was sent in model state, even when parsing
            // fails below.
            bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);
            var value = valueProviderResult.FirstValue;
            // An empty value for a plain DateTime falls through to TryParse, which fails and
            // records the error.
            if (string.IsNullOrEmpty(value) && bindingContext.ModelType == typeof(DateTime?))
            {
                bindingContext.Result = ModelBindingResult.Success(null);
                return Task.CompletedTask;
            }

            // AssumeUniversal reads text with no offset as UTC, and AdjustToUniversal converts
            // text that has one, so 10:00+02:00 binds as 08:00 with Kind Utc.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
            {
                bindingContext.Result = ModelBindingResult.Success(date);
            }
            else
            {
                bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, $"'{value}' is not a valid date.");
            }
            return Task.CompletedTask;
        }
    }
}
