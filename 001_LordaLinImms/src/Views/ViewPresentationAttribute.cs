/*
 * Base for attributes on view classes that carry a presentation tag and a priority.
 */
using System.Diagnostics.CodeAnalysis;

using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Views;

#region ViewPresentation

[AttributeUsage(AttributeTargets.Class)]
public abstract class ViewPresentationAttribute : Attribute, IViewPresentation
{
	public string Tag { get; set; }
	public int Priority { get; set; }
}
#endregion
