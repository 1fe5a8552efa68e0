/*
 * Holds a completed task's id, form name and completion time, plus its short date text.
 */
using System;

namespace LordaLin.Imms.Models;
public class LastCompletedTaskModel {
    public long Id { get; set; }
    public string FormName { get; set; }
    public DateTime Completed { get; set; }
    public string CompletedString { get => Completed.ToShortDateString(); }
}
