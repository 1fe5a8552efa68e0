/*
 * Update file edit subtype that adds no members of its own.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTUpdateFileEdit : UpdateFileEdit
    {
    }

}
