namespace LordaLin.Imms.Wpf.View.Layouts;


/// <summary>Actions a profile command bar toolbar column can trigger.</summary>
public enum ToolbarAction { Refresh, Edit, Confirm, CreateAnother, IssueHistory, PmHistory, ToggleFavorite, Email, CopyLink }
