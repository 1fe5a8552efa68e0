/*
 * Subclasses UpdateFileEdit without adding members or overriding anything.
 */
#nullable disable

namespace LordaLin.Imms.Client
{
	public class SRUpdateFileEdit : UpdateFileEdit
	{
	}
}
