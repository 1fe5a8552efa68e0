/*
 * Copy-with helpers that return a new SemanticVersion matching the given one except for one
 * replaced part; the source instance is never changed. Each goes through the validating
 * six-argument constructor, so a negative number or malformed qualifier or metadata throws just as
 * it would there, and a null source throws ArgumentNullException.
 */
namespace LordaLin.Imms.Utilities;

public static class SemanticVersionExtensions {

   /// <summary>
   /// The null test uses the overloaded != operator, which is false only when v is null.
   /// </summary>
   public static SemanticVersion Major(this SemanticVersion v, int major) =>
      v != null ? new(major, v.Minor, v.Patch, v.Revision, v.Qualifier, v.Metadata) : throw new ArgumentNullException(nameof(v));

   public static SemanticVersion Minor(this SemanticVersion v, int minor) =>
      v != null ? new(v.Major, minor, v.Patch, v.Revision, v.Qualifier, v.Metadata) : throw new ArgumentNullException(nameof(v));

   public static SemanticVersion Patch(this SemanticVersion v, int patch) =>
      v != null ? new(v.Major, v.Minor, patch, v.Revision, v.Qualifier, v.Metadata) : throw new ArgumentNullException(nameof(v));

   public static SemanticVersion Revision(this SemanticVersion v, int revision) =>
      v != null ? new(v.Major, v.Minor, v.Patch, revision, v.Qualifier, v.Metadata) : throw new ArgumentNullException(nameof(v));

   public static SemanticVersion Qualifier(this SemanticVersion v, string qualifier) =>
      v != null ? new(v.Major, v.Minor, v.Patch, v.Revision, qualifier, v.Metadata) : throw new ArgumentNullException(nameof(v));

   public static SemanticVersion Metadata(this SemanticVersion v, string metadata) =>
      v != null ? new(v.Major, v.Minor, v.Patch, v.Revision, v.Qualifier, metadata) : throw new ArgumentNullException(nameof(v));
}
