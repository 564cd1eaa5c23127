/*
 * Builds errors for dataset responses whose main rows and optional rows differ in count. The two
 * helpers differ only in naming DatasetNode or CustomDatasetNode in the message.
 */
using System;
using System.Globalization;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    internal static class ExceptionManager {
        /// <summary>
        /// Throws the InvalidOperationException directly, with both row counts formatted in
        /// invariant culture; for 5 dataset rows and 3 optional rows the message ends "respectively
        /// 5 and 3." Both arrays must be non-null because their Length is read.
        /// </summary>
        public static InvalidOperationException InvalidDatasetNodeResponseDatasetAndOptionalFieldValuesSameLength(
            FilterFieldValue[][] datasetFieldValues,
            DescriptiveFilterFieldValue[][] optionalFieldValues) {


            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                "Invalid DatasetNode response. Dataset and Optional rows should be the same " +
                "but they are respectively {0} and {1}.", datasetFieldValues.Length,
                optionalFieldValues.Length));
        }

        public static InvalidOperationException InvalidCustomDatasetNodeResponseDatasetAndOptionalFieldValuesSameLength(
            FilterFieldValue[][] datasetFieldValues,
            DescriptiveFilterFieldValue[][] optionalFieldValues) {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                "Invalid CustomDatasetNode response. Dataset and Optional rows should be the same " +
                "but they are respectively {0} and {1}.", datasetFieldValues.Length,
                optionalFieldValues.Length));
        }
    }
}
