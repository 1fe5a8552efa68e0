using System.Windows;

namespace LordaLin.Imms.Wpf.Controls;

/// <inheritdoc/>
public interface IPlacementReferenceTarget {
    /// <inheritdoc/>
    void SetPlacementReference(FrameworkElement referenceElement);
}
