/*
 * Lists authentication schemes, with Default as the zero value.
 */
namespace LordaLin.Imms.Models;

public enum AuthScheme
{
    Default,
    OAuth,
    Pki
}
