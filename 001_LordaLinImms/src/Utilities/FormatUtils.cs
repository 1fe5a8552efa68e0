/*
 * Builds form labels, appending a marker when the field is required.
 */
using System;

namespace LordaLin.Imms.Utilities;

internal static class FormatUtils {


    /// <summary>
    /// For example, ("Name", true) returns "Name *" and ("Name", false) returns "Name". A blank
    /// label throws.
    /// </summary>
    public static String RequiredString(String baseLabel, Boolean isRequired, String requiredString = " *") {
        if(String.IsNullOrWhiteSpace(baseLabel)) {
            throw new ArgumentException(baseLabel);
        }
        if(isRequired == false) {
            return baseLabel;
        }
        return baseLabel + requiredString;
    }

}
