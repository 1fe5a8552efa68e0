/*
 * Draft snapshot of a FeedbackModel: its comments and each attached file's metadata, read back by
 * FeedbackModel.Restore.
 */
namespace LordaLin.Imms.Models;

public class FeedbackAutoSave: BaseAutoSave
{
  public string? Comments { get; set; }
  public FeedbackFileAutoSave[]? Files { get; set; }
  
  private FeedbackAutoSave() {}

  public FeedbackAutoSave(FeedbackModel model) 
  {
    ArgumentNullException.ThrowIfNull(model);

    Comments = model.Comments;
    Files = model.Files.Select(it => new FeedbackFileAutoSave(it)).ToArray();
  }
}
