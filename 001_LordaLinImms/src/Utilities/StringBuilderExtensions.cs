/*
 * Appends a sentence ending in a period, placed after a blank line when the builder already holds
 * text.
 */
using System.Text;

namespace LordaLin.Imms.Utilities;

public static class StringBuilderExtensions
{
	public static StringBuilder AppendSpacedSentence(this StringBuilder sb, string message)
	{
		return sb.Length == 0
			? sb.Append(message).Append('.')
			: sb.AppendLine().AppendLine().Append(message).Append('.');
	}
}
