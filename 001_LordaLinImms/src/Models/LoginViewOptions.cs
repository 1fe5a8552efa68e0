/*
 * Login view presenter options that add a diagnostic code and copy tag, accessibility identifier
 * and duplicate policy from optional base options. When the base options are null, those fall back
 * to null and the default policy.
 */
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Models
{
    public sealed class LoginViewOptions : ViewPresenterOptions
    {
        public LoginDiagnosticCode DiagnosticCode { get; }

        public LoginViewOptions(
            IViewPresenterOptions? options,
            LoginDiagnosticCode diagnosticCode)
        {
            DiagnosticCode = diagnosticCode;
            Tag = options?.Tag;
            AccessibilityIdentifier = options?.AccessibilityIdentifier;
            DuplicateViewModelPolicy = options?.DuplicateViewModelPolicy ?? default;
        }
    }
}
