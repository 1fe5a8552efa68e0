/*
 * Picks the target to present an alert on, preferring the first non-transient entry and falling
 * back to the first non-null one; with no non-null entries it returns null.
 */
namespace LordaLin.Imms.Views;

public static class AlertPresentationTargetSelector
{
	public static TTarget Select<TTarget>(IEnumerable<TTarget> targets, Func<TTarget, bool>
		isTransient)
		where TTarget : class
	{
		if (targets is null) throw new ArgumentNullException(nameof(targets));
		if (isTransient is null) throw new ArgumentNullException(nameof(isTransient));

		var materializedTargets = targets.Where(target => target is not null).ToArray();
		if (materializedTargets.Length == 0)
			return null;

		var alertHostQualifiedTarget = materializedTargets.FirstOrDefault(target => !isTransient(target));
		if (alertHostQualifiedTarget is not null)
			return alertHostQualifiedTarget;

		return materializedTargets[0];
	}
}
