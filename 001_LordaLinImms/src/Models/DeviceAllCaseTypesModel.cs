/*
 * Holds what a device's case screen needs: which of three create-case buttons appear and their
 * optional titles, plus eight case sections. Each section is a SectionData with its cases, an
 * optional header, a closed-case count and text, and its own visibility flag. ShouldShowCases
 * folds the button and section flags into one answer for whether the case area appears at all.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public sealed class DeviceAllCaseTypesModel
{
    /// <summary>
    /// True if any create button is shown or any section reports ShouldShowList.
    /// ShowCaseDeviceSelection plays no part here. An empty Cases collection does not hide a
    /// section whose flag is set, because only the flag is read.
    /// </summary>
    public bool ShouldShowCases =>
        ShowCreateCaseButton
        || ShowLotoCreateCaseButton
        || ShowNonLotoCreateCaseButton
        || ProblemCases.ShouldShowList
        || RelatedIssueCases.ShouldShowList
        || NonIssueCases.ShouldShowList
        || RelatedNonIssueCases.ShouldShowList
        || LotoCases.ShouldShowList
        || RelatedLotoCases.ShouldShowList
        || NonLotoCases.ShouldShowList
        || RelatedNonLotoCases.ShouldShowList;

    public required bool ShowCaseDeviceSelection { get; init; }
    public required bool ShowCreateCaseButton { get; init; }
    public string? CreateCaseButtonTitle { get; init; }
    public required bool ShowLotoCreateCaseButton { get; init; }
    public string? LotoCreateCaseButtonTitle { get; init; }
    public required bool ShowNonLotoCreateCaseButton { get; init; }
    public string? NonLotoCreateCaseButtonTitle { get; init; }

    #region Section Models
    
    public required SectionData ProblemCases { get; init; }
    public required SectionData RelatedIssueCases { get; init; }
    public required SectionData NonIssueCases { get; init; }
    public required SectionData RelatedNonIssueCases { get; init; }
    public required SectionData LotoCases { get; init; }
    public required SectionData RelatedLotoCases { get; init; }
    public required SectionData NonLotoCases { get; init; }
    public required SectionData RelatedNonLotoCases { get; init; }
    
    #endregion
    
    
    public class SectionData
    {
        public required ICollection<DeviceCaseListModel> Cases { get; init; }
        public string? SectionHeader { get; init; }
        public int ClosedCasesCount { get; init; }
        public string? ClosedCasesText { get; init; }
        public bool ShouldShowList { get; init; }
    }
}
