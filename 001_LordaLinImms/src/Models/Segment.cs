/*
 * Holds a segment's name, title and value, plus an Id generated once per instance.
 */
using System;

namespace LordaLin.Imms.Models;

public sealed class Segment {
  public string Name { get; set; }
  public string Title { get; set; }
  public object Value { get; set; }

  public string AccessibilityIdentifier {
    get;
    init;
  }

  public Guid Id { get; } = Guid.NewGuid();
}
